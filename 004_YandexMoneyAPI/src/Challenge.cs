/*
 * Holds one challenge's text, type, three codes and an address as settable properties with no
 * logic.
 */
namespace Yandex.Money.API
{
	public class Challenge
	{
		public string Text { get; set; }

		public ChallengeType Type { get; set; }

		public string Code0 { get; set; }

		public string Code1 { get; set; }

		public string Code2 { get; set; }

		public string Url { get; set; }
	}
}
