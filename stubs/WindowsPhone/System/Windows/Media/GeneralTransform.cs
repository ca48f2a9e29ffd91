// Stands in for Silverlight's System.Windows.Media.GeneralTransform (what TransformToVisual gives).
namespace System.Windows.Media
{
    public class GeneralTransform : DependencyObject
    {
        /// <summary>No layout here: elements don't move relative to each other.</summary>
        internal static readonly GeneralTransform Identity = new GeneralTransform();

        public Point Transform(Point point)
        {
            return point;
        }
    }
}
