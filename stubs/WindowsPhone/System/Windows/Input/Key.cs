// Stands in for Silverlight's System.Windows.Input.Key (the keys the code checks).
namespace System.Windows.Input
{
    public enum Key
    {
        None = 0,
        Back = 1,
        Enter = 3,
        Unknown = 255
    }
}
