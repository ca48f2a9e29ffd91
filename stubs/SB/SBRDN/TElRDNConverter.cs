// Stand-in for the crypto library's SBRDN unit: TElRDNConverter, distinguished names to and from "/CN=.../O=..." text.
using System;
using System.Collections.Generic;
using System.Text;
using SBUtils;

namespace SBRDN
{
	public class TElRDNConverter : TSBDisposableBase
	{
		internal string FSeparator = "/";
		internal bool FInsertSeparatorPrefix = true;

		static readonly string[] FNames = {
			"CN", "2.5.4.3", "SN", "2.5.4.4", "SERIALNUMBER", "2.5.4.5", "C", "2.5.4.6", "L", "2.5.4.7",
			"ST", "2.5.4.8", "STREET", "2.5.4.9", "O", "2.5.4.10", "OU", "2.5.4.11", "T", "2.5.4.12",
			"G", "2.5.4.42", "E", "1.2.840.113549.1.9.1", "DC", "0.9.2342.19200300.100.1.25", "UID", "0.9.2342.19200300.100.1.1",
		};

		public string Separator
		{
			get { return FSeparator; }
			set { FSeparator = value; }
		}

		/// <summary>Whether the text starts with the separator ("/CN=a/O=b" rather than "CN=a/O=b").</summary>
		public bool InsertSeparatorPrefix
		{
			get { return FInsertSeparatorPrefix; }
			set { FInsertSeparatorPrefix = value; }
		}

		static byte[] OIDOfText(string Dotted)
		{
			string[] p = Dotted.Split('.');
			List<byte> r = new List<byte> { (byte)(int.Parse(p[0]) * 40 + int.Parse(p[1])) };
			for (int i = 2; i < p.Length; i++)
			{
				long v = long.Parse(p[i]);
				List<byte> b = new List<byte> { (byte)(v & 0x7F) };
				for (v >>= 7; v > 0; v >>= 7) b.Insert(0, (byte)(0x80 | (v & 0x7F)));
				r.AddRange(b);
			}
			return r.ToArray();
		}

		public string SaveToDNString(TElRelativeDistinguishedName RDN)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < RDN.Count; i++)
			{
				if (i > 0 || FInsertSeparatorPrefix) sb.Append(FSeparator);
				string oid = SBUtils.__Global.OIDToStr(RDN.get_OIDs(i));
				int k = Array.IndexOf(FNames, oid);
				sb.Append(k > 0 && k % 2 == 1 ? FNames[k - 1] : oid).Append('=').Append(__Global.GetRDNStringValue(RDN, i));
			}
			return sb.ToString();
		}

		/// <summary>Adds the "NAME=value" parts of S; an unknown name fails unless LiberalMode keeps going.</summary>
		public void LoadFromDNString(TElRelativeDistinguishedName RDN, string S, bool LiberalMode)
		{
			foreach (string part in (S ?? "").Split(new[] { FSeparator }, StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = part.IndexOf('=');
				if (eq <= 0)
				{
					if (LiberalMode) continue;
					throw new EZalreNoError("Invalid distinguished name: " + part);
				}
				string name = part.Substring(0, eq).Trim().ToUpperInvariant();
				int k = Array.IndexOf(FNames, name);
				string oid = k >= 0 && k % 2 == 0 ? FNames[k + 1] : (char.IsDigit(name[0]) ? name : null);
				if (oid == null)
				{
					if (LiberalMode) continue;
					throw new EZalreNoError("Unknown attribute in distinguished name: " + name);
				}
				RDN.Add(OIDOfText(oid), Encoding.UTF8.GetBytes(part.Substring(eq + 1).Trim()), (byte)(name == "C" ? 19 : 12));
			}
		}
	}
}
