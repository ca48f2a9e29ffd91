/*
 * One success-screen row with a write-only prompt, value and image URI, plus started and stopped
 * events for image loading.
 */
using System;

namespace Yandex.Money.WP.View.Controls.Interfaces
{
    interface ISuccessValueControl
    {
        String Promt
        {
            set;
        }

        String Value
        {
            set;
        }

        Uri ImageUri
        {
            set;
        }

        event EventHandler ImageLoadingStarted;

        event EventHandler ImageLoadingStopped;
    }
}
