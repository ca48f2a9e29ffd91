/*
 * Three field display states: Normal (0), Hidden (1), Disabled (2).
 */
namespace Yandex.Money.API
{
	public enum XformFieldState
	{
		Normal,
		Hidden,
		Disabled
	}
}
