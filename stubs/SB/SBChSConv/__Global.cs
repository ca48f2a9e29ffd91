// Stands in for the library's SBChSConv unit globals (not shipped): the charset registry by name, and the UTF helpers its charsets call.
using System;
using System.Collections.Generic;
using SBChSConvBase;

namespace SBChSConv
{
	public enum TPlUTF7State
	{
		usDirect,
		usShift,
		usBase64
	}

	public enum TPlConverterLineState
	{
		lsStarted,
		lsFinished
	}

	/// <summary>
	/// Derives from SBUtils' globals, which this unit's files also reach as __Global (SetLength, WideStringOf...).
	/// </summary>
	public class __Global : SBUtils.__Global
	{
		private static readonly List<TPlCharsetInfo> Charsets = new List<TPlCharsetInfo>();

		/// <summary>UTF-8: the least code point that takes n bytes, the lead byte's marker and its payload mask, by n.</summary>
		internal static readonly uint[] UTF8Ranges = { 0, 0, 0x80, 0x800, 0x10000, 0x200000, 0x4000000 };
		internal static readonly byte[] UT8LeadBytes = { 0, 0, 0xC0, 0xE0, 0xF0, 0xF8, 0xFC };
		internal static readonly byte[] UT8LeadMasks = { 0, 0x7F, 0x1F, 0x0F, 0x07, 0x03, 0x01 };

		internal static readonly string Base64Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

		/// <summary>
		/// RFC 2152's directly encoded characters (set D, space, tab, CR and LF).
		/// </summary>
		internal static readonly g.Set<byte> DirectSet = g.Set<byte>.FromData(System.Text.Encoding.ASCII.GetBytes(
			"ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789'(),-./:? \t\r\n"));

		internal static ushort SwapWord(ushort Value)
		{
			return (ushort)((Value >> 8) | (Value << 8));
		}

		internal static uint SwapLong(uint Value)
		{
			return (Value >> 24) | ((Value >> 8) & 0xFF00) | ((Value << 8) & 0xFF0000) | (Value << 24);
		}

		private static void AddCharset(string Category, string Description, string Aliases, TPlCharset.MetaClass Handle, TCharsetCreateProc CreateProc)
		{
			TPlCharsetInfo info = new TPlCharsetInfo();
			info.Category = Category;
			info.Description = Description;
			info.Aliases = Aliases;
			info.Handle = Handle;
			info.Name = Aliases.Split(',')[0];
			info.CreateProc += CreateProc;
			Charsets.Add(info);
		}

		/// <summary>
		/// Creates the charset one of whose aliases is Name (any case); null when none is.
		/// </summary>
		public static IPlCharset CreateCharset(string Name)
		{
			lock (Charsets)
			{
				if (Charsets.Count == 0)
				{
					SBChSConvCharsets.__Global.Initialize();
					SBChSConvBase.__Global.RegisterCharsetLibrary(AddCharset);
				}
			}
			foreach (TPlCharsetInfo info in Charsets)
				foreach (string alias in info.Aliases.Split(','))
					if (string.Equals(alias.Trim(), Name, StringComparison.OrdinalIgnoreCase))
						return info.fCreateProc(info.Handle);
			return null;
		}
	}
}
