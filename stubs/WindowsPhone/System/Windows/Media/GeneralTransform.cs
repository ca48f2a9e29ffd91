// Stands in for Silverlight's System.Windows.Media.GeneralTransform (what TransformToVisual gives).
namespace System.Windows.Media
{
    public abstract class GeneralTransform : DependencyObject
    {
        /// <summary>No layout here: elements don't move relative to each other.</summary>
        internal static readonly GeneralTransform Identity = new IdentityTransform();

        public Point Transform(Point point)
        {
            Point result;
            TryTransform(point, out result);
            return result;
        }

        public abstract bool TryTransform(Point inPoint, out Point outPoint);

        sealed class IdentityTransform : GeneralTransform
        {
            public override bool TryTransform(Point inPoint, out Point outPoint)
            {
                outPoint = inPoint;
                return true;
            }
        }
    }
}
