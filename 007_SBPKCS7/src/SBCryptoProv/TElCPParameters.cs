/*
 * Declares TElCPParameters, which adds no members and so behaves exactly like
 * TElRelativeDistinguishedName, inheriting its OID, value, tag and group lists.
 */
using System.Runtime.InteropServices;

using Microsoft.Win32;

using SBChain;
using SBClientServer;
using SBConstants;
using SBConvert;
using SBPMEncoding;
using SBRDN;
using SBUtils;
using SBX509;

namespace SBCryptoProv{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]	public class TElCPParameters : TElRelativeDistinguishedName
	{
	}
}
