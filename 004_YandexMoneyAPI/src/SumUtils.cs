using System;
using System.Globalization;

namespace Yandex.Money.API
{
    /// <summary>
    /// Sums as the user types them, and the fee on transfers between accounts.
    /// </summary>
    public static class SumUtils
    {
        /// <summary>
        /// The fee on a transfer to another account: 0.5% of the sum the payee gets.
        /// </summary>
        public const decimal TransferFeeRate = 0.005m;

        /// <summary>
        /// Drops spaces and makes either '.' or ',' the current culture's decimal separator, so "1 234,5" and
        /// "1234.5" both parse with decimal.Parse.
        /// </summary>
        public static string NormalizeSumString(string sum)
        {
            if (string.IsNullOrEmpty(sum))
                return sum;
            var separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            return sum.Replace(" ", "").Replace("\u00A0", "").Replace(",", ".").Replace(".", separator);
        }

        /// <summary>
        /// withFee: the sum the payer pays for the payee to get <paramref name="sum"/>; otherwise the sum the payee
        /// gets when the payer pays <paramref name="sum"/>. Both rounded to kopecks.
        /// </summary>
        public static decimal CalcSumWithFee(decimal sum, bool withFee)
        {
            return Math.Round(withFee ? sum * (1 + TransferFeeRate) : sum / (1 + TransferFeeRate), 2, MidpointRounding.AwayFromZero);
        }
    }
}
