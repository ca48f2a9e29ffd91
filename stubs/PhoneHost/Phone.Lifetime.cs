// Part of the phone host (stands in for the phone): the phone sending the app away ("deactivate") and bringing it back after its process ended ("activate").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Phone.Shell;
using Yandex.Ioc;
using Yandex.Money.WP.Ioc;

namespace PhoneHost
{
    /// <summary>The phone sending the app away ("deactivate") and bringing it back ("activate") after its process ended.</summary>
    public sealed partial class Phone
    {
        /// <summary>The frame's journal (oldest first) that the phone keeps while the app is away.</summary>
        List<Uri> _journal;

        /// <summary>Navigates the page on screen away, raises Deactivated, keeps the journal, then ends the app's process: App and the container with all it made are gone.</summary>
        public void Deactivate()
        {
            if (App == null)
                throw new InvalidOperationException("The app is not running.");
            Frame.RaiseNavigatedAway();
            PhoneApplicationService.Current.RaiseDeactivated();
            Pump();
            _journal = Frame.BackStack.Reverse().Select(entry => entry.Source).ToList();
            App = null;
            typeof(IocSingleton<MoneyIocInitializer>).GetField("_container", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            _output.WriteLine("(deactivated: the app's process has ended)");
        }

        /// <summary>Starts the app's process anew (a new App), puts its journal back and raises Activated, the instance not preserved.</summary>
        public void Activate()
        {
            if (App != null)
                throw new InvalidOperationException("The app is running; deactivate it first.");
            CreateApp();
            Frame.RestoreBackStack(_journal ?? new List<Uri>());
            PhoneApplicationService.Current.RaiseActivated(false);
            Pump();
        }
    }
}
