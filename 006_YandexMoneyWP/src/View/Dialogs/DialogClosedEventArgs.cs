/*
 * Dialog-closed event data; ResultPresent tells whether Result holds a value.
 */
using System;

namespace Yandex.Money.WP.View.Dialogs
{
    public class DialogClosedEventArgs : EventArgs
    {
        public bool ResultPresent { get; set; }
        public Object Result { get; set; }
    }
}
