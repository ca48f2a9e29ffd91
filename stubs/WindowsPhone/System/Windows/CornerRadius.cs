// Stands in for Silverlight's System.Windows.CornerRadius.
namespace System.Windows
{
    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) : this()
        {
            TopLeft = TopRight = BottomRight = BottomLeft = uniformRadius;
        }

        public double TopLeft { get; set; }

        public double TopRight { get; set; }

        public double BottomRight { get; set; }

        public double BottomLeft { get; set; }
    }
}
