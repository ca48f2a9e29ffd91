using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using C1.Phone;
using Microsoft.Phone.Controls;

// The phone controls library (001_C1) on the phone stand-in: each control's job, printing what it did.
public static class C1Example
{
    public static int Run(string[] args)
    {
        var app = Application.Current ?? new Application();
        var frame = new PhoneApplicationFrame();
        var page = new PhoneApplicationPage { Width = 480, Height = 800 };
        var root = new StackPanel();
        page.Content = root;
        frame.Content = page;
        app.RootVisual = frame;
        // No screen here: an open popup is what puts the tree on show (loads it and applies the templates).
        new Popup { Child = frame, IsOpen = true };

        // Date and time picker: open, pick a day, OK sets the value; open, pick again, Cancel keeps it.
        var picker = new C1DateTimePicker { SelectedDate = new DateTime(2011, 3, 10, 14, 30, 0) };
        root.Children.Add(picker);
        Console.WriteLine("picker: " + picker.SelectedDateString + " " + picker.SelectedTimeString);
        ((Button)picker.FindName("Button")).RaiseTap();
        var popup = (C1Popup)picker.FindName("Popup");
        Console.WriteLine("picker popup open: " + popup.IsOpen);
        ((C1LoopingList)picker.FindName("DaysList")).SelectedIndex = 14;
        ((Button)picker.FindName("ButtonOK")).RaiseClick();
        Console.WriteLine("after OK on day 15: " + picker.SelectedDateString + " (popup open: " + popup.IsOpen + ")");
        ((Button)picker.FindName("Button")).RaiseTap();
        ((C1LoopingList)picker.FindName("DaysList")).SelectedIndex = 19;
        ((Button)picker.FindName("ButtonCancel")).RaiseClick();
        Console.WriteLine("after Cancel on day 20: " + picker.SelectedDateString);
        // Time pick: in Time mode the button opens the time editor; hours and minutes chosen, OK sets the time, keeping the day.
        picker.EditMode = C1DateTimePickerEditMode.Time;
        ((Button)picker.FindName("Button")).RaiseTap();
        ((C1LoopingList)picker.FindName("HoursList")).SelectedIndex = 9;
        ((C1LoopingList)picker.FindName("MinutesList")).SelectedIndex = 45;
        ((Button)picker.FindName("ButtonOK")).RaiseClick();
        Console.WriteLine("after OK on 9:45 in Time mode: " + picker.SelectedTimeString + " (selected " + picker.SelectedDate.ToString("yyyy-MM-dd HH:mm") + ", popup open: " + popup.IsOpen + ")");

        // Looping list: circular selection and item tap.
        var list = new C1LoopingList { Height = 444, ItemsSource = Enumerable.Range(1, 12).Select(i => "item " + i).ToList() };
        root.Children.Add(list);
        list.SelectedIndex = 0;
        int taps = 0;
        list.ItemTap += (s, e) => taps++;
        var panel = (C1LoopingPanel)VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(list, 0), 0);
        panel.SetVerticalOffset(-148);
        Console.WriteLine("looping list, one item back from the first: " + list.SelectedItem);
        panel.SetVerticalOffset(12 * 148 + 2 * 148);
        Console.WriteLine("looping list, two items past the last: " + list.SelectedItem);
        var tappedItem = (C1LoopingListItem)panel.Children[2];
        tappedItem.RaiseTap();
        Console.WriteLine("looping list item tapped: ItemTap raised " + taps + " time(s)");

        // Popup: open and close; the back key closes it instead of leaving the page.
        var c1popup = new C1Popup { Content = new TextBlock { Text = "hello" } };
        root.Children.Add(c1popup);
        c1popup.IsOpenChanged += (s, e) => Console.WriteLine("popup IsOpen " + e.OldValue + " -> " + e.NewValue);
        c1popup.IsOpen = true;
        frame.RaiseBackKeyPress();
        Console.WriteLine("after the back key: popup open " + c1popup.IsOpen);

        // Context menu: hold shows it, a tapped item runs its command and closes it.
        var target = new Border();
        root.Children.Add(target);
        var menu = new C1ContextMenu();
        var copy = new C1MenuItem { Header = "Copy", Command = new Command(p => Console.WriteLine("menu command: " + p)), CommandParameter = "copy" };
        menu.Items.Add(copy);
        menu.Items.Add(new C1Separator());
        menu.Items.Add(new C1MenuItem { Header = "Delete" });
        C1ContextMenuService.SetContextMenu(target, menu);
        target.RaiseHold();
        Console.WriteLine("context menu open after hold: " + menu.IsOpen);
        copy.RaiseTap();
        Console.WriteLine("context menu open after tapping Copy: " + menu.IsOpen);

        // HSL colour.
        var hsl = new C1HslColor(Color.FromArgb(255, 255, 128, 128));
        Console.WriteLine("HSL of (255,128,128): hue {0:0.###}, saturation {1:0.###}, luminance {2:0.###}", hsl.Hue, hsl.Saturation, hsl.Luminance);
        return 0;
    }

    sealed class Command : ICommand
    {
        readonly Action<object> _execute;

        public Command(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
