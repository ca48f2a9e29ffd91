// Stands in for Silverlight's System.Windows.Media.Imaging.WriteableBitmap: a copy of another bitmap's bytes.
namespace System.Windows.Media.Imaging
{
    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source)
        {
            if (source.Bytes != null)
                SetSource(new IO.MemoryStream(source.Bytes));
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
        }
    }
}
