// Stands in for Silverlight's System.Windows.GridUnitType.
namespace System.Windows
{
    public enum GridUnitType
    {
        Auto = 0,
        Pixel = 1,
        Star = 2
    }
}
