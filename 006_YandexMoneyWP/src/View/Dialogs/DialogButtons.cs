namespace Yandex.Money.WP.View.Dialogs
{
    /// <summary>
    /// OkCancel is value 0, so default(DialogButtons) means Ok and Cancel.
    /// </summary>
    public enum DialogButtons
    {
        OkCancel,      // two buttons: Ok, Cancel
        SaveCancel,    // two buttons: Save, Cancel
        SaveCancelRemove, // three buttons: Save, Cancel, Remove
    }
}
