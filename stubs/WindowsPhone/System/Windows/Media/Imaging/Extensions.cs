// Stands in for the phone's System.Windows.Media.Imaging.Extensions: SaveJpeg writes the bitmap's bytes (no re-encoding here).
using System.IO;

namespace System.Windows.Media.Imaging
{
    public static class Extensions
    {
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            if (bitmap.Bytes != null)
                targetStream.Write(bitmap.Bytes, 0, bitmap.Bytes.Length);
        }
    }
}
