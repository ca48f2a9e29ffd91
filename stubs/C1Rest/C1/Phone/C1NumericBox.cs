// Stand-in for the controls library's C1NumericBox (numeric box), which only the design table names.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace C1.Phone
{
    public class C1NumericBox : Control
    {
        public object Watermark { get; set; }

        public double Value { get; set; }

        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public double Increment { get; set; }

        public string Format { get; set; }

        public bool IsReadOnly { get; set; }

        public TimeSpan Delay { get; set; }

        public TimeSpan Interval { get; set; }

        public CultureInfo Culture { get; set; }

        public bool ShowButtons { get; set; }

        public TextAlignment TextAlignment { get; set; }
    }
}
