/*
 * Compares relative distinguished names component by component, either by OID, value bytes and
 * ASN.1 tag, or by OID and decoded string value. GetRDNStringValue turns one component into text
 * according to its tag, and both string-based comparers call it for every pair they test. Each
 * comparer scans the second name linearly for every component of the first, so component order
 * does not matter. The shared flag IgnoreTagsWhenComparingRDNs affects only the byte-wise
 * comparers.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime;

namespace SBRDN{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class __Global
	{
        /// <summary>
        /// Ignore differences in tags when comparing RDNs
        /// </summary>
        public static bool IgnoreTagsWhenComparingRDNs = false;

		/// <summary>
		/// Returns the string value of the specified RDN component converted to string
		/// </summary>
		public static string GetRDNStringValue(TElRelativeDistinguishedName RDN, int Index)
		{
		    string Result;
		    byte[] V;
		    // Tags are ASN.1 universal tag numbers: the four single-byte string types become text
		    // byte by byte, while UTF8String and BMPString go through the matching .NET encodings.
		    switch (RDN.get_Tags(Index))
		    {
		        case 18/*SB_ASN1_NUMERICSTRING*/:
		        case 19/*SB_ASN1_PRINTABLESTRING*/:
		        case 22/*SB_ASN1_IA5STRING*/:
		        case 26/*SB_ASN1_VISIBLESTRING*/:
		            Result = SBUtils.__Global.StringOfBytes(RDN[Index]);
		            break;
		        case 12/*SB_ASN1_UTF8STRING*/:
		            V = RDN[Index];
		            Result = Encoding.UTF8.GetString(V, 0, V != null ? V.Length : 0);
		            break;
		        case 30/*SB_ASN1_BMPSTRING*/:
		            V = RDN[Index];
		            // A leading byte order mark FE FF or FF FE picks big- or little-endian
		            // decoding and is skipped; without one the value is read as big-endian UTF-16,
		            // so bytes 00 41 give "A".
		            if ((V != null ? V.Length : 0) >= 2 && V[0] == 0xFE && V[1] == 0xFF)
		                Result = Encoding.BigEndianUnicode.GetString(V, 2, (V != null ? V.Length : 0) - 2);
		            else if ((V != null ? V.Length : 0) >= 2 && V[0] == 0xFF && V[1] == 0xFE)
		                Result = Encoding.Unicode.GetString(V, 2, (V != null ? V.Length : 0) - 2);
		            else
		                Result = Encoding.BigEndianUnicode.GetString(V, 0, V != null ? V.Length : 0);
		            break;
		        // Any other tag falls back to the same byte-wise conversion as the printable
		        // string types.
		        default:
		            Result = SBUtils.__Global.StringOfBytes(RDN[Index]);
		            break;
		    }
		    return Result;
		}

		/// <summary>
		/// Compares two RDN values
		/// </summary>
		public static bool CompareRDN(TElRelativeDistinguishedName Name1, TElRelativeDistinguishedName Name2)
		{
		    // Differing counts fail at once; with equal counts every Name1 component must match
		    // some Name2 component, and matches are not marked as used, so one Name2 component can
		    // satisfy several Name1 components.
		    if (Name1.Count != Name2.Count)
		        return false;
	        for (int i = 0; i <= Name1.Count - 1; ++i)
		    {
                byte[] OID = Name1.get_OIDs(i);
                byte[] Val = Name1[i];
                byte Tag = Name1.get_Tags(i);
		        bool Found = false;
		        for (int z = 0; z <= Name2.Count - 1; ++z)
		        {
		            // A match needs equal OID bytes and value bytes, and equal tags unless
		            // IgnoreTagsWhenComparingRDNs is set, so the same text stored as
		            // PrintableString (19) and UTF8String (12) differs by default.
		            if (SBUtils.__Global.CompareMem(Name2.get_OIDs(z), OID) && SBUtils.__Global.CompareMem(Name2[z], Val)
		                && ((Name2.get_Tags(z) == Tag) || IgnoreTagsWhenComparingRDNs))
		            {
                        Found = true;
						break;
					}
				}
                if (!Found)
		            return false;
			}
	        return true;
		}

		/// <summary>
		/// Compares RDN values as strings
		/// </summary>
		public static bool CompareRDNAsStrings(TElRelativeDistinguishedName Name1, TElRelativeDistinguishedName Name2)
        {
			if (Name1.Count != Name2.Count)
				return false;

            for (int i = 0; i <= Name1.Count - 1; ++i)
            {
                byte[] OID = Name1.get_OIDs(i);
                // Decoding first lets values with different tags but the same text match; the
                // string == comparison is ordinal and case-sensitive.
                string Val = GetRDNStringValue(Name1, i);
                bool Found = false;
                
                for (int z = 0; z <= Name2.Count - 1; ++z)
                {
                    if (SBUtils.__Global.CompareMem(Name2.get_OIDs(z), OID) && GetRDNStringValue(Name2, z) == Val)
                    {
                        Found = true;

                        break;
                    }
                }
                
                if (!Found)
                    return false;
            }

            return true;
		}
	
		/// <summary>
		/// Checks if all the items in the inner RDN sequence are found in the outer RDN sequence
		/// </summary>
		public static bool NonstrictCompareRDN(TElRelativeDistinguishedName InnerRDN, TElRelativeDistinguishedName OuterRDN)
		{
		    // There is no count check: an empty InnerRDN returns true, and OuterRDN may hold extra
		    // components.
		    for (int i = 0; i <= InnerRDN.Count - 1; ++i)
		    {
		        byte[] OID = InnerRDN.get_OIDs(i);
		        byte[] Val = InnerRDN[i];
		        byte Tag = InnerRDN.get_Tags(i);
		        bool Found = false;
                for (int z = 0; z <= OuterRDN.Count - 1; ++z)
                {
                    if (SBUtils.__Global.CompareMem(OuterRDN.get_OIDs(z), OID) && SBUtils.__Global.CompareMem(OuterRDN[z], Val)
                        && ((OuterRDN.get_Tags(z) == Tag) || IgnoreTagsWhenComparingRDNs))
                    {
                        Found = true;
                        break;
                    }
                }
                if (!Found)
		            return false;
			}
	        return true;
		}

		/// <summary>
		/// Checks if all the items in the inner RDN sequence are found in the outer RDN sequence by comparing their values as strings
		/// </summary>
		public static bool NonstrictCompareRDNAsStrings(TElRelativeDistinguishedName InnerRDN, TElRelativeDistinguishedName OuterRDN)
        {
            for (int i = 0; i <= InnerRDN.Count - 1; ++i)
            {
                byte[] OID = InnerRDN.get_OIDs(i);
                string Val = GetRDNStringValue(InnerRDN, i);
                bool Found = false;

                for (int z = 0; z <= OuterRDN.Count - 1; ++z)
                {
                    // Each inner component is decoded once, but every outer component is decoded
                    // again for each inner one.
                    if (SBUtils.__Global.CompareMem(OuterRDN.get_OIDs(z), OID) && GetRDNStringValue(OuterRDN, z) == Val)
                    {
                        Found = true;
                        break;
                    }
                }

                if (!Found)
                    return false;
            }

	        return true;
		}

	}
}
