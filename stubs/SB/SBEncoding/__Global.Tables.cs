// Stand-in for the crypto library's SBEncoding unit: the Base64 and Base32 alphabets and their decoding tables.
namespace SBEncoding
{
	public partial class __Global
	{
		static readonly byte[] Base64Symbols = SBUtils.__Global.BytesOfString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/");
		static readonly byte[] Base32Symbols = SBUtils.__Global.BytesOfString("ABCDEFGHIJKLMNOPQRSTUVWXYZ234567");
		static readonly byte[] Base32ExtSymbols = SBUtils.__Global.BytesOfString("0123456789ABCDEFGHIJKLMNOPQRSTUV");

		/// <summary>Symbol value, 253 for '=', 254 for white space, 255 for anything else.</summary>
		static readonly byte[] Base64Values = Values(Base64Symbols, true);
		static readonly byte[] Base32Values = Values(Base32Symbols, false);
		static readonly byte[] Base32ExtValues = Values(Base32ExtSymbols, false);

		static byte[] Values(byte[] Symbols, bool Marks)
		{
			byte[] v = new byte[256];
			for (int i = 0; i < 256; i++) v[i] = 255;
			for (int i = 0; i < Symbols.Length; i++) v[Symbols[i]] = (byte)i;
			if (Marks)
			{
				v['='] = 253;
				v[' '] = v['\t'] = v['\r'] = v['\n'] = 254;
			}
			return v;
		}
	}
}
