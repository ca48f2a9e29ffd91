/*
 * Dialog page set up through a write-only button layout and content control, exposing a
 * result-present flag and an untyped Result.
 */
using System;
using Yandex.Money.WP.View.Controls;

namespace Yandex.Money.WP.View.Dialogs
{
    interface IDialogPage
    {
        DialogButtons DialogButtons { set; }
        DialogControlBase DialogControl { set; }

        Boolean ResultPresent { get; }
        Object Result { get; }
    }
}
