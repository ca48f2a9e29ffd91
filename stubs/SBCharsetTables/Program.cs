// Makes the charset tables that 007's table charsets read from ResourceManager("MivaZo.ZalreNo.Unicode"), keys
// "<name>:<TypeName>", in the stream layout of TPlTableCharset.MetaClass.MakeConversionTableFromStream (and, for
// TPlGB_18030Code, the range layout of its LoadResources), computed from the code pages .NET serves. Sets that
// .NET has no code page for get an empty entry (the empty table).
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Text;

static class Program
{
	static Encoding Enc(int cp)
	{
		return Encoding.GetEncoding(cp, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
	}

	// The one character (as a code point) that bytes decode to, or -1.
	static int Decode(Encoding e, byte[] b)
	{
		try
		{
			string s = e.GetString(b);
			if (s.Length == 1 && !char.IsSurrogate(s[0]))
				return s[0];
			if (s.Length == 2 && char.IsSurrogatePair(s[0], s[1]))
				return char.ConvertToUtf32(s[0], s[1]);
		}
		catch (DecoderFallbackException)
		{
		}
		return -1;
	}

	class Page
	{
		public byte Lo, Hi, PriorIndex, PriorChar;
		public int[] Chars;
		public bool[] Prefix;
	}

	static void WritePage(BinaryWriter w, Page p)
	{
		int n = p.Hi - p.Lo + 1;
		w.Write(n);
		bool hi = false;
		for (int i = 0; i < n; i++)
		{
			w.Write((ushort)(p.Chars[i] & 0xFFFF));
			hi |= p.Chars[i] > 0xFFFF;
		}
		w.Write(hi ? n : 0);
		if (hi)
			for (int i = 0; i < n; i++)
				w.Write((byte)(p.Chars[i] >> 16));
		if (p.Prefix == null)
			w.Write((byte)0);
		else
		{
			w.Write((byte)1);
			byte[] bits = new byte[32];
			for (int i = 0; i < 256; i++)
				if (p.Prefix[i])
					bits[i >> 3] |= (byte)(1 << (i & 7));
			w.Write(bits);
		}
		w.Write(new byte[] { p.Lo, p.Hi, p.PriorIndex, p.PriorChar });
	}

	static byte[] Table(int maxDirect, List<Page> pages)
	{
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		w.Write((byte)1);
		w.Write(maxDirect);
		w.Write(pages.Count);
		w.Write(0);
		foreach (Page p in pages)
			WritePage(w, p);
		w.Flush();
		return ms.ToArray();
	}

	static Page NewPage(int lo, int hi)
	{
		Page p = new Page();
		p.Lo = (byte)lo;
		p.Hi = (byte)hi;
		p.Chars = new int[hi - lo + 1];
		for (int i = 0; i < p.Chars.Length; i++)
			p.Chars[i] = 0xFFFD;
		return p;
	}

	// A code page with one or two bytes a character: bytes up to the first that does not decode to itself are
	// direct, the rest are one page; each lead byte gets a page of its trail bytes.
	static byte[] CodePage(int cp, int onlyLo = 0, int onlyHi = 255)
	{
		Encoding e = Enc(cp);
		int maxDirect = -1;
		while (maxDirect < 127 && Decode(e, new byte[] { (byte)(maxDirect + 1) }) == maxDirect + 1)
			maxDirect++;
		Page root = NewPage(maxDirect + 1, 255);
		List<Page> pages = new List<Page> { root };
		for (int b = maxDirect + 1; b <= 255; b++)
		{
			if (b < onlyLo || b > onlyHi)
				continue;
			int c = Decode(e, new byte[] { (byte)b });
			if (c >= 0)
			{
				root.Chars[b - root.Lo] = c;
				continue;
			}
			int[] trail = new int[256];
			int lo = 256, hi = -1;
			for (int t = 0; t < 256; t++)
			{
				trail[t] = Decode(e, new byte[] { (byte)b, (byte)t });
				if (trail[t] >= 0 && Roundtrips(e, trail[t], (byte)b, (byte)t))
				{
					lo = Math.Min(lo, t);
					hi = Math.Max(hi, t);
				}
				else
					trail[t] = -1;
			}
			if (hi < 0)
				continue;
			Page p = NewPage(lo, hi);
			p.PriorChar = (byte)b;
			for (int t = lo; t <= hi; t++)
				if (trail[t] >= 0)
					p.Chars[t - lo] = trail[t];
			root.Prefix = root.Prefix ?? new bool[256];
			root.Prefix[b] = true;
			root.Chars[b - root.Lo] = pages.Count;
			pages.Add(p);
		}
		return Table(maxDirect, pages);
	}

	static bool Roundtrips(Encoding e, int c, params byte[] b)
	{
		try
		{
			byte[] r = e.GetBytes(char.ConvertFromUtf32(c));
			return r.AsSpan().SequenceEqual(b);
		}
		catch (EncoderFallbackException)
		{
			return false;
		}
	}

	// A 94x94 set in its 7-bit form (rows and cells 0x21..0x7E), read from an EUC code page where it stands at
	// (row | 0x80, cell | cellHigh).
	static byte[] Set94(int cp, int cellHigh)
	{
		Encoding e = Enc(cp);
		Page root = NewPage(0x21, 0x7E);
		List<Page> pages = new List<Page> { root };
		for (int r = 0x21; r <= 0x7E; r++)
		{
			Page p = NewPage(0x21, 0x7E);
			p.PriorChar = (byte)r;
			bool any = false;
			for (int t = 0x21; t <= 0x7E; t++)
			{
				byte[] b = { (byte)(r | 0x80), (byte)(t | cellHigh) };
				int c = Decode(e, b);
				if (c >= 0 && Roundtrips(e, c, b))
				{
					p.Chars[t - 0x21] = c;
					any = true;
				}
			}
			if (!any)
				continue;
			root.Prefix = root.Prefix ?? new bool[256];
			root.Prefix[r] = true;
			root.Chars[r - 0x21] = pages.Count;
			pages.Add(p);
		}
		return Table(-1, pages);
	}

	// The BMP ranges of GB 18030's four-byte form: pairs of inclusive [start, end] linear indexes and code points.
	static byte[] GB18030Ranges()
	{
		Encoding e = Enc(54936);
		List<int> raw = new List<int>(), uni = new List<int>();
		int lastRaw = -2, lastUni = -2;
		for (int c = 0x80; c <= 0xFFFF; c++)
		{
			if (c >= 0xD800 && c <= 0xDFFF)
				continue;
			byte[] b;
			try
			{
				b = e.GetBytes(((char)c).ToString());
			}
			catch (EncoderFallbackException)
			{
				continue;
			}
			if (b.Length != 4)
				continue;
			int r = (((b[0] - 0x81) * 10 + (b[1] - 0x30)) * 126 + (b[2] - 0x81)) * 10 + (b[3] - 0x30);
			if (r == lastRaw + 1 && c == lastUni + 1)
			{
				raw[raw.Count - 1] = r;
				uni[uni.Count - 1] = c;
			}
			else
			{
				raw.Add(r); raw.Add(r);
				uni.Add(c); uni.Add(c);
			}
			lastRaw = r;
			lastUni = c;
		}
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		foreach (List<int> l in new[] { raw, uni })
		{
			w.Write(l.Count);
			foreach (int v in l)
				w.Write((ushort)v);
		}
		w.Flush();
		return ms.ToArray();
	}

	static int Main(string[] args)
	{
		Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		SortedDictionary<string, byte[]> t = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
		t["us-ascii:TPlASCII"] = CodePage(20127);
		t["iso-8859-1:TPlISO_8859_1"] = CodePage(28591);
		(string, int)[] single = {
			("windows-1250:TPlCP1250", 1250), ("windows-1251:TPlCP1251", 1251), ("windows-1252:TPlCP1252", 1252),
			("windows-1253:TPlCP1253", 1253), ("windows-1254:TPlCP1254", 1254), ("windows-1255:TPlCP1255", 1255),
			("windows-1256:TPlCP1256", 1256), ("windows-1257:TPlCP1257", 1257), ("windows-1258:TPlCP1258", 1258),
			("IBM437:TPlCP437", 437), ("cp500:TPlCP500", 500), ("cp737:TPlCP737", 737), ("ibm775:TPlCP775", 775),
			("ibm850:TPlCP850", 850), ("ibm852:TPlCP852", 852), ("ibm857:TPlCP857", 857), ("ibm861:TPlCP861", 861),
			("iso-8859-6:TPlISO_8859_6", 28596), ("iso-8859-7:TPlISO_8859_7", 28597), ("iso-8859-8:TPlISO_8859_8", 28598),
			("iso-8859-8-i:TPlISO_8859_8i", 38598), ("iso-8859-9:TPlISO_8859_9", 28599), ("koi8-r:TPlKOI8R", 20866),
			("koi8-u:TPlKOI8U", 21866), ("x-mac-hebrew:TPlMacHebrew", 10005),
			("@:TPlShiftJISData", 932), ("@:TPlUHC", 949), ("big5:TPlBigFive", 950), ("@:TPlGBKData", 936),
			("@:TPlGB_18030Data", 54936),
		};
		foreach ((string key, int cp) in single)
			t[key] = CodePage(cp);
		// TPlJIS_0201 has no aliases of its own and takes TPlASCII's name.
		t["us-ascii:TPlJIS_0201"] = CodePage(932, 0xA1, 0xDF);
		t["@:TPlJIS_0208"] = Set94(20932, 0x80);
		// .NET's EUC-JP (20932) writes JIS X 0212 as (row | 0x80, cell), without the 0x8F prefix.
		t["@:TPlJIS_0212"] = Set94(20932, 0);
		t["@:TPlGB_2312"] = Set94(20936, 0x80);
		t["@:TPlKS_X_1001"] = Set94(51949, 0x80);
		t["@:TPlGB_18030Code"] = GB18030Ranges();
		// No code page in .NET for these: the empty table.
		foreach (string key in new[] { "koi8-t:TPlKOI8T", "armscii-8:TPlARMSCII_8", "viscii:TPlVISCII", "@:TPlHKSCSData",
			"@:TPlISO_IR_165Data", "@:TPlCNS_11643_1", "@:TPlCNS_11643_2", "@:TPlCNS_11643_3", "@:TPlCNS_11643_4",
			"@:TPlCNS_11643_5", "@:TPlCNS_11643_6", "@:TPlCNS_11643_7", "@:TPlCNS_11643_F" })
			t[key] = new byte[0];
		using (ResourceWriter w = new ResourceWriter(args[0]))
			foreach (KeyValuePair<string, byte[]> kv in t)
				w.AddResource(kv.Key, new MemoryStream(kv.Value));
		Console.WriteLine("{0}: {1} tables, {2} bytes", args[0], t.Count, new FileInfo(args[0]).Length);
		return 0;
	}
}
