using System;
using SBChSConv;
using Xunit;

namespace Security.Tests.Crypto
{
	public class CharsetsTests
	{
		private static byte[] Convert(string from, string to, byte[] source, short options = 0)
		{
			TPlConverter c = new TPlConverter(SBChSConv.__Global.CreateCharset(from), SBChSConv.__Global.CreateCharset(to));
			byte[] dest;
			c.Convert(source, out dest, options);
			return dest;
		}

		private static byte[] Utf8(string s) { return System.Text.Encoding.UTF8.GetBytes(s); }

		[Theory]
		[InlineData("windows-1251", "Привет", "CF F0 E8 E2 E5 F2")]
		[InlineData("koi8-r", "Привет", "F0 D2 C9 D7 C5 D4")]
		[InlineData("shift_jis", "日本語ｶﾅ", "93 FA 96 7B 8C EA B6 C5")]
		[InlineData("gb18030", "中文", "D6 D0 CE C4")]
		[InlineData("iso-8859-7", "Ωμέγα", "D9 EC DD E3 E1")]
		[InlineData("johab", "한글 감 漢", "D0 65 8B 69 20 88 71 20 F7 D3")]
		public void TableCharsetGivesKnownBytesAndBack(string charset, string text, string hex)
		{
			byte[] encoded = Convert("utf-8", charset, Utf8(text));
			Assert.Equal(hex, BitConverter.ToString(encoded).Replace('-', ' '));
			Assert.Equal(text, System.Text.Encoding.UTF8.GetString(Convert(charset, "utf-8", encoded)));
		}

		[Fact]
		public void Gb18030FourByteFormRoundTrips()
		{
			// U+00B5 is not in GBK, so GB 18030 writes it in its four-byte form.
			byte[] encoded = Convert("utf-8", "gb18030", Utf8("µ€"));
			Assert.Equal("81 30 85 38 A2 E3", BitConverter.ToString(encoded).Replace('-', ' '));
			Assert.Equal("µ€", System.Text.Encoding.UTF8.GetString(Convert("gb18030", "utf-8", encoded)));
		}

		[Theory]
		[InlineData("windows-1251", "丁À", "3F 41")]
		[InlineData("koi8-r", "\u2001Ą", "20 41")]
		[InlineData("gbk", "Ё丁", "A7 A7 B6 A1")]
		public void LackingCharacterGetsALookAlike(string charset, string text, string hex)
		{
			Assert.Equal(hex, BitConverter.ToString(Convert("utf-8", charset, Utf8(text))).Replace('-', ' '));
		}

		[Fact]
		public void UnicodeFormsRoundTrip()
		{
			byte[] utf16 = Convert("utf-8", "utf-16", Utf8("Grüße, 世界 😀"));
			Assert.Equal("Grüße, 世界 😀", System.Text.Encoding.UTF8.GetString(Convert("utf-16", "utf-8", utf16)));
			// Option 32 ends the line, which closes UTF-7's last base64 run.
			byte[] utf7 = Convert("utf-8", "utf-7", Utf8("1 + 1, 世界"), 32);
			Assert.Equal("1 +- 1, +ThZ1TA-", System.Text.Encoding.ASCII.GetString(utf7));
			Assert.Equal("1 + 1, 世界", System.Text.Encoding.UTF8.GetString(Convert("utf-7", "utf-8", utf7)));
		}

		[Fact]
		public void Utf7RunSplitAcrossCallsDecodes()
		{
			// Option 1 carries on from the previous call; here the first part ends right after the '+' that opens a run.
			TPlConverter c = new TPlConverter(SBChSConv.__Global.CreateCharset("utf-7"), SBChSConv.__Global.CreateCharset("utf-8"));
			byte[] first, second;
			c.Convert(System.Text.Encoding.ASCII.GetBytes("a+"), out first, 1);
			c.Convert(System.Text.Encoding.ASCII.GetBytes("ZeVnLA-b"), out second, 1);
			Assert.Equal("a日本b", System.Text.Encoding.UTF8.GetString(first) + System.Text.Encoding.UTF8.GetString(second));
		}

		[Fact]
		public void CharacterMissingFromTableThrowsWhenAsked()
		{
			Assert.Throws<EPlConvError>(() => Convert("utf-8", "koi8-r", Utf8("日本"), 4));
		}
	}
}

namespace Security.Tests.Crypto
{
	public class HttpsClientTests
	{
		[Fact]
		public void SbbPostWebClientUploadEndsInTheLicenceRefusal()
		{
			var client = new Yandex.Money.API.Net.SbbPostWebClientFactory().CreatePostWebClient();
			client.PostData["pattern_id"] = "p2p";
			Yandex.Money.API.UploadDataCompletedEventArgs result = null;
			var done = new System.Threading.ManualResetEventSlim();
			client.UploadDataCompleted += (s, e) => { result = e; done.Set(); };
			client.UploadDataAsync(new System.Uri("https://money.yandex.ru/api/request-payment"));
			Assert.True(done.Wait(30000));
			Assert.IsType<SBUtils.EElLicenseError>(result.Error);
		}
	}
}
