// Stands in for Silverlight's System.Windows.PropertyPath: a dotted property path.
namespace System.Windows
{
    public sealed class PropertyPath
    {
        public PropertyPath(string path)
        {
            Path = path;
        }

        public PropertyPath(string path, params object[] pathParameters)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}
