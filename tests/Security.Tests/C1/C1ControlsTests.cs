using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using C1.Phone;
using Microsoft.Phone.Controls;
using Xunit;

namespace Security.Tests.C1
{
    /// <summary>In the app's collection: the popup's job sets the application's root visual, which the app's start uses too.</summary>
    [Collection("App")]
    public class C1ControlsTests
    {
        /// <summary>No screen here: an open popup loads the tree and applies the default templates.</summary>
        static T Shown<T>(T element) where T : FrameworkElement
        {
            var root = new Grid();
            root.Children.Add(element);
            new Popup { Child = root, IsOpen = true };
            return element;
        }

        static T Part<T>(FrameworkElement control, string name) where T : class
        {
            return (T)control.FindName(name);
        }

        static void WithCulture(string name, Action action)
        {
            var saved = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(name);
            try
            {
                action();
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }

        [Fact]
        public void DateTimePickerCommitsThePickedDayOnOkAndKeepsItOnCancel()
        {
            var picker = Shown(new C1DateTimePicker { SelectedDate = new DateTime(2011, 3, 10, 14, 30, 0) });
            var popup = Part<C1Popup>(picker, "Popup");

            Part<Button>(picker, "Button").RaiseTap();
            Assert.True(popup.IsOpen);
            Part<C1LoopingList>(picker, "DaysList").SelectedIndex = 14;
            Part<Button>(picker, "ButtonOK").RaiseClick();
            Assert.Equal(new DateTime(2011, 3, 15, 14, 30, 0), picker.SelectedDate);
            Assert.False(popup.IsOpen);

            Part<Button>(picker, "Button").RaiseTap();
            Part<C1LoopingList>(picker, "DaysList").SelectedIndex = 19;
            Part<Button>(picker, "ButtonCancel").RaiseClick();
            Assert.Equal(new DateTime(2011, 3, 15, 14, 30, 0), picker.SelectedDate);
        }

        [Fact]
        public void TimeModeCommitsThePickedTimeAndKeepsTheDay()
        {
            WithCulture("de-DE", () =>
            {
                var picker = Shown(new C1DateTimePicker { EditMode = C1DateTimePickerEditMode.Time, SelectedDate = new DateTime(2011, 3, 10, 9, 5, 0) });
                Part<Button>(picker, "Button").RaiseTap();
                Part<C1LoopingList>(picker, "HoursList").SelectedIndex = 21;
                Part<C1LoopingList>(picker, "MinutesList").SelectedIndex = 45;

                Part<Button>(picker, "ButtonOK").RaiseClick();

                Assert.Equal(new DateTime(2011, 3, 10, 21, 45, 0), picker.SelectedDate);
                Assert.Equal(Visibility.Collapsed, Part<TextBlock>(picker, "DateLabel").Visibility);
            });
        }

        [Fact]
        public void DateColumnsFollowTheCulturesShortDatePattern()
        {
            foreach (var culture in new[] { "en-US", "de-DE", "ja-JP" })
            {
                WithCulture(culture, () =>
                {
                    var selector = Shown(new C1DateSelector());
                    var order = new[] { "YearsList", "MonthsList", "DaysList" }
                        .OrderBy(n => Grid.GetColumn(Part<FrameworkElement>(selector, n))).ToArray();
                    var expected = culture == "en-US" ? new[] { "MonthsList", "DaysList", "YearsList" }
                        : culture == "de-DE" ? new[] { "DaysList", "MonthsList", "YearsList" }
                        : new[] { "YearsList", "MonthsList", "DaysList" };
                    Assert.Equal(expected, order);
                });
            }
        }

        [Fact]
        public void TwentyFourHourCulturesHideAmPmAndListTwentyFourHours()
        {
            WithCulture("de-DE", () =>
            {
                var selector = Shown(new C1TimeSelector { SelectedTime = new TimeSpan(14, 35, 0) });
                Assert.Equal(Visibility.Collapsed, Part<C1LoopingList>(selector, "AMPMList").Visibility);
                Assert.Equal(24, Part<C1LoopingList>(selector, "HoursList").Items.Count);
                Assert.Equal(14, Part<C1LoopingList>(selector, "HoursList").SelectedIndex);
            });
            WithCulture("en-US", () =>
            {
                var selector = Shown(new C1TimeSelector { SelectedTime = new TimeSpan(14, 35, 0) });
                Assert.Equal(Visibility.Visible, Part<C1LoopingList>(selector, "AMPMList").Visibility);
                Assert.Equal(12, Part<C1LoopingList>(selector, "HoursList").Items.Count);
                Assert.Equal(2, Part<C1LoopingList>(selector, "HoursList").SelectedIndex);
                Assert.Equal(1, Part<C1LoopingList>(selector, "AMPMList").SelectedIndex);
            });
        }

        [Fact]
        public void YearSelectionIsClampedIntoTheYearRange()
        {
            var selector = Shown(new C1DateSelector { FirstYear = 2000, LastYear = 2010 });
            var years = Part<C1LoopingList>(selector, "YearsList");

            selector.SelectedDate = new DateTime(2020, 5, 6);

            Assert.Equal(11, years.Items.Count);
            Assert.Equal(10, years.SelectedIndex);
            // The clamped list selection is written back: the date lands in the last year.
            Assert.Equal(new DateTime(2010, 5, 6), selector.SelectedDate);
        }

        [Fact]
        public void DateSetInCodeIsKeptWhenItsMonthOrYearDiffersFromTheShownOne()
        {
            var selector = Shown(new C1DateSelector { SelectedDate = new DateTime(2024, 2, 29) });
            var days = Part<C1LoopingList>(selector, "DaysList");

            selector.SelectedDate = new DateTime(2023, 3, 1);
            Assert.Equal(new DateTime(2023, 3, 1), selector.SelectedDate);

            selector.SelectedDate = new DateTime(2023, 1, 31);
            selector.SelectedDate = new DateTime(2023, 2, 15);
            Assert.Equal(new DateTime(2023, 2, 15), selector.SelectedDate);
            Assert.Equal(28, days.Items.Count);
            Assert.Equal(14, days.SelectedIndex);
        }

        static C1LoopingList LoopingList(bool circular)
        {
            var list = Shown(new C1LoopingList { Height = 444, IsCircular = circular, ItemsSource = Enumerable.Range(1, 12).ToList() });
            list.SelectedIndex = 0;
            return list;
        }

        static C1LoopingPanel PanelOf(C1LoopingList list)
        {
            return (C1LoopingPanel)VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(list, 0), 0);
        }

