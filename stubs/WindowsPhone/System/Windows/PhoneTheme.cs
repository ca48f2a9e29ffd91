// Stands in for the phone's built-in theme resources (the dark theme) that Application.Current.Resources falls back to.
using System.Windows.Controls;
using System.Windows.Media;

namespace System.Windows
{
    internal static class PhoneTheme
    {
        internal static readonly ResourceDictionary Resources = Create();

        static ResourceDictionary Create()
        {
            var resources = new ResourceDictionary();
            resources.Add("PhoneDarkThemeVisibility", Visibility.Visible);
            resources.Add("PhoneLightThemeVisibility", Visibility.Collapsed);
            resources.Add("PhoneBackgroundBrush", new SolidColorBrush(Colors.Black));
            resources.Add("PhoneTextNormalStyle", TextStyle(20, null));
            resources.Add("PhoneTextSubtleStyle", TextStyle(20, new SolidColorBrush(Color.FromArgb(0x99, 0xFF, 0xFF, 0xFF))));
            resources.Add("PhoneTextTitle1Style", TextStyle(72, null));
            return resources;
        }

        static Style TextStyle(double fontSize, Brush foreground)
        {
            var style = new Style(typeof(TextBlock));
            style.Setters.Add(new Setter(TextBlock.FontSizeProperty, fontSize));
            style.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(12, 0, 12, 0)));
            if (foreground != null)
                style.Setters.Add(new Setter(TextBlock.ForegroundProperty, foreground));
            return style;
        }
    }
}
