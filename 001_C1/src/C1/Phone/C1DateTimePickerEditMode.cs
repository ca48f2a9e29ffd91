namespace C1.Phone
{
    /// <summary>
    /// Which parts of the date the <see cref="C1DateTimePicker"/> shows and edits.
    /// </summary>
    public enum C1DateTimePickerEditMode
    {
        Date,
        Time,
        DateTime
    }
}
