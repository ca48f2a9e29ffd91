namespace Yandex.Money.API
{
	/// <summary>
	/// Типы источников кредита с возможностью произвести выплату
	/// </summary>
	public enum MoneySourceType
	{
		/// <summary>
		/// Счет платежа
		/// </summary>
		YandexMoneyAccount,
		/// <summary>
		/// Банковская карта
		/// </summary>
		BankCard
	}
}
