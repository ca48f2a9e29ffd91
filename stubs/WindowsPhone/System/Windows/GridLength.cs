// Stands in for Silverlight's System.Windows.GridLength.
using System.Globalization;

namespace System.Windows
{
    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel)
        {
        }

        public GridLength(double value, GridUnitType type) : this()
        {
            Value = value;
            GridUnitType = type;
        }

        public static GridLength Auto
        {
            get { return new GridLength(1, GridUnitType.Auto); }
        }

        public double Value { get; private set; }

        public GridUnitType GridUnitType { get; private set; }

        /// <summary>XAML text: "Auto", "*", "2*" or pixels.</summary>
        internal static GridLength Parse(string text)
        {
            if (string.Equals(text, "Auto", StringComparison.OrdinalIgnoreCase))
                return Auto;
            if (text.EndsWith("*"))
                return new GridLength(text.Length == 1 ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
        }
    }
}
