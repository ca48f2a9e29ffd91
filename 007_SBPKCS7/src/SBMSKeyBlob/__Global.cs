/*
 * Converts RSA keys between ASN.1 DER encodings and a binary key-blob layout: an 8-byte header
 * (blob type, version, two reserved zero bytes, a 32-bit algorithm id), a little-endian key struct
 * (magic, bit length, and for RSA the public exponent), then key numbers stored least-significant
 * byte first. ParseMSKeyBlob reads a blob and rebuilds an ASN.1 key through EncodeRSAPublicKey or
 * SBRSA.EncodePrivateKey. WriteMSKeyBlob goes the other way for private keys: EstimateBlobSize
 * checks the DER input and sizes the output, then WriteRSAPrivateKey or WriteDSSPrivateKey fills
 * it. WriteMSPublicKeyBlob and WriteMSDSSPublicKeyBlob build public blobs. Most writers use the
 * same size protocol: when OutSize is too small they store the needed size in OutSize and fail.
 */
namespace SBMSKeyBlob {
using System;
using SBUtils;
using SBRandom;
using SBConstants;
using SBCustomCertStorage;
using SBDSA;
using SBX509;
using SBPEM;
using SBSharedResource;
using SBBlockCipher;
using SBSymmetricCrypto;
using SBStrUtils;
using SBASN1;
using SBASN1Tree;
using SBCRL;
using SBHashFunction;
using SBMath;
using SBRC2;
using SBSHA2;
using BitConverter = SBUtils.SBMisc;
using DateUtils = SBUtils.SBMisc;
using Convert = SBUtils.SBMisc;

/// <summary>
/// Stateless holder of the blob constants and the static parse and write routines.
/// </summary>
public class __Global
{
  /// <summary>
  /// Results of ParseMSKeyBlob and the helpers it calls; 0 means success.
  /// </summary>
  public const int SB_MSKEYBLOB_ERROR_UNSUPPORTED_BLOB_TYPE = 0x2101; //$2101
  public const int SB_MSKEYBLOB_ERROR_INVALID_FORMAT = 0x2102; //$2102
  public const int SB_MSKEYBLOB_ERROR_UNSUPPORTED_VERSION = 0x2103; //$2103
  public const int SB_MSKEYBLOB_ERROR_BUFFER_TOO_SMALL = 0x2104; //$2104
  public const int SB_MSKEYBLOB_ERROR_NO_PRIVATE_KEY = 0x2105; //$2105
  public const int SB_MSKEYBLOB_ERROR_UNSUPPORTED_ALGORITHM = 0x2106; //$2106
  /// <summary>
  /// Caller-side key kinds for the writers. SB_KEY_BLOB_RSA has the same value, 1, as
  /// MS_SIMPLEKEYBLOB.
  /// </summary>
  public const int SB_KEY_BLOB_RSA = 1;
  public const int SB_KEY_BLOB_DSS = 2;  
  
  /// <summary>
  /// Values of the first header byte; ParsePublicKeyStruc accepts only these four.
  /// </summary>
  internal const int MS_SIMPLEKEYBLOB = 1;
  internal const int MS_PUBLICKEYBLOB = 6;
  internal const int MS_PRIVATEKEYBLOB = 7;
  internal const int MS_PLAINTEXTKEYBLOB = 8;
  internal const int MS_VERSION = 2;
  internal const int MS_CP_VERSION = 32;

  private static readonly byte[] Reserved = new byte[32];

