namespace Yandex.Money.WP.ViewModel
{
    /// <summary>
    /// One of VirtualList bounds
    /// </summary>
    public enum Boundary
    {
        /// <summary>
        /// Top is 0, so it is the default Boundary value.
        /// </summary>
        Top,
        Bottom
    }
}
