/*
 * Holds top and bottom flags for a list and raises BoundaryChanged with the boundary and its state
 * on every set of either property, even when the value is unchanged. The constructor writes the
 * top flag directly, so the starting state raises no event.
 */
using System;

namespace Yandex.Money.WP.ViewModel
{
    public class BoundaryChangedEventArgs
    {
        public bool IsReached { get; set; }
        public Boundary Boundary { get; set; }
    }

    public class ListBoxBoundaryDetector
    {
        /// <summary>
        /// Names matching the IsTop and IsBottom properties, for use where properties are referred
        /// to by string.
        /// </summary>
        public static String IsTopProperty = "IsTop";
        public static String IsBottomProperty = "IsBottom";

        private bool _isTop = false;
        private bool _isBottom = false;

        /// <summary>
        /// Starts at the top by default; the bottom flag always starts false.
        /// </summary>
        public ListBoxBoundaryDetector(bool isTop = true)
        {
            _isTop = isTop;
        }

        public bool IsTop
        {
            get { return _isTop; }
            // No equality check, so setting the same value raises the event again.
            set
            {
                _isTop = value;

                OnBoundaryChanged(Boundary.Top, _isTop);
            }
        }
        public bool IsBottom
        {
            get { return _isBottom; }
            set
            {
                _isBottom = value;

                OnBoundaryChanged(Boundary.Bottom, _isBottom);
            }
        }

        public event BoundaryChangedEventHandler BoundaryChanged;

        private void OnBoundaryChanged(Boundary boundary, bool isReached)
        {
            if(BoundaryChanged != null)
                BoundaryChanged(this, new BoundaryChangedEventArgs {Boundary = boundary, IsReached = isReached });
        }
    }
}
