// Stands in for Silverlight's System.Windows.Media.Imaging.BitmapSource: keeps the image bytes it is given.
using System.IO;

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        /// <summary>The bytes last given to SetSource (no decoding here).</summary>
        internal byte[] Bytes { get; private set; }

        public int PixelWidth { get; protected set; }

        public int PixelHeight { get; protected set; }

        public void SetSource(Stream streamSource)
        {
            var copy = new MemoryStream();
            streamSource.CopyTo(copy);
            Bytes = copy.ToArray();
        }
    }
}