        [Fact]
        public void LoopingListSelectsAroundTheCircleAndReportsTaps()
        {
            var list = LoopingList(true);
            var panel = PanelOf(list);
            int taps = 0;
            object tapped = null;
            list.ItemTap += (s, e) => { taps++; tapped = s; };

            panel.SetVerticalOffset(-148);
            Assert.Equal(12, list.SelectedItem);
            panel.SetVerticalOffset(14 * 148);
            Assert.Equal(3, list.SelectedItem);
            list.SelectedIndex = 5;
            Assert.Equal(5 * 148, panel.VerticalOffset);

            // A tap on one item raises ItemTap once, with that item as the sender.
            var item = (C1LoopingListItem)panel.Children[2];
            item.RaiseTap();
            Assert.Equal(1, taps);
            Assert.Same(item, tapped);
        }

        [Fact]
        public void BoundedLoopingListStopsAtItsEnds()
        {
            var list = LoopingList(false);
            var panel = PanelOf(list);

            panel.SetVerticalOffset(-148);
            Assert.Equal(1, list.SelectedItem);
            panel.SetVerticalOffset(14 * 148);
            Assert.Equal(12, list.SelectedItem);
        }

        /// <summary>Puts the popup on a page in the app's frame, runs the test body, then gives the app its root back.</summary>
        static void OnAPage(C1Popup popup, Action<PhoneApplicationFrame, PhoneApplicationPage> body)
        {
            var app = Application.Current ?? new Application();
            var savedRoot = app.RootVisual;
            var frame = new PhoneApplicationFrame();
            var page = new PhoneApplicationPage();
            var root = new Grid();
            root.Children.Add(popup);
            page.Content = root;
            frame.Content = page;
            app.RootVisual = frame;
            try
            {
                body(frame, page);
            }
            finally
            {
                app.RootVisual = savedRoot;
            }
        }

        [Fact]
        public void PopupOpensAndTheBackKeyClosesItInsteadOfLeaving()
        {
            var popup = new C1Popup { Content = new TextBlock() };
            OnAPage(popup, (frame, page) =>
            {
                new Popup { Child = frame, IsOpen = true };
                var changes = 0;
                popup.IsOpenChanged += (s, e) => changes++;

                popup.IsOpen = true;
                Assert.True(frame.RaiseBackKeyPress());
                Assert.False(popup.IsOpen);
                Assert.Equal(2, changes);
                // Closed, it no longer holds the back key.
                Assert.False(frame.RaiseBackKeyPress());
            });
        }

        [Fact]
        public void PopupOpenedBeforeItsTemplateIsAppliedOpensWhenShown()
        {
            var content = new TextBlock();
            var popup = new C1Popup { Content = content };
            OnAPage(popup, (frame, page) =>
            {
                popup.IsOpen = true;
                new Popup { Child = frame, IsOpen = true };

                Assert.True(popup.IsOpen);
                Assert.Equal(page.ActualWidth, content.Width);
                Assert.True(frame.RaiseBackKeyPress());
                Assert.False(popup.IsOpen);
            });
        }

        sealed class Command : ICommand
        {
            public object Ran;

            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                Ran = parameter;
            }
        }

        [Fact]
        public void HoldShowsTheContextMenuAndATappedItemRunsItsCommandAndClosesIt()
        {
            var target = Shown(new Border());
            var command = new Command();
            var copy = new C1MenuItem { Header = "Copy", Command = command, CommandParameter = "copy" };
            var menu = new C1ContextMenu();
            menu.Items.Add(copy);
            menu.Items.Add(new C1Separator());
            C1ContextMenuService.SetContextMenu(target, menu);

            target.RaiseHold();
            Assert.True(menu.IsOpen);
            copy.RaiseTap();

            Assert.Equal("copy", command.Ran);
            Assert.False(menu.IsOpen);
        }

        [Fact]
        public void HoldOnAnElementOutsideTheTreeShowsNoMenu()
        {
            var grid = new Grid();
            var target = new Border();
            grid.Children.Add(target);
            var menu = new C1ContextMenu();
            C1ContextMenuService.SetContextMenu(target, menu);

            target.RaiseHold();

            Assert.False(menu.IsOpen);
        }

        [Fact]
        public void HslColorFromRgb()
        {
            var color = new C1HslColor(Color.FromArgb(255, 255, 128, 128));

            Assert.Equal(0f, color.Hue);
            Assert.Equal(1f, color.Saturation, 3);
            Assert.Equal(0.751f, color.Luminance, 3);
            Assert.Equal(0.916f, new C1HslColor(Color.FromArgb(255, 255, 0, 128)).Hue, 3);
        }
    }
}
