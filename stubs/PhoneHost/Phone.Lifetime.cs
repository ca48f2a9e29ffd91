using System;
using System.Reflection;
using Microsoft.Phone.Shell;
using Yandex.Ioc;
using Yandex.Money.WP.Ioc;

namespace PhoneHost
{
    /// <summary>The phone sending the app away ("deactivate") and bringing it back ("activate") after its process ended.</summary>
    public sealed partial class Phone
    {
        /// <summary>Raises Deactivated, then ends the app's process: App and the container with all it made are gone.</summary>
        public void Deactivate()
        {
            if (App == null)
                throw new InvalidOperationException("The app is not running.");
            PhoneApplicationService.Current.RaiseDeactivated();
            Pump();
            App = null;
            typeof(IocSingleton<MoneyIocInitializer>).GetField("_container", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            _output.WriteLine("(deactivated: the app's process has ended)");
        }

        /// <summary>Starts the app's process anew (a new App) and raises Activated, the instance not preserved.</summary>
        public void Activate()
        {
            if (App != null)
                throw new InvalidOperationException("The app is running; deactivate it first.");
            CreateApp();
            PhoneApplicationService.Current.RaiseActivated(false);
            Pump();
        }
    }
}
