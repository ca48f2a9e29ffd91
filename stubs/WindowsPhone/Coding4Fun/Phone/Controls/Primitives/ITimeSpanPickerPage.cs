// Stands in for Coding4Fun.Phone.Controls.Primitives.ITimeSpanPickerPage<T>: what the picker hands to its page and reads back.
namespace Coding4Fun.Phone.Controls.Primitives
{
    public interface ITimeSpanPickerPage<T> where T : struct
    {
        T? Value { get; set; }

        T Max { get; set; }

        T IncrementStep { get; set; }

        /// <summary>True once the page was closed with its done button.</summary>
        bool Accepted { get; }
    }
}
