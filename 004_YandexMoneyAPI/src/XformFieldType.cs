/*
 * Field value kinds with explicit values: String is 0 and Number is 1.
 */
namespace Yandex.Money.API
{
	public enum XformFieldType
	{
		String = 0,
		Number = 1
	}
}
