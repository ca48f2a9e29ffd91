// Stands in for C1.Phone.Imaging.C1GifImage (a GIF image source): downloads the image that UriSource names.
using System;
using System.IO;
using System.Net;
using System.Windows.Media;

namespace C1.Phone.Imaging
{
    public class C1GifImage : ImageSource
    {
        private Uri _uriSource;

        public event OpenReadCompletedEventHandler DownloadCompleted;

        /// <summary>The image's bytes once downloaded.</summary>
        public byte[] Bytes { get; private set; }

        public Uri UriSource
        {
            get { return _uriSource; }
            set
            {
                _uriSource = value;
                if (value == null)
                    return;
                var client = new WebClient();
                client.OpenReadCompleted += (s, e) =>
                {
                    if (e.Error == null && !e.Cancelled)
                    {
                        using (var memory = new MemoryStream())
                        {
                            e.Result.CopyTo(memory);
                            Bytes = memory.ToArray();
                        }
                    }
                    if (DownloadCompleted != null)
                        DownloadCompleted(this, e);
                };
                client.OpenReadAsync(value);
            }
        }
    }
}
