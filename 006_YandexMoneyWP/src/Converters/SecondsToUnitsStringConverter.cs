using JetBrains.Annotations;

namespace Yandex.Money.WP.Converters
{
    /// <summary>
    /// Конвертирует количество секунд в соответствующую переданным секундам единицу времени.
    /// </summary>
    public class SecondsToUnitsStringConverter : ValueToUnitsStringConverterBase
    {
        /// <summary>
        /// Base name of the resources that hold the unit strings.
        /// </summary>
        protected override string ResourceNameBase
        {
            get
            {
                return "SecondString";
            }
        }
	}
}
