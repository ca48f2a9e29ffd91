// Stands in for Silverlight's System.Windows.Clipboard: the stand-in phone's clipboard text.
namespace System.Windows
{
    public static class Clipboard
    {
        private static string _text = "";

        public static void SetText(string text)
        {
            _text = text ?? "";
        }

        public static string GetText()
        {
            return _text;
        }
    }
}
