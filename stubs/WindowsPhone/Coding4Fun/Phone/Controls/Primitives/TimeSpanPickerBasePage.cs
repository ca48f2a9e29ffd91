// Stands in for Coding4Fun's TimeSpanPickerBasePage: the picker's page with its wheels kept on one value; done accepts it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Navigation;
using Coding4Fun.Phone.Controls.Toolkit.Primitives;
using Microsoft.Phone.Controls;

namespace Coding4Fun.Phone.Controls.Primitives
{
    public abstract class TimeSpanPickerBasePage : PhoneApplicationPage, ITimeSpanPickerPage<TimeSpan>
    {
        private LoopingSelector[] _selectors = new LoopingSelector[0];
        private ValueWrapper<TimeSpan> _current;

        public virtual TimeSpan? Value { get; set; }

        public TimeSpan Max { get; set; }

        public TimeSpan IncrementStep { get; set; }

        public bool Accepted { get; private set; }

        public abstract void InitDataSource();

        protected abstract IEnumerable<LoopingSelector> GetSelectorsOrderedByCulturePattern();

        protected abstract ValueWrapper<TimeSpan> GetNewWrapper(TimeSpan? value);

        /// <summary>The selectors in the order their letters stand in the pattern; those missing from it come last.</summary>
        protected static IEnumerable<LoopingSelector> GetSelectorsOrderedByCulturePattern(string pattern, char[] patternCharacters, params LoopingSelector[] selectors)
        {
            return selectors.Select((s, i) => new { Selector = s, Position = pattern.IndexOf(patternCharacters[i]) })
                .OrderBy(p => p.Position < 0 ? int.MaxValue : p.Position)
                .Select(p => p.Selector)
                .ToList();
        }

        protected void InitializeValuePickerPage(LoopingSelector primarySelector, LoopingSelector secondarySelector, LoopingSelector tertiarySelector)
        {
            _selectors = new[] { primarySelector, secondarySelector, tertiarySelector };
            _current = GetNewWrapper(Value);
            foreach (var selector in _selectors)
            {
                selector.DataSource.SelectedItem = _current;
                selector.DataSource.SelectionChanged += DataSourceSelectionChanged;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (e.NavigationMode == NavigationMode.New)
            {
                Accepted = false;
                InitDataSource();
            }
        }

        protected void OnDoneButtonClick(object sender, EventArgs e)
        {
            Value = _current != null ? _current.Value : (TimeSpan?)null;
            Accepted = true;
            NavigationService.GoBack();
        }

        protected void OnCancelButtonClick(object sender, EventArgs e)
        {
            NavigationService.GoBack();
        }

        /// <summary>A wheel turned: the others follow the same value.</summary>
        private void DataSourceSelectionChanged(object sender, EventArgs e)
        {
            _current = (ValueWrapper<TimeSpan>)((ILoopingSelectorDataSource)sender).SelectedItem;
            foreach (var selector in _selectors)
                selector.DataSource.SelectedItem = _current;
        }
    }
}
