/*
 * Holds constants for symmetric encryption and converts the cipher mode and padding enums to
 * integer codes and back, each pair of overloads being inverse for the listed values.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using SBUtils;
using SBASN1Tree;
using SBRandom;
using SBSHA;

namespace SBSymmetricCrypto
{
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class __Global
  {
    internal const int SYMMETRIC_BLOCK_SIZE = 16384; /* . 16 K */
    internal const TSBSymmetricCryptoMode SYMMETRIC_DEFAULT_MODE = TSBSymmetricCryptoMode.cmCBC;

  // Encryption mode conversions
    internal static int ConvertSymmetricCryptoMode(TSBSymmetricCryptoMode Value)
    {
      // Modes not listed give 0; the reverse overload maps each of these codes back to the same
      // mode and any other value to cmDefault.
      switch (Value)
      {
        case TSBSymmetricCryptoMode.cmECB: return 1;
        case TSBSymmetricCryptoMode.cmCBC: return 2;
        case TSBSymmetricCryptoMode.cmCTR: return 4;
        case TSBSymmetricCryptoMode.cmCFB8: return 3;
        case TSBSymmetricCryptoMode.cmCCM: return 6;
        case TSBSymmetricCryptoMode.cmGCM: return 7;
        default: return 0;
      }
    }
    internal static TSBSymmetricCryptoMode ConvertSymmetricCryptoMode(int Value)
    {
      switch (Value)
      {
        case 1: return TSBSymmetricCryptoMode.cmECB;
        case 2: return TSBSymmetricCryptoMode.cmCBC;
        case 4: return TSBSymmetricCryptoMode.cmCTR;
        case 3: return TSBSymmetricCryptoMode.cmCFB8;
        case 6: return TSBSymmetricCryptoMode.cmCCM;
        case 7: return TSBSymmetricCryptoMode.cmGCM;
        default: return TSBSymmetricCryptoMode.cmDefault;
      }
    }
    // Encryption padding conversions
    internal static int ConvertSymmetricCipherPadding(TSBSymmetricCipherPadding Padding)
    {
      // Only cpPKCS5 has a code; any other padding gives 0, and 0 or any unknown code maps back to
      // cpNone.
      switch (Padding)
      {
        case TSBSymmetricCipherPadding.cpPKCS5: return 1;
        default: return 0;
      }
    }
    internal static TSBSymmetricCipherPadding ConvertSymmetricCipherPadding(int Padding)
    {
      switch (Padding)
      {
        case 1: return TSBSymmetricCipherPadding.cpPKCS5;
        default: return TSBSymmetricCipherPadding.cpNone;
      }
    }
  }//__Global

  /// <summary>
  /// Makes the __Global members reachable under the name Unit through inheritance.
  /// </summary>
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class Unit: __Global {}
} //namespace
