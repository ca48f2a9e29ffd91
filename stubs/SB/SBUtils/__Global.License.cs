// Stand-in for the crypto library's SBUtils unit: the licence check (no key is known, so none is accepted).
using System;

namespace SBUtils
{
	public partial class __Global
	{
		static string FLicenseKey = "";
		static bool FLicenseValid;

		/// <summary>
		/// Records the key. The format of a valid key is not known here, so no key is accepted and
		/// CheckLicenseKey keeps refusing.
		/// </summary>
		public static void SetLicenseKey(string Key)
		{
			FLicenseKey = Key ?? "";
			FLicenseValid = false;
		}

		public static void CheckLicenseKey()
		{
			if (!FLicenseValid)
				throw new EElLicenseError(FLicenseKey.Length == 0 ? "License key is not set" : "Invalid license key");
		}

		/// <summary>The licence types the key unlocks: none without a valid key.</summary>
		public static TElSet GetLicense()
		{
			return new TElSet();
		}

		/// <summary>The licence version of the key: -1 (trial) without a valid key.</summary>
		public static int GetVersion() { return FLicenseValid ? 0 : -1; }

		public static string GetUserName() { return ""; }

		public static string GetCompanyName() { return FLicenseValid ? "" : "Trial"; }
	}
}