  /// <summary>
  /// Builds a public RSA blob from a DER public key in Buffer[StartIndex..StartIndex+Size). On
  /// success it returns true and sets OutSize to the number of bytes written from OutStartIndex. It
  /// returns false with OutSize = 0 for a rejected BlobType, or with OutSize set to the needed size
  /// when the buffer is too small.
  /// </summary>
  internal static bool WriteMSPublicKeyBlob( byte[] Buffer, int StartIndex, int Size, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, byte BlobType)
  {
    byte[] pubexp = null /*hoist*/, modulus = null /*hoist*/;
    try
    {
      byte[] dummy = SBUtils.__Global.EmptyBuffer;
      int maxexpsize = 0/*hoist*/, modulussize = 0/*hoist*/;
      bool Result = false;
      // Only BlobType 1 gets past this check. Because 1 is also SB_KEY_BLOB_RSA, the algorithm
      // chosen below is always the RSA value.
      if (BlobType != MS_SIMPLEKEYBLOB)
      {
        OutSize = 0;
        return Result;
      }
      // Rough upper bound: 1024 bytes of headroom plus twice the input length. For Size 140 the
      // caller must offer at least 1304 bytes.
      int reqsize = 1024 + Size*2;
      if (reqsize > OutSize)
      {
        OutSize = reqsize;
        return Result;
      }
      
      int i = OutStartIndex, i0 = i/*hoist*/;

      /* public key blob */
      OutBuffer[i + 0] = MS_PUBLICKEYBLOB;

      /* version */
      OutBuffer[i + 1] = MS_VERSION;

      /* reserved */
      OutBuffer[i + 2] = 0;
      OutBuffer[i + 3] = 0;

      /* key algorithm */
      uint alg;
      if (BlobType == SB_KEY_BLOB_DSS)
        alg = 0x220000;
      else
        if (BlobType == SB_KEY_BLOB_RSA)
        alg = 0xa40000;
      else
        alg = 0x0;

      // The id is written big-endian. ParsePublicKeyStruc reads these bytes little-endian, so
      // 0xa40000 (bytes 00 a4 00 00) reads back as 0xa400, which the parser accepts as RSA.
      OutBuffer[i + 4] = (byte) (alg >> 24);
      OutBuffer[i + 5] = (byte) ((alg >> 16) & 0xff);
      OutBuffer[i + 6] = (byte) ((alg >> 8) & 0xff);
      OutBuffer[i + 7] = (byte) (alg & 0xff);

      i += 8;
      
      if (alg == 0xa40000)
      {
        /* RSAPUBKEY struc */

        int pubexpsize = 0;

        // The first decode only reports component lengths. The arrays are then sized and a second
        // decode fills them; only the second call's result decides success.
        SBRSA.__Global.DecodePublicKey(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), ref modulus, ref modulussize, ref pubexp, ref pubexpsize, ref dummy, true);        
        SBUtils.__Global.SetLength(ref modulus, modulussize);
        SBUtils.__Global.SetLength(ref pubexp, pubexpsize);
        if (!SBRSA.__Global.DecodePublicKey(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), ref modulus, ref modulussize, ref pubexp, ref pubexpsize, ref dummy, true))
          return Result;
        SBUtils.__Global.SetLength(ref modulus, modulussize);

        // Removing Zeros
        modulus = SBUtils.__Global.TrimZeros(modulus);
        // Leading zero bytes are gone, so the bit length written below is the stripped byte count
        // times 8. A 129-byte modulus with a sign zero becomes 128 bytes, or 1024 bits.
        modulussize = SBUtils.__Global.Length(modulus);

        // Folds the big-endian exponent bytes into an int. For {01,00,01}: 0x01<<16 | 0x00<<8 |
        // 0x01 = 65537.
        maxexpsize = 0;
        int shift = 0;
        for (int j = (int)(pubexpsize - 1); j >= 0; j--)
        {
          maxexpsize |= pubexp[j] << shift;
          shift += 8;
        }

        int structsize = 12;
        // Writes the 12-byte struct after the header. structsize goes in as 12, so the size check
        // inside passes and i moves exactly 12.
        WriteRSAPUBKEY(MS_PUBLICKEYBLOB, (uint) (modulussize * 8), (uint) maxexpsize, ref OutBuffer, i, ref structsize);
        // The next loop stores the modulus reversed, least-significant byte first, right after the
        // struct.
        i += structsize;

        /* store modulus */

        for (int j = 0, __end = modulussize - 1; j <= __end; j += 1)
          OutBuffer[i + j] = modulus[modulussize - j - 1];

        i += modulussize;
        // Total = 8 header + 12 struct + modulus bytes; for a 1024-bit key, 148.
        OutSize = i - i0;
        Result = true;
      }
      return Result;
    }
    finally
    {
      pubexp = null;
      modulus = null;
    }
  }
  
  /// <summary>
  /// Builds a public DSS blob from big-endian P, Q, G, Y. It always returns true unless the size
  /// check fails, in which case OutSize becomes the needed size.
  /// </summary>
  internal static bool WriteMSDSSPublicKeyBlob( byte[] P, byte[] Q, byte[] G, byte[] Y, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize)
  {

    // Null arguments count as zero length.
    int pLength = P == null ? 0 : P.Length, qLength = Q == null ? 0 : Q.Length, gLength = G == null ? 0 : G.Length, yLength = Y == null ? 0 : Y.Length;

    // Same headroom rule as the RSA writer: 1024 plus the summed input lengths.
    int reqsize = 1024 + pLength + qLength + gLength + yLength;
    bool Result = false;
    if (reqsize > OutSize)
    {
      OutSize = reqsize;
      return Result;
    }
  
    int i = OutStartIndex, i0 = i, j;

    /* public key blob */
    OutBuffer[i + 0] = MS_PUBLICKEYBLOB;

    /* version */
    OutBuffer[i + 1] = MS_VERSION;

    /* reserved */
    OutBuffer[i + 2] = 0;
    OutBuffer[i + 3] = 0;

    /* key algorithm */
    uint alg = 0x220000;

    OutBuffer[i + 4] = (byte) (alg >> 24);
    OutBuffer[i + 5] = (byte) ((alg >> 16) & 0xff);
    OutBuffer[i + 6] = (byte) ((alg >> 8) & 0xff);
    OutBuffer[i + 7] = (byte) (alg & 0xff);

    // After the header come four magic bytes. Read little-endian they give 0x31535344, the first
    // magic ParseDSSPUBKEY accepts.
    i += 8;

    /* DSS public key struct */
    /* magic number */
    OutBuffer[i + 0] = 0x44;
    OutBuffer[i + 1] = 0x53;
    OutBuffer[i + 2] = 0x53;
    OutBuffer[i + 3] = 0x31;

    // Skips P's leading zero bytes. pBitlen holds the count of remaining bytes and pBytelen that
    // count times 8; e.g. a 129-byte P with one zero gives 128 and 1024.
    int firstnz = 0;
    while (firstnz < pLength && P[firstnz] == 0)
      firstnz++;
    uint pBitlen = (uint) (pLength - firstnz);
    uint pBytelen = pBitlen * 8;


    // The bit length is stored little-endian.
    OutBuffer[i + 4] = (byte) (pBytelen & 0xff);
    OutBuffer[i + 5] = (byte) ((pBytelen >> 8) & 0xff);
    OutBuffer[i + 6] = (byte) ((pBytelen >> 16) & 0xff);
    OutBuffer[i + 7] = (byte) ((pBytelen >> 24) & 0xff);
    i += 8;

    // Zeroes the P, Q, G and Y slots (pBitlen*3 + 20 bytes). Shorter Q, G or Y values are left
    // zero-padded at their high end.
    SBUtils.__Global.FillChar(OutBuffer, (int)(pBitlen * 3 + 20), (byte)0, i);
    int __end = (int)(pBitlen - 1);
    // Copies P's significant bytes in reverse, so the blob holds it least-significant byte first.
    for (j = 0; j <= __end; j += 1) OutBuffer[i + j] = P[pLength - j - 1];    
    i += (int)pBitlen;

    // At most the last 20 bytes of Q are copied, always into a fixed 20-byte slot.
    __end = (int)SBUtils.__Global.Min(19, qLength - 1);
    for (j = 0; j <= __end; j += 1) OutBuffer[i + j] = Q[qLength - j - 1];    
    i += 20;

    // G and Y take at most pBitlen bytes from their low end, each into a slot of pBitlen bytes.
    __end = (int)SBUtils.__Global.Min(pBitlen, (uint)gLength) - 1;
    for (j = 0; j <= __end; j += 1) OutBuffer[i + j] = G[gLength - j - 1];    
    i += (int)pBitlen;

    __end = (int)SBUtils.__Global.Min(pBitlen, (uint)yLength) - 1;
    for (j = 0; j <= __end; j += 1) OutBuffer[i + j] = Y[yLength - j - 1];
    i += (int)pBitlen;

    // A fixed trailer follows the numbers: four 0xff bytes, then 20 zero bytes.
    OutBuffer[i + 0] = 0xff;
    OutBuffer[i + 1] = 0xff;
    OutBuffer[i + 2] = 0xff;
    OutBuffer[i + 3] = 0xff;
    i += 4;

    SBUtils.__Global.FillChar(OutBuffer, 20, (byte) 0, i);
    i += 20;

    // Total for a 128-byte P: 8 + 8 + 128 + 20 + 128 + 128 + 4 + 20 = 444.
    OutSize = i - i0;

    return true;
  }
  
  /// <summary>
  /// Parses a blob in Buffer and writes the matching ASN.1 key to OutBuffer; BlobType returns the
  /// first header byte. Only RSA public and private blobs are turned into keys. Simple and
  /// plaintext blobs are copied raw after their header.
  /// </summary>
  public static int ParseMSKeyBlob(byte[] Buffer, ref byte[] OutBuffer, ref int OutSize, out int BlobType)
  {
    BlobType = 0;

    int __v;
    int Offset;
    int bufferlength;
    uint keyalg;
    byte[] encexp = new byte[4];

    byte[] modulus = null /*hoist*/, pubexp = null /*hoist*/, pubexp2 = null /*hoist*/, p = null /*hoist*/, q = null /*hoist*/, g = null /*hoist*/, x = null /*hoist*/, y = null /*hoist*/;
    try
    {
      SBUtils.__Global.SetLength(ref pubexp, 0);
      SBUtils.__Global.SetLength(ref pubexp2, 0);
      SBUtils.__Global.SetLength(ref p, 0);
      SBUtils.__Global.SetLength(ref q, 0);
      SBUtils.__Global.SetLength(ref g, 0);
      SBUtils.__Global.SetLength(ref x, 0);
      SBUtils.__Global.SetLength(ref y, 0);
      bufferlength = SBUtils.__Global.Length(Buffer);
      // The 8-byte header must be present before ParsePublicKeyStruc indexes into it.
      if (bufferlength < 8)
        return SB_MSKEYBLOB_ERROR_INVALID_FORMAT;

      Offset = 0;
      // From here on, bufferlength counts only the bytes left after Offset.
      __v = ParsePublicKeyStruc(Buffer, Offset, out BlobType, out keyalg);
      if (__v != 0)
        return __v;

      bufferlength -= 8;
      Offset += 8;
      // A simple or plaintext blob has no key struct, so its body is copied as is. OutSize reports
      // the body length whether or not the copy fit.
      if ((BlobType != MS_PUBLICKEYBLOB) && (BlobType != MS_PRIVATEKEYBLOB))
      {
        /* process simple key blob */
        if (OutSize < bufferlength)
          __v = SB_MSKEYBLOB_ERROR_BUFFER_TOO_SMALL;
        else
        {
          SBUtils.__Global.Move(Buffer, Offset, OutBuffer, 0, bufferlength);
          __v = 0;
        }
        OutSize = bufferlength;
        return __v;
      }

      // The 12-byte RSA struct must fit after the header.
      if (bufferlength < 12)
        return SB_MSKEYBLOB_ERROR_INVALID_FORMAT;

      // These are the little-endian readings of the algorithm ids. The DSS id written by this file
      // (0x220000, read as 0x2200) is not listed, so it ends in the unsupported-algorithm result.
      if (0xa400 == keyalg || 0x2400 == keyalg)
      {
        /* got an RSA key */
        uint modulusbitlength, pubexpv;
        __v = ParseRSAPUBKEY(Buffer, Offset, BlobType, out modulusbitlength, out pubexpv);
        if (__v != 0)
          return __v;

        // The 32-bit exponent is turned into 4 big-endian bytes for the ASN.1 encoder; 65537
        // becomes 00 01 00 01.
        encexp[0] = (byte) (pubexpv >> 24);
        encexp[1] = (byte) ((pubexpv >> 16) & 0xff);
        encexp[2] = (byte) ((pubexpv >> 8) & 0xff);
        encexp[3] = (byte) (pubexpv & 0xff);

        bufferlength -= 12;
        Offset += 12;

        // The modulus must fit in what remains (bit length / 8 bytes).
        if (bufferlength < (modulusbitlength / 8))
          return SB_MSKEYBLOB_ERROR_INVALID_FORMAT;

        if (BlobType == MS_PUBLICKEYBLOB)
        {
          /* move modulus */
          SBUtils.__Global.SetLength(ref modulus, (int)(modulusbitlength >> 3));
          // Reverses the little-endian modulus into big-endian order.
          int __end = (int)((modulusbitlength >> 3) - 1);
          for (int i = 0; i <= __end; i += 1)
            modulus[i] = Buffer[Offset + (modulusbitlength >> 3) - i - 1];

          if (EncodeRSAPublicKey((byte[]) modulus, (byte[]) encexp, ref OutBuffer, ref OutSize))
            __v = 0;
          else
            __v = SB_MSKEYBLOB_ERROR_BUFFER_TOO_SMALL;
        }
        else
        {
          // A private blob holds the modulus (n/8 bytes), five fields of n/16 bytes and a private
          // exponent of n/8, which is 9n/16 in all. For n = 1024: 128 + 5*64 + 128 = 576 bytes.
          if (bufferlength < (((modulusbitlength >> 1) + (modulusbitlength >> 4))))
            return SB_MSKEYBLOB_ERROR_INVALID_FORMAT;

          SBUtils.__Global.SetLength(ref modulus, (int)(modulusbitlength >> 3));
          SBUtils.__Global.SetLength(ref pubexp2, (int)(modulusbitlength >> 3));
          SBUtils.__Global.SetLength(ref p, (int)(modulusbitlength >> 4));
          SBUtils.__Global.SetLength(ref q, (int)(modulusbitlength >> 4));
          SBUtils.__Global.SetLength(ref g, (int)(modulusbitlength >> 4));
          SBUtils.__Global.SetLength(ref x, (int)(modulusbitlength >> 4));
          SBUtils.__Global.SetLength(ref y, (int)(modulusbitlength >> 4));
          // Each field is read by indexing from its end backwards, which reverses it into
          // big-endian order.
          int __end = (int)((modulusbitlength >> 3) - 1);
          for (int i = 0; i <= __end; i += 1)
          {
            modulus[i] = Buffer[Offset + (modulusbitlength >> 3) - i - 1];
            // The last field starts at n/8 + 5*n/16, after the modulus and the five half-size
            // fields. For n = 1024 it occupies bytes 448..575 after Offset.
            pubexp2[i] = Buffer[Offset + ((modulusbitlength >> 3) << 1) + 5 * (modulusbitlength >> 4) - i - 1];
          }

          int __end0 = (int)((modulusbitlength >> 4) - 1);
          for (int i = 0; i <= __end0; i += 1)
          {
            // p, q, g, x and y take the five consecutive n/16-byte fields after the modulus, in
            // that order, and are passed to the encoder in the same order.
            p[i] = Buffer[Offset + (modulusbitlength >> 3) + (modulusbitlength >> 4) - i - 1];
            q[i] = Buffer[Offset + (modulusbitlength >> 3) + ((modulusbitlength >> 4) << 1) - i - 1];
            g[i] = Buffer[Offset + (modulusbitlength >> 3) + (3 * modulusbitlength >> 4) - i - 1];
            x[i] = Buffer[Offset + (modulusbitlength >> 3) + (modulusbitlength >> 4) * 4 - i - 1];
            y[i] = Buffer[Offset + (modulusbitlength >> 3) + (5 * modulusbitlength >> 4) - i - 1];
          }

          // Any failure of the encoder is reported as buffer-too-small.
          if (SBRSA.__Global.EncodePrivateKey(modulus, encexp, pubexp2, p, q, g, x, y, ref OutBuffer, ref OutSize))
            __v = 0;
          else
            __v = SB_MSKEYBLOB_ERROR_BUFFER_TOO_SMALL;
        }
      }
      else
        __v = SB_MSKEYBLOB_ERROR_UNSUPPORTED_ALGORITHM;
      return __v;
    }
    finally
    {
      modulus = null;
      pubexp = null;
      pubexp2 = null;
      p = null;
      q = null;
      g = null;
      x = null;
      y = null;
    }
  }

  /// <summary>
  /// Writes a private-key blob from a DER private key. BlobType selects the RSA or DSS writer. It
  /// returns true with OutSize = bytes written, or false with OutSize = 0 (malformed input) or the
  /// needed size.
  /// </summary>
  public static bool WriteMSKeyBlob(byte[] Buffer, ref byte[] OutBuffer, ref int OutSize, byte BlobType)
  {  	
    int Size;
    try
    {
      // EstimateBlobSize throws on DER it can't accept; that is mapped to OutSize = 0.
      Size = EstimateBlobSize(Buffer, BlobType);
    }
    catch
    {
      OutSize = 0;
      return false;
    }

    // The estimate is checked before anything is written, so a too-small buffer is left untouched.
    if (Size > OutSize)
    {
      OutSize = Size;
      return false;
    }
    else
    {
      int Offset = 0;

      /* private key blob */
      OutBuffer[0] = MS_PRIVATEKEYBLOB;

      /* version */
      OutBuffer[1] = MS_VERSION;

      /* reserved */
      OutBuffer[2] = 0;
      OutBuffer[3] = 0;

      uint keyalg;
      // For an unknown BlobType the estimate is 0 and keyalg is 0. The 8 header bytes are still
      // written, and the method then returns false without changing OutSize.
      if (BlobType == SB_KEY_BLOB_DSS)
        keyalg = 0x220000;
      else
        if (BlobType == SB_KEY_BLOB_RSA)
        keyalg = 0xa40000;
      else
        keyalg = 0x0;

      /* key algorithm */
      OutBuffer[4] = (byte) (keyalg >> 24);
      OutBuffer[5] = (byte) ((keyalg >> 16) & 0xff);
      OutBuffer[6] = (byte) ((keyalg >> 8) & 0xff);
      OutBuffer[7] = (byte) (keyalg & 0xff);

      Offset += 8;

      int __v;
      
      // Both writers begin at Offset 8, after the header, and return the count of bytes they wrote
      // or -1.
      if (0x220000 == keyalg)
        __v = WriteDSSPrivateKey(Buffer, ref OutBuffer, Offset);
      else
        if (0xa40000 == keyalg)
        __v = WriteRSAPrivateKey(Buffer, ref OutBuffer, Offset);
      else
        __v = -1;

      if (__v != -1)
      {
        OutSize = 8 + __v;
        return true;
      }
      else
        return false;
    }
  }

  /// <summary>
  /// Picks the key kind from the identifier's runtime type; any other identifier gives false with
  /// OutSize = 0.
  /// </summary>
  public static bool WriteMSKeyBlobEx(byte[] Buffer, ref byte[] OutBuffer, ref int OutSize, SBAlgorithmIdentifier.TElAlgorithmIdentifier Algorithm)
  {
    byte[] dummy = null;
    try
    {
      SBUtils.__Global.SetLength(ref dummy, 0);
      if (Algorithm is SBAlgorithmIdentifier.TElRSAAlgorithmIdentifier)      
        return WriteMSKeyBlob(Buffer, ref OutBuffer, ref OutSize, SB_KEY_BLOB_RSA);      
      else
        if (Algorithm is SBAlgorithmIdentifier.TElDSAAlgorithmIdentifier)
        return WriteMSKeyBlob(Buffer, ref OutBuffer, ref OutSize, SB_KEY_BLOB_DSS);
      else
      {             
        OutSize = 0;
        return false;
      }
    }
    finally
    {
      dummy = null;
    }
  }

  /// <summary>
  /// Checks the 8-byte header at Index and returns 0 or an error code. On failure BlobType and
  /// KeyAlg stay 0. The caller must ensure that 8 bytes exist.
  /// </summary>
  internal static int ParsePublicKeyStruc(byte[] Buffer, int Index, out int BlobType, out uint KeyAlg)
  {
    int Result;

    BlobType = 0;
    KeyAlg = 0;

    byte i = Buffer[Index];
  	
    // The type byte is checked against the four known values before it is stored into BlobType.
    if (!(i == MS_SIMPLEKEYBLOB || i == MS_PUBLICKEYBLOB || i == MS_PRIVATEKEYBLOB || i == MS_PLAINTEXTKEYBLOB))
    {
      Result = SB_MSKEYBLOB_ERROR_UNSUPPORTED_BLOB_TYPE;
      return Result;
    }

    BlobType = Buffer[Index];
    Index++;

    if (Buffer[Index] != MS_VERSION)
    {
      Result = SB_MSKEYBLOB_ERROR_UNSUPPORTED_VERSION;
      return Result;
    }

    Index++;

    // The two reserved bytes must both be zero.
    if (Buffer[Index] != 0 || Buffer[Index + 1] != 0)
    {
      Result = SB_MSKEYBLOB_ERROR_INVALID_FORMAT;
      return Result;
    }

    Index += 2;

    // The algorithm id is read little-endian from bytes 4..7.
    KeyAlg = (uint) Buffer[Index + 3] << 24 | (uint) Buffer[Index + 2] << 16 | (uint) Buffer[Index + 1] << 8 | Buffer[Index];

    return 0;
  }

  /// <summary>
  /// Reads the 12-byte RSA struct at Index: magic, bit length and public exponent, each 32-bit
  /// little-endian.
  /// </summary>
  internal static int ParseRSAPUBKEY(byte[] Buffer, int Index, int BlobType, out uint BitLen, out uint PubExp)
  {
    uint Magic;
    int Result = 0;

    BitLen = 0;
    PubExp = 0;

    Magic = (uint) Buffer[Index + 3] << 24 | (uint) Buffer[Index + 2] << 16 | (uint) Buffer[Index + 1] << 8 | Buffer[Index];
    // Each magic is accepted only with its own blob type, so a private-blob magic inside a public
    // blob is rejected.
    if (!((Magic == 0x31415352 && BlobType == MS_PUBLICKEYBLOB)
      || Magic == 0x32415352 && BlobType == MS_PRIVATEKEYBLOB)) 
    {
      Result = SB_MSKEYBLOB_ERROR_INVALID_FORMAT;
      return Result;
    }
  
    Index += 4;
    
    BitLen = (uint) Buffer[Index + 3] << 24 | (uint) Buffer[Index + 2] << 16 | (uint) Buffer[Index + 1] << 8 | Buffer[Index];
    Index += 4;

    PubExp = (uint) Buffer[Index + 3] << 24 | (uint) Buffer[Index + 2] << 16 | (uint) Buffer[Index + 1] << 8 | Buffer[Index];

    return Result;
  }

  /// <summary>
  /// Writes the 12-byte RSA struct at StartIndex. Size is in/out: below 12 it becomes 12 with
  /// buffer-too-small; on success it is set to 12.
  /// </summary>
  internal static int WriteRSAPUBKEY(int BlobType, uint BitLen, uint PubExp, ref byte[] Buffer, int StartIndex, ref int Size)
  {
    int Result;

    uint Magic;
    const int StructSize = 12;
    if (Size < StructSize)
    {
      Size = StructSize;
      Result = SB_MSKEYBLOB_ERROR_BUFFER_TOO_SMALL;
      return Result;
    }

    // The magic is chosen by blob type; any other type is rejected before any byte is written.
    if (BlobType == MS_PUBLICKEYBLOB)
      Magic = 0x31415352;
    else
      if (BlobType == MS_PRIVATEKEYBLOB)
      Magic = 0x32415352;
    else
    {
      Result = SB_MSKEYBLOB_ERROR_INVALID_FORMAT;
      return Result;
    }

    // All three values are stored little-endian, the mirror of ParseRSAPUBKEY.
    Buffer[StartIndex] = (byte) (Magic & 0xff);
    Buffer[StartIndex + 1] = (byte) ((Magic >> 8) & 0xff);
    Buffer[StartIndex + 2] = (byte) ((Magic >> 16) & 0xff);
    Buffer[StartIndex + 3] = (byte) ((Magic >> 24) & 0xff);

    Buffer[StartIndex + 4] = (byte) (BitLen & 0xff);
    Buffer[StartIndex + 5] = (byte) ((BitLen >> 8) & 0xff);
    Buffer[StartIndex + 6] = (byte) ((BitLen >> 16) & 0xff);
    Buffer[StartIndex + 7] = (byte) ((BitLen >> 24) & 0xff);

    Buffer[StartIndex + 8] = (byte) (PubExp & 0xff);
    Buffer[StartIndex + 9] = (byte) ((PubExp >> 8) & 0xff);
    Buffer[StartIndex + 10] = (byte) ((PubExp >> 16) & 0xff);
    Buffer[StartIndex + 11] = (byte) ((PubExp >> 24) & 0xff);

    Size = StructSize;

    return 0;
  }

  /// <summary>
  /// Reads the DSS magic and bit length at Index. Either of the two DSS magics is accepted, and the
  /// blob type is not checked.
  /// </summary>
  internal static int ParseDSSPUBKEY(byte[] Buffer, int Index, out uint BitLen)
  {
    int Result = 0;

    BitLen = 0;

    uint Magic;
    Magic = (uint) Buffer[Index + 3] << 24 | (uint) Buffer[Index + 2] << 16 | (uint) Buffer[Index + 1] << 8 | Buffer[Index];
    // These values match the DSS magic bytes written by WriteMSDSSPublicKeyBlob and
    // WriteDSSPrivateKey, read little-endian.
    if (Magic != 0x31535344 && Magic != 0x32535344)
    {
      Result = SB_MSKEYBLOB_ERROR_INVALID_FORMAT;
      return Result;
    }

    Index += 4;

    BitLen = (uint) Buffer[Index + 3] << 24 | (uint) Buffer[Index + 2] << 16 | (uint) Buffer[Index + 1] << 8 | Buffer[Index];

    return Result;
  }

  /// <summary>
  /// Encodes big-endian Modulus and Exponent as a SEQUENCE of two INTEGERs. Both arrays must be
  /// non-empty, since their first byte is read.
  /// </summary>
  internal static bool EncodeRSAPublicKey(byte[] Modulus, byte[] Exponent, ref byte[] OutBuffer, ref int OutSize)
  {
    TElASN1ConstrainedTag container;
    TElASN1SimpleTag scalar;
    byte[] buf = null;
    try
    {
      int modlen = SBUtils.__Global.Length(Modulus);
      int explen = SBUtils.__Global.Length(Exponent);
      container = new TElASN1ConstrainedTag();
      // 0x30 is the ASN.1 SEQUENCE tag; 0x2 below is INTEGER.
      container.TagId = (0x30);

      scalar = (TElASN1SimpleTag)container.GetField(container.AddField(false));
      scalar.TagId = (0x2);

      int Offset;
      // DER INTEGERs are signed, so a modulus whose top bit is set gets a leading zero byte to
      // stay positive.
      if (Modulus[0] < 0x80)
      {
        SBUtils.__Global.SetLength(ref buf, modlen);
        Offset = 0;
      }
      else
      {
        SBUtils.__Global.SetLength(ref buf, modlen + 1);
        buf[0] = 0;
        Offset = 1;
      }

      SBUtils.__Global.Move(Modulus, 0, buf, Offset, SBUtils.__Global.Length(buf) - Offset);
      scalar.Content = (byte[])SBUtils.__Global.CloneBuffer(buf);

      scalar = (TElASN1SimpleTag)container.GetField(container.AddField(false));
      scalar.TagId = (0x2);

      // The same sign test is made for the exponent.
      if (Exponent[0] < 0x80)
      {
        SBUtils.__Global.SetLength(ref buf, explen);
        Offset = 0;
      }
      else
      {
        SBUtils.__Global.SetLength(ref buf, explen + 1);
        buf[0] = 0;
        Offset = 1;
      }

      SBUtils.__Global.SetLength(ref buf, explen);
      SBUtils.__Global.Move(Exponent, 0, buf, Offset, SBUtils.__Global.Length(buf) - Offset);

      scalar.Content = (byte[])SBUtils.__Global.CloneBuffer(buf);

      // The result of SaveToBuffer is returned, so OutSize and the success flag follow that call.
      return container.SaveToBuffer(ref OutBuffer, ref OutSize);
    }
    finally
    {
      buf = null;
    }
  }

  /// <summary>
  /// Reads DSS numbers stored least-significant byte first in Buffer from position P: BytesInKey
  /// bytes for P2, 20 for Q, BytesInKey for G and 20 for X. It derives Y and writes a DER private
  /// key. It returns 0 or buffer-too-small.
  /// </summary>
  internal static int DSS2PrivateKey(byte[] Buffer, int P, int BytesInKey, ref byte[] OutBuffer, ref int OutSize)
  {
    byte[] P2 = null /*hoist*/, Q = null /*hoist*/, G = null /*hoist*/, X = null /*hoist*/, Y = null /*hoist*/;
    try
    {
      int i, pos = P;
      SBUtils.__Global.SetLength(ref P2, BytesInKey);
      // Filling from the last index down reverses each field into big-endian order.
      for (i = BytesInKey - 1; i >= 0; i--)
      {
        P2[i] = Buffer[pos];
        pos++;
      }

      SBUtils.__Global.SetLength(ref Q, 20);
      for (i = 19; i >= 0; i--)
      {
        Q[i] = Buffer[pos];
        pos++;
      }

      SBUtils.__Global.SetLength(ref G, BytesInKey);
      for (i = BytesInKey - 1; i >= 0; i--)
      {
        G[i] = Buffer[pos];
        pos++;
      }

      SBUtils.__Global.SetLength(ref X, 20);
      for (i = 19; i >= 0; i--)
      {
        X[i] = Buffer[pos];
        pos++;
      }

      // Y starts zero-filled, four bytes longer than G.
      SBUtils.__Global.SetLength(ref Y, SBUtils.__Global.Length(G) + 4);
      // If this first encode, made before Y is computed, fails, the method returns without doing
      // the modular power.
      if (!SBDSA.__Global.EncodePrivateKey(P2, Q, G, Y, X, ref OutBuffer, ref OutSize))
        return SB_MSKEYBLOB_ERROR_BUFFER_TOO_SMALL;

      SBMath.TLInt lp, lg, lx, ly;
      SBMath.__Global.LCreate(out lp);
      SBMath.__Global.LCreate(out lg);
      SBMath.__Global.LCreate(out lx);
      SBMath.__Global.LCreate(out ly);

      // lp is built from X, lg from G and lx from P2; the names don't follow the source arrays.
      SBUtils.__Global.PointerToLInt(ref lp, X, 20);
      SBUtils.__Global.PointerToLInt(ref lg, G, BytesInKey);
      SBUtils.__Global.PointerToLInt(ref lx, P2, BytesInKey);

      // The result is written into ly and becomes Y.
      SBMath.__Global.LMModPower(lg, lp, lx, ref ly, null, null, false);

      // Y is resized to four bytes per unit of ly.Length before the result is copied out.
      SBUtils.__Global.SetLength(ref Y, (ly.Length << 2));
      SBUtils.__Global.LIntToPointer(ly, ref Y);

      SBMath.__Global.LDestroy(ref lp);
      SBMath.__Global.LDestroy(ref lg);
      SBMath.__Global.LDestroy(ref lx);
      SBMath.__Global.LDestroy(ref ly);

      // The second encode carries the computed Y, and its result decides the return value.
      if (SBDSA.__Global.EncodePrivateKey(P2, Q, G, Y, X, ref OutBuffer, ref OutSize))
        return 0;
      else
        return SB_MSKEYBLOB_ERROR_BUFFER_TOO_SMALL;
    }
    finally
    {
      P2 = null;
      Q = null;
      G = null;
      X = null;
      Y = null;
    }
  }

  /// <summary>
  /// Parses the DER key and returns a byte bound for WriteMSKeyBlob, or throws EElMSKeyBlobError
  /// for input of the wrong shape. An unknown BlobType gives 0.
  /// </summary>
  internal static int EstimateBlobSize(byte[] Buffer, byte BlobType)
  {
    TElASN1ConstrainedTag container;
    int OctetLen;

    if (BlobType == SB_KEY_BLOB_RSA)
    {
      container = new TElASN1ConstrainedTag();
      // The input must load as one constructed element.
      if (!container.LoadFromBuffer(Buffer))
        throw new EElMSKeyBlobError("");
      if (container.Count != 1 || !container.GetField(0).IsConstrained)
        throw new EElMSKeyBlobError("");
      // An RSA key must have exactly nine fields.
      if (((TElASN1ConstrainedTag)container.GetField(0)).Count != 9)
        throw new EElMSKeyBlobError("");

      OctetLen = SBUtils.__Global.Length(((TElASN1SimpleTag)((TElASN1ConstrainedTag)container.GetField(0)).GetField(1)).Content);
      // Bound = 5 × (length of field 1) + 16. A 1024-bit modulus with a sign zero gives 129*5 + 16
      // = 661, above the 596 bytes actually written.
      return OctetLen * 5 + 16;
    }
    else
      if (BlobType == SB_KEY_BLOB_DSS)
    {
      container = new TElASN1ConstrainedTag();
      if (!container.LoadFromBuffer(Buffer))
        throw new EElMSKeyBlobError("");
      if (container.Count != 1 || !container.GetField(0).IsConstrained)
        throw new EElMSKeyBlobError("");
      // A DSS key must have exactly six fields.
      if (((TElASN1ConstrainedTag)container.GetField(0)).Count != 6)
        throw new EElMSKeyBlobError("");

      OctetLen = SBUtils.__Global.Length(((TElASN1SimpleTag)((TElASN1ConstrainedTag)container.GetField(0)).GetField(1)).Content);
      // Bound = 2 × (length of field 1) + 96.
      return OctetLen * 2 + 96;
    }
    else
      return 0;
  }

  /// <summary>
  /// Writes the DSS private struct at Dest[Offset..] from a DER key and returns the byte count, or
  /// -1 when decoding fails or any component is empty.
  /// </summary>
  internal static int WriteDSSPrivateKey(byte[] Buffer, ref byte[] Dest, int Offset)
  {
    int Result = -1;
    
    byte[] P = null /*hoist*/, Q = null /*hoist*/, G = null /*hoist*/, X = null /*hoist*/, Y = null /*hoist*/;
    try
    {
      int PLength = 0/*hoist*/, QLength = 0/*hoist*/, XLength = 0/*hoist*/, GLength = 0/*hoist*/, YLength = 0/*hoist*/;
      int i;
      // First pass: only the lengths are wanted, because the arrays are not yet sized.
      SBDSA.__Global.DecodePrivateKey(Buffer, P, ref PLength, ref Q, ref QLength, ref G, ref GLength, ref X, ref XLength, ref Y, ref YLength);
      // A zero or negative length from the probe stops the method before any byte is written.
      if (PLength <= 0 || QLength <= 0 || GLength <= 0 || XLength <= 0 || YLength <= 0) return Result;
        SBUtils.__Global.SetLength(ref P, PLength);
        SBUtils.__Global.SetLength(ref Q, QLength);
        SBUtils.__Global.SetLength(ref G, GLength);
        SBUtils.__Global.SetLength(ref X, XLength);
        SBUtils.__Global.SetLength(ref Y, YLength);

        // Second pass into the sized arrays fills the values; its failure also returns -1.
        if (!SBDSA.__Global.DecodePrivateKey(Buffer, P, ref PLength, ref Q, ref QLength, ref G, ref GLength, ref X, ref XLength, ref Y, ref YLength))
          return Result;

        SBUtils.__Global.SetLength(ref P, PLength);
        SBUtils.__Global.SetLength(ref Q, QLength);
        SBUtils.__Global.SetLength(ref G, GLength);
        SBUtils.__Global.SetLength(ref Y, YLength);
        // P loses all leading zeros. Q and Y are trimmed to no less than 20 bytes, and G to no
        // less than P's length.
        while (P[0] == 0)
          P = SBUtils.__Global.Copy(P, 1, SBUtils.__Global.Length(P));

        while (Q[0] == 0 && SBUtils.__Global.Length(Q) > 20)
          Q = SBUtils.__Global.Copy(Q, 1, SBUtils.__Global.Length(Q));

        while (G[0] == 0 && SBUtils.__Global.Length(G) > SBUtils.__Global.Length(P))
          G = SBUtils.__Global.Copy(G, 1, SBUtils.__Global.Length(G));

        while (Y[0] == 0 && SBUtils.__Global.Length(Y) > 20)
          Y = SBUtils.__Global.Copy(Y, 1, SBUtils.__Global.Length(Y));

        PLength = SBUtils.__Global.Length(P);
        QLength = SBUtils.__Global.Length(Q);
        GLength = SBUtils.__Global.Length(G);
        YLength = SBUtils.__Global.Length(Y);

        // The bit length is derived from the trimmed P; a 128-byte P gives 1024.
        int bitlen = PLength << 3;
        // The magic written next, read little-endian, is 0x32535344, the second value
        // ParseDSSPUBKEY accepts.
        int dest = Offset;      

        /* magic constant */
        Dest[dest + 0] = 0x44;
        Dest[dest + 1] = 0x53;
        Dest[dest + 2] = 0x53;
        Dest[dest + 3] = 0x32;

        Dest[dest + 4] = (byte) (bitlen & 0xff);
        Dest[dest + 5] = (byte) ((bitlen >> 8) & 0xff);
        Dest[dest + 6] = (byte) ((bitlen >> 16) & 0xff);
        Dest[dest + 7] = (byte) ((bitlen >> 24) & 0xff);

        dest += 8;

        int __end = PLength - 1;
        // P, Q, G and Y are each written reversed, least-significant byte first, back to back.
        for (i = 0; i <= __end; i += 1) Dest[dest + i] = P[PLength - i - 1];
        
        dest += PLength;

        __end = QLength - 1;
        for (i = 0; i <= __end; i += 1) Dest[dest + i] = Q[QLength - i - 1];

        dest += QLength;

        __end = GLength - 1;
        for (i = 0; i <= __end; i += 1) Dest[dest + i] = G[GLength - i - 1];
         
        dest += GLength;

        __end = YLength - 1;
        for (i = 0; i <= __end; i += 1) Dest[dest + i] = Y[YLength - i - 1];

        dest += YLength;

        // Zero-fills after Y until the Y region reaches 20 bytes; for YLength 20 nothing is added.
        __end = 19 - YLength;
        for (i = 0; i <= __end; i += 1) Dest[dest + i] = 0;

        dest += 20 - YLength;

        __end = 3;
        // The trailer is four 0xff bytes followed, unlike the public writer, by 20 random bytes.
        for (i = 0; i <= __end; i += 1) Dest[dest + i] = 0xff;

        dest += 4;

        __end = 19;
        for (i = 0; i <= __end; i += 1) Dest[dest + i] = (byte) SBUtils.__Global.SBRndGenerate(256);
        dest += 20;

        // The count excludes the header that WriteMSKeyBlob adds on its own.
        Result = dest - Offset;
    }
    finally
    {
      P = null;
      Q = null;
      G = null;
      X = null;
      Y = null;
    }
    return Result;
  }

  /// <summary>
  /// Writes the RSA private struct and fields at Dest[Offset..] from a DER RSAPrivateKey and
  /// returns the byte count, or -1 on bad input. The ASN.1 field order is version, modulus, public
  /// exponent, private exponent, the two primes, the two factors and the coefficient.
  /// </summary>
  internal static int WriteRSAPrivateKey(byte[] Buffer, ref byte[] Dest, int Offset)
  {
    int Result = -1;

    byte[] X = null /*hoist*/;
    int i, dest, BitLen;
    TElASN1ConstrainedTag container;
    byte[] Element = null /*hoist*/;
    byte[] Modulus = null;

    try
    {
      container = new TElASN1ConstrainedTag();
      // Each failed structure check returns -1 before Dest is touched.
      if (!container.LoadFromBuffer(Buffer))
        return Result;

      // The input needs one constructed top element with at least nine children.
      if (container.Count != 1 || !container.GetField(0).IsConstrained || ((TElASN1ConstrainedTag)container.GetField(0)).Count < 9)
        return Result;

      // The first nine children must be primitive, so each can be read as a simple tag's Content.
      int __end = 8;
      for (i = 0; i <= __end; i += 1)
        if (((TElASN1ConstrainedTag)container.GetField(0)).GetField(i).IsConstrained)
        return Result;
      
      /* modulus */
      Modulus = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)container.GetField(0)).GetField(1)).Content;
      i = 0;
      // Drops the modulus's leading zeros; its length then sets BitLen.
      while (i <= SBUtils.__Global.Length(Modulus) && Modulus[i] == 0)
        i++;

      Modulus = SBUtils.__Global.Copy(Modulus, i, SBUtils.__Global.Length(Modulus));
      BitLen = SBUtils.__Global.Length(Modulus) << 3;
      // The magic written next reads little-endian as 0x32415352, the private magic ParseRSAPUBKEY
      // pairs with a private blob.
      dest = Offset;

      /* magic constant */
      Dest[dest + 0] = 0x52;
      Dest[dest + 1] = 0x53;
      Dest[dest + 2] = 0x41;
      Dest[dest + 3] = 0x32;

      // BitLen is stored little-endian at bytes 4..7.
      Dest[dest + 4] = (byte) (BitLen & 0xff);
      Dest[dest + 5] = (byte) ((BitLen >> 8) & 0xff);
      Dest[dest + 6] = (byte) ((BitLen >> 16) & 0xff);
      Dest[dest + 7] = (byte) ((BitLen >> 24) & 0xff);

      Element = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)container.GetField(0)).GetField(2)).Content;

      // An exponent longer than 4 bytes doesn't fit the 32-bit slot and gives -1.
      if (SBUtils.__Global.Length(Element) > 4)
        return Result;

      /* extend pub exp to at least 32 bits */
      if (SBUtils.__Global.Length(Element) < 4)
      {
        // Left-pads with zeros; 65537 as {01,00,01} becomes {00,01,00,01}.
        SBUtils.__Global.SetLength(ref X, 4);
        SBUtils.__Global.FillChar(X, 4, (byte)0, 0);
        SBUtils.__Global.Move(Element, 0, X, 4 - SBUtils.__Global.Length(Element), SBUtils.__Global.Length(Element));
        SBUtils.__Global.SetLength(ref Element, 4);
        SBUtils.__Global.Move(X, 0, Element, 0, 4);
      }

      // The exponent is stored little-endian, and the reversed modulus follows the struct.
      Dest[dest + 8] = Element[3];
      Dest[dest + 9] = Element[2];
      Dest[dest + 10] = Element[1];
      Dest[dest + 11] = Element[0];
      dest += 12;
      int __end0 = SBUtils.__Global.Length(Modulus) - 1;
      for (i = 0; i <= __end0; i += 1) Dest[dest + i] = Modulus[SBUtils.__Global.Length(Modulus) - i - 1];
      
      dest += SBUtils.__Global.Length(Modulus);

      /* first prime */
      Element = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)container.GetField(0)).GetField(4)).Content;
      // Each remaining field loses its leading zeros and is then left-padded to a fixed width, so
      // the blob offsets depend only on BitLen.
      i = 0;
      while (Element[i] == 0)
        i++;
      Element = SBUtils.__Global.Copy(Element, i, SBUtils.__Global.Length(Element));

      // The primes, factors and coefficient are BitLen/16 bytes each; for BitLen 1024 that is 64.
      i = BitLen >> 4;
      if (SBUtils.__Global.Length(Element) < i)
      {
        SBUtils.__Global.SetLength(ref X, i);
        SBUtils.__Global.FillChar(X, i, (byte)0, 0);
        SBUtils.__Global.Move(Element, 0, X, i - SBUtils.__Global.Length(Element), SBUtils.__Global.Length(Element));
        SBUtils.__Global.SetLength(ref Element, i);
        SBUtils.__Global.Move(X, 0, Element, 0, i);
      }

      int __end1 = SBUtils.__Global.Length(Element) - 1;
      for (i = 0; i <= __end1; i += 1) Dest[dest + i] = Element[SBUtils.__Global.Length(Element) - i - 1];
      dest += SBUtils.__Global.Length(Element);

      /* second prime */
      Element = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)container.GetField(0)).GetField(5)).Content;
      i = 0;
      while (Element[i] == 0)
        i++;
      Element = SBUtils.__Global.Copy(Element, i, SBUtils.__Global.Length(Element));

      i = BitLen >> 4;
      if (SBUtils.__Global.Length(Element) < i)
      {
        SBUtils.__Global.SetLength(ref X, i);
        SBUtils.__Global.FillChar(X, i, (byte)0, 0);
        SBUtils.__Global.Move(Element, 0, X, i - SBUtils.__Global.Length(Element), SBUtils.__Global.Length(Element));
        SBUtils.__Global.SetLength(ref Element, i);
        SBUtils.__Global.Move(X, 0, Element, 0, i);
      }

      int __end2 = SBUtils.__Global.Length(Element) - 1;
      for (i = 0; i <= __end2; i += 1) Dest[dest + i] = Element[SBUtils.__Global.Length(Element) - i - 1];
      dest += SBUtils.__Global.Length(Element);

      /* first factor */
      Element = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)container.GetField(0)).GetField(6)).Content;
      i = 0;
      while (Element[i] == 0)
        i++;
      Element = SBUtils.__Global.Copy(Element, i, SBUtils.__Global.Length(Element));

      i = BitLen >> 4;
      if (SBUtils.__Global.Length(Element) < i)
      {
        SBUtils.__Global.SetLength(ref X, i);
        SBUtils.__Global.FillChar(X, i, (byte)0, 0);
        SBUtils.__Global.Move(Element, 0, X, i - SBUtils.__Global.Length(Element), SBUtils.__Global.Length(Element));
        SBUtils.__Global.SetLength(ref Element, i);
        SBUtils.__Global.Move(X, 0, Element, 0, i);
      }

      int __end3 = SBUtils.__Global.Length(Element) - 1;
      for (i = 0; i <= __end3; i += 1) Dest[dest + i] = Element[SBUtils.__Global.Length(Element) - i - 1];
      dest += SBUtils.__Global.Length(Element);

      /* second factor */
      Element = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)container.GetField(0)).GetField(7)).Content;
      i = 0;
      while (Element[i] == 0)
        i++;
      Element = SBUtils.__Global.Copy(Element, i, SBUtils.__Global.Length(Element));

      i = BitLen >> 4;
      if (SBUtils.__Global.Length(Element) < i)
      {
        SBUtils.__Global.SetLength(ref X, i);
        SBUtils.__Global.FillChar(X, i, (byte)0, 0);
        SBUtils.__Global.Move(Element, 0, X, i - SBUtils.__Global.Length(Element), SBUtils.__Global.Length(Element));
        SBUtils.__Global.SetLength(ref Element, i);
        SBUtils.__Global.Move(X, 0, Element, 0, i);
      }

      int __end4 = SBUtils.__Global.Length(Element) - 1;
      for (i = 0; i <= __end4; i += 1) Dest[dest + i] = Element[SBUtils.__Global.Length(Element) - i - 1];
      dest += SBUtils.__Global.Length(Element);

      /* crt coefficient */
      Element = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)container.GetField(0)).GetField(8)).Content;
      i = 0;
      while (Element[i] == 0)
        i++;
      Element = SBUtils.__Global.Copy(Element, i, SBUtils.__Global.Length(Element));

      i = BitLen >> 4;
      if (SBUtils.__Global.Length(Element) < i)
      {
        SBUtils.__Global.SetLength(ref X, i);
        SBUtils.__Global.FillChar(X, i, (byte)0, 0);
        SBUtils.__Global.Move(Element, 0, X, i - SBUtils.__Global.Length(Element), SBUtils.__Global.Length(Element));
        SBUtils.__Global.SetLength(ref Element, i);
        SBUtils.__Global.Move(X, 0, Element, 0, i);
      }

      int __end5 = SBUtils.__Global.Length(Element) - 1;
      for (i = 0; i <= __end5; i += 1) Dest[dest + i] = Element[SBUtils.__Global.Length(Element) - i - 1];
      dest += SBUtils.__Global.Length(Element);

      /* private exponent */
      Element = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)container.GetField(0)).GetField(3)).Content;
      // The private exponent comes from ASN.1 field 3 but is written last, padded to BitLen/8
      // bytes (128 for a 1024-bit key).
      i = 0;
      while (Element[i] == 0)
        i++;
      Element = SBUtils.__Global.Copy(Element, i, SBUtils.__Global.Length(Element));

      i = BitLen >> 3;
      if (SBUtils.__Global.Length(Element) < i)
      {
        SBUtils.__Global.SetLength(ref X, i);
        SBUtils.__Global.FillChar(X, i, (byte)0, 0);
        SBUtils.__Global.Move(Element, 0, X, i - SBUtils.__Global.Length(Element), SBUtils.__Global.Length(Element));
        SBUtils.__Global.SetLength(ref Element, i);
        SBUtils.__Global.Move(X, 0, Element, 0, i);
      }

      int __end6 = SBUtils.__Global.Length(Element) - 1;
      for (i = 0; i <= __end6; i += 1) Dest[dest + i] = Element[SBUtils.__Global.Length(Element) - i - 1];
      dest += SBUtils.__Global.Length(Element);      

      // For a 1024-bit key: 12 + 128 + 5*64 + 128 = 588 bytes, plus the 8-byte header added by
      // WriteMSKeyBlob.
      Result = dest - Offset;
    }
    finally
    {
      Modulus = null;
      X = null;
      Element = null;
    }
    return Result;
  }
}
} // namespace SBMSKeyBlob
