/*
 * Trims colons and spaces from both ends; null or empty input is returned as is.
 */
namespace Yandex.Money.API.Methods.Payments
	{
  public static class StringProcessor
  {
    public static string CustomTrim(this string source)
    {
      return string.IsNullOrEmpty(source) ? source : source.Trim(new[] { ':', ' ' });
    }
  }
	}
