namespace Yandex.Money.API
{
	/// <summary>
	/// Unknown is zero, the default when no type is set.
	/// </summary>
	public enum ShowcaseAdditionalAuthorizationType
	{
		/// <summary>
		/// Не задано
		/// </summary>
		Unknown,

		/// <summary>
		/// Скайп
		/// </summary>
		Skype
	}
}
