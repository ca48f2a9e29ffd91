namespace Yandex.Money.WP.ViewModel
{
    /// <summary>
    /// Texts the payments send on the user's behalf.
    /// </summary>
    public static class PaymentUIConsts
    {
        /// <summary>
        /// The short description of a transfer to another account.
        /// </summary>
        public const string DefaultDescription = "Перевод";
    }
}
