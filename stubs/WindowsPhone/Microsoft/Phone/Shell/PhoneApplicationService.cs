// Stands in for the phone's Microsoft.Phone.Shell.PhoneApplicationService: the app's lifetime events (raised by the phone host) and its State, kept over a deactivation.
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace Microsoft.Phone.Shell
{
    public class PhoneApplicationService
    {
        static PhoneApplicationService _current;
        static Dictionary<string, object> _savedState = new Dictionary<string, object>();

        public PhoneApplicationService()
        {
            _current = this;
            State = new Dictionary<string, object>();
        }

        public static PhoneApplicationService Current
        {
            get { return _current; }
        }

        public IDictionary<string, object> State { get; private set; }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>The phone starting the app anew (the phone host calls it).</summary>
        public void RaiseLaunching()
        {
            if (Launching != null)
                Launching(this, new LaunchingEventArgs());
        }

        /// <summary>The phone bringing the app back; when the process was ended, State comes back as it was saved.</summary>
        public void RaiseActivated(bool isApplicationInstancePreserved)
        {
            if (!isApplicationInstancePreserved)
            {
                foreach (var pair in _savedState)
                    State[pair.Key] = pair.Value;
            }
            if (Activated != null)
                Activated(this, new ActivatedEventArgs(isApplicationInstancePreserved));
        }

        /// <summary>The phone sending the app away; State is kept for its return, the settings are saved.</summary>
        public void RaiseDeactivated()
        {
            if (Deactivated != null)
                Deactivated(this, new DeactivatedEventArgs());
            IsolatedStorageSettings.SaveApplicationSettings();
            _savedState = new Dictionary<string, object>(State);
        }

        /// <summary>The app closing (the back key on its first page); the settings are saved.</summary>
        public void RaiseClosing()
        {
            if (Closing != null)
                Closing(this, new ClosingEventArgs());
            IsolatedStorageSettings.SaveApplicationSettings();
        }
    }
}
