// Stands in for the phone's Microsoft.Phone.Tasks.PhotoChooserTask: the stand-in phone has no photos, so the chooser ends cancelled.
using System;
using System.Windows;

namespace Microsoft.Phone.Tasks
{
    public class PhotoChooserTask
    {
        private bool _shown;

        public event EventHandler<PhotoResult> Completed;

        /// <summary>Throws while the chooser is open, as the phone does; it comes back (cancelled) on the UI queue.</summary>
        public void Show()
        {
            if (_shown)
                throw new InvalidOperationException("The chooser is already shown.");
            _shown = true;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                _shown = false;
                if (Completed != null)
                    Completed(this, new PhotoResult(TaskResult.Cancel));
            });
        }
    }
}
