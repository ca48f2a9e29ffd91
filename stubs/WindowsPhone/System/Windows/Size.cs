// Stands in for Silverlight's System.Windows.Size.
namespace System.Windows
{
    public struct Size
    {
        public Size(double width, double height) : this()
        {
            Width = width;
            Height = height;
        }

        public static Size Empty
        {
            get { return new Size(double.NegativeInfinity, double.NegativeInfinity); }
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
