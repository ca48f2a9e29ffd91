using Coding4Fun.Phone.Controls.Primitives;

namespace Yandex.Money.WP.View.Controls
{
    /// <summary>
    /// Adds minimum value for page
    /// </summary>
    public interface ITimeSpanPickerPageEx<T> : ITimeSpanPickerPage<T> where T : struct
    {
        /// <summary>
        /// T is constrained to value types, so Min can never be null.
        /// </summary>
        T Min { get; set; }
    }
}
