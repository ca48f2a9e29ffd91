// Stands in for the phone's Microsoft.Phone.Tasks.PhotoChooserTask: the user picks the picture file set in PictureToChoose, else the chooser ends cancelled.
using System;
using System.Windows;

namespace Microsoft.Phone.Tasks
{
    public class PhotoChooserTask
    {
        private bool _shown;

        public event EventHandler<PhotoResult> Completed;

        /// <summary>The picture file the user picks in the chooser; none (null) cancels it.</summary>
        public static string PictureToChoose { get; set; }

        /// <summary>Throws while the chooser is open, as the phone does; it comes back on the UI queue with the picture picked, or cancelled.</summary>
        public void Show()
        {
            if (_shown)
                throw new InvalidOperationException("The chooser is already shown.");
            _shown = true;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                _shown = false;
                string file = PictureToChoose;
                PictureToChoose = null;
                if (Completed != null)
                    Completed(this, file == null ? new PhotoResult(TaskResult.Cancel) : new PhotoResult(TaskResult.OK) { ChosenPhoto = System.IO.File.OpenRead(file), OriginalFileName = file });
            });
        }
    }
}
