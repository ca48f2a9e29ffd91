/*
 * Implements the string converter with .NET encodings: UTF8Encoding for UTF-8 and UnicodeEncoding
 * for UTF-16 little-endian, with "utf-8" as the default charset name.
 */
using System.Text;

namespace SBUnicode {
using System.Runtime.InteropServices;
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElUnicodeConverter : SBUtils.TElStringConverter
	{
		/// <summary>
		/// Stores any name as given, with no check against a known charset.
		/// </summary>
		protected internal override void SetDefCharset(string Value) 
		{
			FDefCharset = Value;
		}

		protected override void Dispose(bool Disposing) 
		{
			if (!em) 
			{
				try { if (Disposing) { } }
				finally 
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElUnicodeConverter() 
		{
			FDefCharset = "utf-8";
		}

		public override byte[] StrToUtf8(string Source)
		{
			return new UTF8Encoding().GetBytes(Source);
		}

		public override string Utf8ToStr(byte[] Source)
		{
			// A default UTF8Encoding replaces invalid byte sequences with U+FFFD instead of
			// throwing.
			return new UTF8Encoding().GetString(Source, 0, Source.Length);
		}

		public override byte[] StrToWideStr(string Source)
		{
			// GetBytes writes no byte-order mark, only two bytes per UTF-16 code unit.
			return new UnicodeEncoding().GetBytes(Source);
		}

		public override string WideStrToStr(byte[] Source)
		{
			return new UnicodeEncoding().GetString(Source, 0, Source.Length);
		}
	}
}
