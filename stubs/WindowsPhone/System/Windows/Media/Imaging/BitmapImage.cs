// Stands in for Silverlight's System.Windows.Media.Imaging.BitmapImage: an image named by its Uri.
namespace System.Windows.Media.Imaging
{
    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }

        public override string ToString()
        {
            return UriSource != null ? UriSource.OriginalString : base.ToString();
        }
    }
}
