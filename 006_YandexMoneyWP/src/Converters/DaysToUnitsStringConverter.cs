/*
 * Overrides the base converter's resource name base with "DayString"; every other part of the
 * conversion comes from the base class.
 */
namespace Yandex.Money.WP.Converters
{
    public class DaysToUnitsStringConverter : ValueToUnitsStringConverterBase
    {
        #region Overrides of ValueToUnitsStringConverterBase

        protected override string ResourceNameBase
        {
            get { return "DayString"; }
        }

        #endregion
    }
}
