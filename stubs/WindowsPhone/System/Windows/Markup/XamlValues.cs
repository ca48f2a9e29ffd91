// Part of the stand-in XAML loader: converts attribute text (and bound values) to a property's type.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Markup
{
    internal static class XamlValues
    {
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>Returns value as type (values already of that type pass unchanged); text is parsed as XAML does.</summary>
        public static object ConvertTo(object value, Type type)
        {
            if (value == null || type == null || type.IsInstanceOfType(value))
                return value;
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                type = underlying;
            if (type.IsInstanceOfType(value))
                return value;
            if (type == typeof(string))
                return Convert.ToString(value, CultureInfo.CurrentCulture);
            var text = value as string;
            if (text != null)
                return FromText(text, type);
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
            return value;
        }

        public static object FromText(string text, Type type)
        {
            text = text.Trim();
            if (type == typeof(object) || type == typeof(string))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text.Replace('|', ','), true);
            if (type == typeof(double))
            {
                if (string.Equals(text, "Auto", StringComparison.OrdinalIgnoreCase))
                    return double.NaN;
                return double.Parse(text, NumberStyles.Float, Invariant);
            }
            if (type == typeof(bool))
                return bool.Parse(text);
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(text, Invariant);
            if (type == typeof(Duration))
                return string.Equals(text, "Automatic", StringComparison.OrdinalIgnoreCase) ? Duration.Automatic : new Duration(TimeSpan.Parse(text, Invariant));
            if (type == typeof(Thickness))
            {
                var v = Numbers(text);
                return v.Length == 1 ? new Thickness(v[0]) : v.Length == 2 ? new Thickness(v[0], v[1], v[0], v[1]) : new Thickness(v[0], v[1], v[2], v[3]);
            }
            if (type == typeof(Point))
            {
                var v = Numbers(text);
                return new Point(v[0], v[1]);
            }
            if (type == typeof(Size))
            {
                var v = Numbers(text);
                return new Size(v[0], v[1]);
            }
            if (type == typeof(Color))
                return ParseColor(text);
            if (type.IsAssignableFrom(typeof(SolidColorBrush)))
                return new SolidColorBrush(ParseColor(text));
            if (type.IsAssignableFrom(typeof(BitmapImage)))
                return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            if (typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(text, type, Invariant);
            var converter = TypeDescriptor.GetConverter(type);
            if (converter != null && converter.CanConvertFrom(typeof(string)))
                return converter.ConvertFrom(null, Invariant, text);
            var parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null)
                return parse.Invoke(null, new object[] { text });
            var ctor = type.GetConstructor(new[] { typeof(string) });
            if (ctor != null)
                return ctor.Invoke(new object[] { text });
            throw new FormatException("Can't convert '" + text + "' to " + type.Name);
        }

        static double[] Numbers(string text)
        {
            var parts = text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var result = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                result[i] = double.Parse(parts[i], NumberStyles.Float, Invariant);
            return result;
        }

        static Color ParseColor(string text)
        {
            if (text.StartsWith("#"))
            {
                var hex = text.Substring(1);
                if (hex.Length == 6)
                    hex = "FF" + hex;
                uint argb = uint.Parse(hex, NumberStyles.HexNumber, Invariant);
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            var named = typeof(Colors).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named == null)
                throw new FormatException("Unknown color " + text);
            return (Color)named.GetValue(null, null);
        }
    }
}
