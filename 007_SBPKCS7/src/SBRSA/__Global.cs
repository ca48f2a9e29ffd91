/*
 * RSA operations on SBMath big integers (TLInt) exposed as static methods: PKCS#1 v1.5 signing,
 * verification, encryption and decryption, OAEP encryption and decryption, PSS signing and
 * verification, key generation, and ASN.1 encoding and decoding of public and private keys. Byte
 * arrays become TLInts through PointerToLInt and are raised with LMModPower, either directly or
 * through a CRT split over a nine-INTEGER private key blob. Results come back as bytes through
 * LIntToPointer, and the padding is then built or checked byte by byte. Most methods negotiate
 * sizes: when a caller's ref size is too small they write the needed size and return false, so
 * callers call once to learn it and again with buffers allocated. Each TLInt created with LCreate
 * is passed to LDestroy before the method returns normally.
 */
using System;
using System.Runtime.InteropServices;

using SBMath;
using SBHashFunction;
using SBCryptoProv;
using SBUtils;
using SBASN1Tree;
using SBASN1;

namespace SBRSA
{
	/// <summary>
	/// Holds only static members; the single field hl is shared read-only data used when a private
	/// key blob is built.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class __Global
    {
        /// <summary>
        /// Checks a PKCS#1 v1.5 type 1 signature: raises Signature to PublicExponent modulo
        /// PublicModulus, then requires 00 01 (or a bare 01), at least eight FF bytes, a 00
        /// separator and a tail equal to Hash. No digest identifier is parsed, so Hash must hold
        /// whatever bytes the signer placed after the separator. Any mismatch returns false.
        /// </summary>
        public static bool ValidateSignature(byte[] Hash, byte[] PublicModulus, byte[] PublicExponent, byte[] Signature)
        {
            TLInt SBS, SBE, SBN, SBRet;
            // The four TLInts are released right after the result is turned back into bytes,
            // before any padding check, so the early returns below need no cleanup.
            SBMath.__Global.LCreate(out SBS);
            SBMath.__Global.LCreate(out SBE);
            SBMath.__Global.LCreate(out SBN);
            SBMath.__Global.LCreate(out SBRet);
            SBUtils.__Global.PointerToLInt(ref SBS, Signature, (Signature == null ? 0 : Signature.Length));
            SBUtils.__Global.PointerToLInt(ref SBE, PublicExponent, (PublicExponent == null ? 0 : PublicExponent.Length));
            SBUtils.__Global.PointerToLInt(ref SBN, PublicModulus, (PublicModulus == null ? 0 : PublicModulus.Length));
            // Public-key step s^e mod n; null inputs are converted with length 0.
            SBMath.__Global.LMModPower(SBS, SBE, SBN, ref SBRet, null, null, false);
            byte[] SBBuf;
            int SBSize = SBRet.Length * 4;
            SBBuf = new byte[SBSize];
            SBUtils.__Global.LIntToPointer(SBRet, ref SBBuf, ref SBSize);
            SBMath.__Global.LDestroy(ref SBS);
            SBMath.__Global.LDestroy(ref SBE);
            SBMath.__Global.LDestroy(ref SBN);
            SBMath.__Global.LDestroy(ref SBRet);
            SBUtils.__Global.SetLength(ref SBBuf, SBSize);
            int ModLen = (PublicModulus == null ? 0 : PublicModulus.Length);
            // When the result is longer than the modulus, only its low ModLen bytes are kept and
            // moved to the front. Example: SBSize 132 and ModLen 128 keep bytes 4..131.
            if (SBSize > ModLen)
            {
                SBUtils.__Global.Move(SBBuf, SBSize - ModLen, SBBuf, 0, ModLen);
                SBUtils.__Global.SetLength(ref SBBuf, ModLen);
            }
            bool result = false;
            // The block passes if it starts with 00 01 or with a single 01, the latter covering a
            // byte form without the leading zero; anything else returns false.
            if (((SBBuf == null ? 0 : SBBuf.Length) < 2 || SBBuf[0] != 0 || SBBuf[1] != 1) && SBBuf[0] != 1)
                return result;
            // SBSize becomes the index of the first padding byte: 1 after a bare 01, 2 after 00
            // 01.
            if (SBBuf[0] == 1)
                SBSize = 1;
            else
                SBSize = 2;
            // PadStart marks where the FF run begins so its length can be measured when the loop
            // stops.
            int PadStart = SBSize;
            while (SBSize < (SBBuf == null ? 0 : SBBuf.Length) && SBBuf[SBSize] == 255)
                SBSize++;
            // Requires a 00 right after the FF run and at least eight FF bytes. Example with a
            // 128-byte block and a 20-byte hash: FF fills 2..106, the separator is at 107, and 107
            // - 2 = 105 is at least 8.
            if (SBSize >= (SBBuf == null ? 0 : SBBuf.Length) || SBBuf[SBSize] != 0 || SBSize - PadStart < 8)
                return result;
            // The bytes after the separator must be exactly as many as Hash has; in the example
            // 128 - 107 - 1 = 20.
            if ((SBBuf == null ? 0 : SBBuf.Length) - SBSize - 1 != (Hash == null ? 0 : Hash.Length))
                return result;
    		// Compares the block from offset Length - Hash.Length with Hash; result stays false on
    		// any difference.
    		if (SBUtils.__Global.CompareMem(SBBuf, (SBBuf == null ? 0 : SBBuf.Length) - (Hash == null ? 0 : Hash.Length), Hash, 0)) result = true;
            return result;
        }
        
        /// <summary>
        /// Recovers the block exactly as ValidateSignature does, but returns the bytes after the 00
        /// separator instead of comparing them, and requires no minimum count of FF bytes. A block
        /// that does not start 00 01 or 01, or has no separator after the FF run, yields
        /// EmptyArray.
        /// </summary>
        public static byte[] ExtractSignedData(byte[] PublicModulus, byte[] PublicExponent, byte[] Signature)
        {
            TLInt SBS, SBE, SBN, SBRet;
            SBMath.__Global.LCreate(out SBS);
            SBMath.__Global.LCreate(out SBE);
            SBMath.__Global.LCreate(out SBN);
            SBMath.__Global.LCreate(out SBRet);
            SBUtils.__Global.PointerToLInt(ref SBS, Signature, (Signature == null ? 0 : Signature.Length));
            SBUtils.__Global.PointerToLInt(ref SBE, PublicExponent, (PublicExponent == null ? 0 : PublicExponent.Length));
            SBUtils.__Global.PointerToLInt(ref SBN, PublicModulus, (PublicModulus == null ? 0 : PublicModulus.Length));
            // Public-key operation: Signature^PublicExponent mod PublicModulus, followed by the
            // same byte conversion and trimming as ValidateSignature.
            SBMath.__Global.LMModPower(SBS, SBE, SBN, ref SBRet, null, null, false);
            byte[] SBBuf;
            int SBSize = SBRet.Length * 4;
            SBBuf = new byte[SBSize];
            SBUtils.__Global.LIntToPointer(SBRet, ref SBBuf, ref SBSize);
            SBMath.__Global.LDestroy(ref SBS);
            SBMath.__Global.LDestroy(ref SBE);
            SBMath.__Global.LDestroy(ref SBN);
            SBMath.__Global.LDestroy(ref SBRet);
            
            SBUtils.__Global.SetLength(ref SBBuf, SBSize);
            int ModLen = (PublicModulus == null ? 0 : PublicModulus.Length);
            if (SBSize > ModLen)
            {
                SBUtils.__Global.Move(SBBuf, SBSize - ModLen, SBBuf, 0, ModLen);
                SBUtils.__Global.SetLength(ref SBBuf, ModLen);
            }
            
            // result starts as EmptyArray and is returned unchanged by each failure path.
            byte[] result = SBUtils.__Global.EmptyArray;
            if (((SBBuf == null ? 0 : SBBuf.Length) < 2 || SBBuf[0] != 0 || SBBuf[1] != 1) && SBBuf[0] != 1)
                return result;
            
            if (SBBuf[0] == 1)
                SBSize = 1;
            else
                SBSize = 2;
            // Skips the FF padding; a run of zero FF bytes is accepted here, unlike in
            // ValidateSignature.
            while (SBSize < (SBBuf == null ? 0 : SBBuf.Length) && SBBuf[SBSize] == 255)
                SBSize++;
            if (SBSize >= (SBBuf == null ? 0 : SBBuf.Length) || SBBuf[SBSize] != 0)
                return result;
            
        	// Copies everything after the separator. Example: separator at index 107 of a 128-byte
        	// block returns the 20 bytes from index 108.
        	return SBUtils.__Global.CloneBuffer(SBBuf, SBSize + 1, (SBBuf == null ? 0 : SBBuf.Length) - SBSize - 1);
        }
        
		/// <summary>
		/// Generates an RSA key of Bits bits and writes modulus, public exponent and private
		/// exponent into the caller's buffers. PublicModulusSize and PrivateExponentSize must be at
		/// least Bits / 8 and PublicExponentSize at least 4; otherwise all three sizes are set to
		/// Bits / 8 and false is returned without generating anything.
		/// </summary>
		public static bool Generate(int Bits, ref byte[] PublicModulus, ref int PublicModulusSize, ref byte[] PublicExponent, ref int PublicExponentSize, ref byte[] PrivateExponent, ref int PrivateExponentSize)
        {
            // Example: Bits 1024 needs 128-byte modulus and private exponent buffers; on this path
            // PublicExponentSize is also set to 128 although 4 bytes pass the check.
            if (PublicModulusSize < Bits / 8 || PrivateExponentSize < Bits / 8 || PublicExponentSize < 4)
            {
                PublicModulusSize = Bits / 8;
                PrivateExponentSize = Bits / 8;
                PublicExponentSize = Bits / 8;
                return false;
            }
            TLInt SBP, SBQ, SBN, SBFi, SBE, SBD;
            SBMath.__Global.LCreate(out SBP);
            SBMath.__Global.LCreate(out SBQ);
            SBMath.__Global.LCreate(out SBN);
            SBMath.__Global.LCreate(out SBD);
            SBMath.__Global.LCreate(out SBE);
            SBMath.__Global.LCreate(out SBFi);
            // Bits / 64 is the size argument for each prime; Bits 1024 gives 16.
            SBMath.__Global.LGenPrime(SBP, Bits / 64, true, null, null, false);
            SBMath.__Global.LGenPrime(SBQ, Bits / 64, true, null, null, false);
            // SBN = P * Q becomes the public modulus.
            SBMath.__Global.LMult(SBP, SBQ, ref SBN);
            // Both LSub calls take the freshly created SBD as subtrahend; the product of the two
            // differences then replaces SBD and is the value LGCD works against.
            SBMath.__Global.LSub(SBP, SBD, ref SBE);
            SBMath.__Global.LSub(SBQ, SBD, ref SBFi);
            SBMath.__Global.LMult(SBE, SBFi, ref SBD);
            // Loads the public exponent from the hex string 00010001, the value 65537 that the
            // TLInt overload sets directly.
            SBMath.__Global.LInit(ref SBE, "00010001");
            // The fourth LGCD output, SBFi, is written out as the private exponent; SBP is
            // overwritten here and no longer holds a prime.
            SBMath.__Global.LGCD(SBE, SBD, ref SBP, ref SBFi);
            // Each LIntToPointer writes into the caller's buffer and updates the matching size
            // ref.
            SBUtils.__Global.LIntToPointer(SBN, ref PublicModulus, ref PublicModulusSize);
            SBUtils.__Global.LIntToPointer(SBE, ref PublicExponent, ref PublicExponentSize);
            SBUtils.__Global.LIntToPointer(SBFi, ref PrivateExponent, ref PrivateExponentSize);
            SBMath.__Global.LDestroy(ref SBP);
            SBMath.__Global.LDestroy(ref SBQ);
            SBMath.__Global.LDestroy(ref SBN);
            SBMath.__Global.LDestroy(ref SBD);
            SBMath.__Global.LDestroy(ref SBE);
            SBMath.__Global.LDestroy(ref SBFi);
            return true;
        }
        
        /// <summary>
        /// Like the first overload, but also builds a private key blob: an ASN.1 SEQUENCE of nine
        /// INTEGERs in the order version, modulus, public exponent, private exponent, P, Q, two
        /// reduced exponents and a coefficient. Sign, Decrypt, DecodePrivateKey and
        /// PerformExponentiation read that layout back by field index. ProgressFunc and Data are
        /// handed to prime generation, and a failure there returns false.
        /// </summary>
        public static bool Generate(int Bits, ref byte[] PublicModulus, ref int PublicModulusSize, ref byte[] PublicExponent, ref int PublicExponentSize, ref byte[] PrivateExponent, ref int PrivateExponentSize, ref byte[] PrivateKeyBlob, ref int PrivateKeyBlobSize, [Optional, DefaultParameterValue(null)]SBMath.TSBMathProgressFunc ProgressFunc, [Optional, DefaultParameterValue(null)]object Data)
        {
            // WriteLen is the blob size required up front. Example for Bits 1024: 128 * 4 + 65 + 5
            // + 64 = 646 bytes.
            int WriteLen = Bits / 8 * 4 + (Bits / 16 + 1) + 5 + 64;
            // All four sizes are reported together on failure, so one retry with buffers of those
            // sizes passes this check.
            if (PublicModulusSize < Bits / 8 || PrivateExponentSize < Bits / 8 || PublicExponentSize < 4 || PrivateKeyBlobSize < WriteLen)
            {
                PublicModulusSize = Bits / 8;
                PrivateExponentSize = Bits / 8;
                PublicExponentSize = Bits / 8;
                PrivateKeyBlobSize = WriteLen;
                return false;
            }
            TLInt SBP, SBQ, SBN, SBD, SBE, SBM, SBFi, SBR, SBK;
            byte[] SBRet;
            SBMath.__Global.LCreate(out SBP);
            SBMath.__Global.LCreate(out SBQ);
            SBMath.__Global.LCreate(out SBN);
            SBMath.__Global.LCreate(out SBD);
            SBMath.__Global.LCreate(out SBE);
            SBMath.__Global.LCreate(out SBM);
            SBMath.__Global.LCreate(out SBFi);
            SBMath.__Global.LCreate(out SBR);
            SBMath.__Global.LCreate(out SBK);
            // The outer try/finally destroys all nine TLInts on every exit, including the early
            // return from the catch below and any exception thrown while encoding.
            try
            {
                try
                {
                    SBMath.__Global.LGenPrime(SBP, Bits / 64, true, ProgressFunc, Data, true);
                    SBMath.__Global.LGenPrime(SBQ, Bits / 64, true, ProgressFunc, Data, true);
                }
                catch
                {
                    // An exception from either LGenPrime call becomes a false result; the output
                    // buffers have not been written at this point.
                    return false;
                }

                // SBE and SBM receive P and Q each minus the fresh SBD; their product in SBD is
                // the value the exponent is inverted against, and SBE and SBM are kept for the
                // reduced exponents later.
                SBMath.__Global.LMult(SBP, SBQ, ref SBN);
                SBMath.__Global.LSub(SBP, SBD, ref SBE);
                SBMath.__Global.LSub(SBQ, SBD, ref SBM);
                SBMath.__Global.LMult(SBE, SBM, ref SBD);
                // SBK holds the public exponent here and is reused as scratch for later fields
                // once the exponent has been written out.
                SBMath.__Global.LInit(ref SBK, "00010001");
                // SBR, the fourth LGCD output, becomes the private exponent; SBFi is scratch.
                SBMath.__Global.LGCD(SBK, SBD, ref SBFi, ref SBR);
                SBUtils.__Global.LIntToPointer(SBN, ref PublicModulus, ref PublicModulusSize);
                SBUtils.__Global.LIntToPointer(SBK, ref PublicExponent, ref PublicExponentSize);
                SBUtils.__Global.LIntToPointer(SBR, ref PrivateExponent, ref PrivateExponentSize);
                // Tag 48 (0x30) makes Asn a SEQUENCE; each AddField(false) adds a primitive child,
                // and tag 2 marks it as an INTEGER.
                TElASN1ConstrainedTag Asn = new TElASN1ConstrainedTag();
                Asn.TagId = 48;
                TElASN1SimpleTag AsnInt;

                AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
                AsnInt.TagId = 2;
                // The version field is the single zero byte held in hl.
                AsnInt.Content = hl;

                AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
                AsnInt.TagId = 2;
                // ASN.1 INTEGER content is two's complement, so a first byte with its top bit set
                // would read as negative and a zero byte is prepended. Example: a modulus starting
                // C3 is stored as 00 C3 followed by the rest.
                if ((PublicModulus[0] & 0x80) > 0)
                {
                    SBRet = new byte[(PublicModulus == null ? 0 : PublicModulus.Length) + 1];
                    SBUtils.__Global.Move(PublicModulus, 0, SBRet, 1, (PublicModulus == null ? 0 : PublicModulus.Length));
                }
                else
                {
                    SBRet = new byte[(PublicModulus == null ? 0 : PublicModulus.Length)];
                    SBUtils.__Global.Move(PublicModulus, 0, SBRet, 0, (PublicModulus == null ? 0 : PublicModulus.Length));
                }
                AsnInt.Content = SBUtils.__Global.CloneBuffer(SBRet);

                AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
                AsnInt.TagId = 2;
                // Same sign-byte rule, applied to the public exponent bytes.
                if ((PublicExponent[0] & 0x80) > 0)
                {
                    SBRet = new byte[(PublicExponent == null ? 0 : PublicExponent.Length) + 1];
                    SBUtils.__Global.Move(PublicExponent, 0, SBRet, 1, (PublicExponent == null ? 0 : PublicExponent.Length));
                }
                else
                {
                    SBRet = new byte[(PublicExponent == null ? 0 : PublicExponent.Length)];
                    SBUtils.__Global.Move(PublicExponent, 0, SBRet, 0, (PublicExponent == null ? 0 : PublicExponent.Length));
                }
                AsnInt.Content = SBUtils.__Global.CloneBuffer(SBRet);

                AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
                AsnInt.TagId = 2;
                // Same sign-byte rule for the private exponent.
                if ((PrivateExponent[0] & 0x80) > 0)
                {
                    SBRet = new byte[(PrivateExponent == null ? 0 : PrivateExponent.Length) + 1];
                    SBUtils.__Global.Move(PrivateExponent, 0, SBRet, 1, (PrivateExponent == null ? 0 : PrivateExponent.Length));
                }
                else
                {
                    SBRet = new byte[(PrivateExponent == null ? 0 : PrivateExponent.Length)];
                    SBUtils.__Global.Move(PrivateExponent, 0, SBRet, 0, (PrivateExponent == null ? 0 : PrivateExponent.Length));
                }
                AsnInt.Content = SBUtils.__Global.CloneBuffer(SBRet);

                AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
                AsnInt.TagId = 2;
                // P is converted straight from its TLInt into a buffer of four bytes per digit
                // before the sign-byte check.
                int size = SBP.Length * 4;
                SBRet = new byte[size];
                SBUtils.__Global.LIntToPointer(SBP, ref SBRet, ref size);
                if ((SBRet[0] & 0x80) > 0)
                {
                    // In-place sign fix: grow by one byte, shift the content right by one, then
                    // write the new zero first byte. The shift has to come before the zero is
                    // written or the original first byte would be lost.
                    SBUtils.__Global.SetLength(ref SBRet, (SBRet == null ? 0 : SBRet.Length) + 1);
                    SBUtils.__Global.Move(SBRet, 0, SBRet, 1, (SBRet == null ? 0 : SBRet.Length)-1);
                    SBRet[0] = 0;
                }
                AsnInt.Content = SBUtils.__Global.CloneBuffer(SBRet);

                AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
                AsnInt.TagId = 2;
                size = SBQ.Length * 4;
                SBRet = new byte[size];
                SBUtils.__Global.LIntToPointer(SBQ, ref SBRet, ref size);
                if ((SBRet[0] & 0x80) > 0)
                {
                    SBUtils.__Global.SetLength(ref SBRet, (SBRet == null ? 0 : SBRet.Length) + 1);
                    SBUtils.__Global.Move(SBRet, 0, SBRet, 1, (SBRet == null ? 0 : SBRet.Length)-1);
                    SBRet[0] = 0;
                }
                AsnInt.Content = SBUtils.__Global.CloneBuffer(SBRet);

                // SBK = private exponent mod SBE, stored as field 6 and read back as E1 by the CRT
                // code.
                SBMath.__Global.LMod(SBR, SBE, ref SBK);

                AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
                AsnInt.TagId = 2;
                size = SBK.Length * 4;
                SBRet = new byte[size];
                SBUtils.__Global.LIntToPointer(SBK, ref SBRet, ref size);
                if ((SBRet[0] & 0x80) > 0)
                {
                    SBUtils.__Global.SetLength(ref SBRet, (SBRet == null ? 0 : SBRet.Length) + 1);
                    SBUtils.__Global.Move(SBRet, 0, SBRet, 1, (SBRet == null ? 0 : SBRet.Length)-1);
                    SBRet[0] = 0;
                }
                AsnInt.Content = SBUtils.__Global.CloneBuffer(SBRet);

                // SBK = private exponent mod SBM, stored as field 7 and read back as E2.
                SBMath.__Global.LMod(SBR, SBM, ref SBK);

                AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
                AsnInt.TagId = 2;
                size = SBK.Length * 4;
                SBRet = new byte[size];
                SBUtils.__Global.LIntToPointer(SBK, ref SBRet, ref size);
                if ((SBRet[0] & 0x80) > 0)
                {
                    SBUtils.__Global.SetLength(ref SBRet, (SBRet == null ? 0 : SBRet.Length) + 1);
                    SBUtils.__Global.Move(SBRet, 0, SBRet, 1, (SBRet == null ? 0 : SBRet.Length)-1);
                    SBRet[0] = 0;
                }
                AsnInt.Content = SBUtils.__Global.CloneBuffer(SBRet);

                // The fourth LGCD output for (Q, P) is stored as field 8, the coefficient the CRT
                // code multiplies with the difference of the two partial results modulo P.
                SBMath.__Global.LGCD(SBQ, SBP, ref SBFi, ref SBK);

                AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
                AsnInt.TagId = 2;
                size = SBK.Length * 4;
                SBRet = new byte[size];
                SBUtils.__Global.LIntToPointer(SBK, ref SBRet, ref size);
                if ((SBRet[0] & 0x80) > 0)
                {
                    SBUtils.__Global.SetLength(ref SBRet, (SBRet == null ? 0 : SBRet.Length) + 1);
                    SBUtils.__Global.Move(SBRet, 0, SBRet, 1, (SBRet == null ? 0 : SBRet.Length)-1);
                    SBRet[0] = 0;
                }
                AsnInt.Content = SBUtils.__Global.CloneBuffer(SBRet);

                // SaveToBuffer decides both the result and PrivateKeyBlobSize; elsewhere in this
                // class it is called with size 0 to learn the encoded length, the same protocol
                // the caller sees here.
                return Asn.SaveToBuffer(ref PrivateKeyBlob, ref PrivateKeyBlobSize);
            }
            finally
            {
                SBMath.__Global.LDestroy(ref SBP);
                SBMath.__Global.LDestroy(ref SBQ);
                SBMath.__Global.LDestroy(ref SBN);
                SBMath.__Global.LDestroy(ref SBD);
                SBMath.__Global.LDestroy(ref SBE);
                SBMath.__Global.LDestroy(ref SBM);
                SBMath.__Global.LDestroy(ref SBFi);
                SBMath.__Global.LDestroy(ref SBR);
                SBMath.__Global.LDestroy(ref SBK);
            }
        }
        
		/// <summary>
		/// Generates a key into caller-supplied TLInts and returns false without work if any of
		/// them is null. After a possible swap P holds the smaller prime, the public exponent is
		/// 65537, and U is the fourth LGCD output for (P, Q).
		/// </summary>
		public static bool Generate(int Bits, TLInt PublicModulus, TLInt PublicExponent, TLInt PrivateExponent, TLInt P, TLInt Q, TLInt U)
        {
            if (PublicModulus == null || PublicExponent == null || PrivateExponent == null || P == null || Q == null || U == null)
                return false;
            TLInt SBQ, SBP, SBE, SBFi;
            SBMath.__Global.LCreate(out SBQ);
            SBMath.__Global.LCreate(out SBP);
            SBMath.__Global.LCreate(out SBE);
            SBMath.__Global.LCreate(out SBFi);
            try
            {
                SBMath.__Global.LGenPrime(P, Bits / 64, true, null, null, false);
                SBMath.__Global.LGenPrime(Q, Bits / 64, true, null, null, false);
                // Swapping through SBFi orders the primes so that P is not greater than Q.
                if (SBMath.__Global.LGreater(P, Q))
                {
                    SBMath.__Global.LCopy(ref SBFi, P);
                    SBMath.__Global.LCopy(ref P, Q);
                    SBMath.__Global.LCopy(ref Q, SBFi);
                }
                SBMath.__Global.LMult(P, Q, ref PublicModulus);
                // SBQ is still freshly created here and serves as subtrahend for both primes; the
                // product of the differences is then stored back into SBQ.
                SBMath.__Global.LSub(P, SBQ, ref SBP);
                SBMath.__Global.LSub(Q, SBQ, ref SBE);
                SBMath.__Global.LMult(SBP, SBE, ref SBQ);
                // Writes 65537 as a single digit straight into the caller's TLInt and sets its
                // Length to 1.
                PublicExponent.Digits[0] = 65537;
                PublicExponent.Length = 1;
                // The fourth LGCD output goes into the caller's PrivateExponent.
                SBMath.__Global.LGCD(PublicExponent, SBQ, ref SBFi, ref PrivateExponent);
                SBMath.__Global.LGCD(P, Q, ref SBFi, ref U);
            }
            finally
            {
                SBMath.__Global.LDestroy(ref SBQ);
                SBMath.__Global.LDestroy(ref SBP);
                SBMath.__Global.LDestroy(ref SBE);
                SBMath.__Global.LDestroy(ref SBFi);
            }
            return true;
        }

        /// <summary>
        /// Produces a PKCS#1 v1.5 type 1 signature with the plain private exponent: pads Hash to
        /// the modulus length and raises it to PrivateExponent modulo PublicModulus. Hash is signed
        /// as given; no digest identifier is added here.
        /// </summary>
        public static bool Sign(byte[] Hash, byte[] PublicModulus, byte[] PrivateExponent, ref byte[] Signature, ref int SignatureSize)
        {
            byte[] SBBuf;
            TLInt SBH, SBE, SBN, SBRet;
            int SBHLen = Hash == null ? 0 : Hash.Length;
            int SBLen = PublicModulus == null ? 0 : PublicModulus.Length;
            // The size check uses the full modulus length, leading zero bytes included.
            if (SignatureSize < SBLen)
            {
                SignatureSize = SBLen;
                return false;
            }
            int L = 0;
            // KeySize excludes leading zero bytes of the modulus. Example: a 129-byte modulus
            // starting 00 gives KeySize 128.
            while (PublicModulus[L] == 0 && L < SBLen)
                L++;
            int KeySize = SBLen - L;
            // Type 1 padding needs three fixed bytes and at least eight FF bytes, so Hash may be
            // at most KeySize - 11 bytes; SignatureSize 0 marks this error, unlike the size
            // request above.
            if (SBHLen > KeySize - 11)
            {
                SignatureSize = 0;
                return false;
            }
            SBBuf = new byte[KeySize];
            // Hash is placed at the end first and the prefix is filled after. Example: KeySize 128
            // and a 20-byte Hash put Hash at 108..127, FF at 2..106 and the 00 separator at 107.
            SBUtils.__Global.Move(Hash, 0, SBBuf, KeySize - SBHLen, SBHLen);
            SBBuf[0] = 0;
            SBBuf[1] = 1;
            L = KeySize - SBHLen - 2;
            for (int K = 2; K <= L; K++)
                SBBuf[K] = 255;
            SBBuf[KeySize - SBHLen - 1] = 0;
            SBMath.__Global.LCreate(out SBH);
            SBMath.__Global.LCreate(out SBRet);
            SBMath.__Global.LCreate(out SBE);
            SBMath.__Global.LCreate(out SBN);
            SBUtils.__Global.PointerToLInt(ref SBH, SBBuf, (SBBuf == null ? 0 : SBBuf.Length));
            SBUtils.__Global.PointerToLInt(ref SBE, PrivateExponent, (PrivateExponent == null ? 0 : PrivateExponent.Length));
            SBUtils.__Global.PointerToLInt(ref SBN, PublicModulus, (PublicModulus == null ? 0 : PublicModulus.Length));
            // The private exponent is applied over the whole modulus; no CRT is used in this
            // overload.
            SBMath.__Global.LMModPower(SBH, SBE, SBN, ref SBRet, null, null, false);
            // Signature is written with the SignatureSize passed in, which was checked to be at
            // least the modulus length.
            SBUtils.__Global.LIntToPointer(SBRet, ref Signature, ref SignatureSize);
            SBMath.__Global.LDestroy(ref SBH);
            SBMath.__Global.LDestroy(ref SBRet);
            SBMath.__Global.LDestroy(ref SBE);
            SBMath.__Global.LDestroy(ref SBN);
            return true;
        }
        
        /// <summary>
        /// Signs with a nine-INTEGER private key blob using the CRT: the padded block M is raised
        /// to E1 mod P and E2 mod Q, and the two results are recombined with the coefficient U. The
        /// blob must be one SEQUENCE with exactly nine primitive tag-2 children; otherwise false is
        /// returned with SignatureSize unchanged.
        /// </summary>
        public static bool Sign(byte[] Hash, byte[] PrivateKeyBlob, ref byte[] Signature, ref int SignatureSize)
        {
            TElASN1ConstrainedTag Asn, AsnCTag;
            int i;
            TLInt k, Q1, P, Q, E1, E2, U, m1, m2, h, m, M;
            byte[] B;
            int outerI, tsLen, tRLen;
            bool result = false;
            AsnCTag = new TElASN1ConstrainedTag();
            // LoadFromBuffer parses into AsnCTag, which acts as a container whose only field must
            // be the key SEQUENCE.
            if (AsnCTag.LoadFromBuffer(PrivateKeyBlob) == false)
                return result;
            if (!AsnCTag.GetField(0).IsConstrained || AsnCTag.Count != 1)
                return result;
            Asn = AsnCTag.GetField(0) as TElASN1ConstrainedTag;
            if (Asn.Count != 9)
                return result;
            for (i = 0; i <= 8; i++)
                if (Asn.GetField(i).IsConstrained || Asn.GetField(i).TagId != 2)
                    return result;

            // Field 1 is the modulus; its content length, which may include a leading sign byte,
            // is the buffer size required.
            if (SignatureSize < (Asn.GetField(1) as TElASN1SimpleTag).Content.Length)
            {
                SignatureSize = (Asn.GetField(1) as TElASN1SimpleTag).Content.Length;
                return result;
            }
            // Same KeySize - 11 limit as the byte overload, but measured on the content length,
            // which may include the sign byte.
            if ((Hash == null ? 0 : Hash.Length) > (Asn.GetField(1) as TElASN1SimpleTag).Content.Length - 11)
            {
                SignatureSize = 0;
                result = false;
                return result;
            }
            SBMath.__Global.LCreate(out k);
            SBMath.__Global.LCreate(out Q1);
            SBMath.__Global.LCreate(out P);
            SBMath.__Global.LCreate(out Q);
            SBMath.__Global.LCreate(out E1);
            SBMath.__Global.LCreate(out E2);
            SBMath.__Global.LCreate(out U);
            SBMath.__Global.LCreate(out m1);
            SBMath.__Global.LCreate(out m2);
            SBMath.__Global.LCreate(out M);
            SBMath.__Global.LCreate(out m);
            SBMath.__Global.LCreate(out h);

            // Fields are read by fixed position: 1 modulus, 3 private exponent, 4 P, 5 Q, 6 E1, 7
            // E2, 8 U. The exponentiation uses fields 4 through 8.
            SBUtils.__Global.PointerToLInt(ref k, (Asn.GetField(1) as TElASN1SimpleTag).Content);
            SBUtils.__Global.PointerToLInt(ref Q1, (Asn.GetField(3) as TElASN1SimpleTag).Content);
            SBUtils.__Global.PointerToLInt(ref P, (Asn.GetField(4) as TElASN1SimpleTag).Content);
            SBUtils.__Global.PointerToLInt(ref Q, (Asn.GetField(5) as TElASN1SimpleTag).Content);
            SBUtils.__Global.PointerToLInt(ref E1, (Asn.GetField(6) as TElASN1SimpleTag).Content);
            SBUtils.__Global.PointerToLInt(ref E2, (Asn.GetField(7) as TElASN1SimpleTag).Content);
            SBUtils.__Global.PointerToLInt(ref U, (Asn.GetField(8) as TElASN1SimpleTag).Content);

            tRLen = (Hash == null ? 0 : Hash.Length);
            outerI = 0;
            tsLen = (Asn.GetField(1) as TElASN1SimpleTag).Content.Length;
            // outerI counts leading zero bytes of the modulus content so B matches the modulus
            // length without its sign byte.
            while ((Asn.GetField(1) as TElASN1SimpleTag).Content[outerI] == 0 && outerI < tsLen)
                outerI++;
            // B gets the same type 1 layout as the byte overload: 00 01, FF fill, 00 separator,
            // then Hash at the end.
            B = new byte[(Asn.GetField(1) as TElASN1SimpleTag).Content.Length - outerI];
            B[0] = 0;
            B[1] = 1;
            i = B.Length - tRLen - 2;
            for (int k1 = 2; k1 <= i; k1++)
                B[k1] = 255;
            B[B.Length - tRLen - 1] = 0;

            SBUtils.__Global.Move(Hash, 0, B, B.Length - tRLen, tRLen);
            SBUtils.__Global.PointerToLInt(ref M, B, B.Length);
            // m1 = M^E1 mod P and m2 = M^E2 mod Q are the two half-size exponentiations.
            SBMath.__Global.LMModPower(M, E1, P, ref m1, null, null, false);
            SBMath.__Global.LMModPower(M, E2, Q, ref m2, null, null, false);
            // h must be (m1 - m2) mod P as a non-negative value. If m1 > m2 the plain difference
            // is used; otherwise m = m2 - m1 and h = P - m when P > m, or P - (m mod P) when m is
            // larger. Example: P 11, m1 3, m2 8 gives m 5 and h 6, which equals (3 - 8) mod 11.
            if (SBMath.__Global.LGreater(m1, m2))
                SBMath.__Global.LSub(m1, m2, ref h);
            else
            {
                SBMath.__Global.LSub(m2, m1, ref m);
                if (SBMath.__Global.LGreater(P, m))
                    SBMath.__Global.LSub(P, m, ref h);
                else
                {
                    SBMath.__Global.LModEx(m, P, ref h);
                    SBMath.__Global.LSub(P, h, ref m);
                    SBMath.__Global.LCopy(ref h, m);
                }
            }
            // Recombination: h = (h * U) mod P, then the result is m2 + h * Q; E2 is reused as
            // scratch for h * Q because its exponent is no longer needed.
            SBMath.__Global.LMult(h, U, ref m);
            SBMath.__Global.LModEx(m, P, ref h);
            SBMath.__Global.LMult(h, Q, ref E2);
            SBMath.__Global.LAdd(m2, E2, ref m);
            // The signature is as long as the modulus without its sign byte.
            SignatureSize = B.Length;
            SBUtils.__Global.LIntToPointer(m, ref Signature, ref SignatureSize);

            SBMath.__Global.LDestroy(ref k);
            SBMath.__Global.LDestroy(ref Q1);
            SBMath.__Global.LDestroy(ref P);
            SBMath.__Global.LDestroy(ref Q);
            SBMath.__Global.LDestroy(ref E1);
            SBMath.__Global.LDestroy(ref E2);
            SBMath.__Global.LDestroy(ref U);
            SBMath.__Global.LDestroy(ref m1);
            SBMath.__Global.LDestroy(ref m2);
            SBMath.__Global.LDestroy(ref M);
            SBMath.__Global.LDestroy(ref m);
            SBMath.__Global.LDestroy(ref h);
            return true;
        }
        
        /// <summary>
        /// Encrypts InBuffer with PKCS#1 v1.5 type 2 padding (00 02, non-zero random filler, 00,
        /// data) sized to the modulus without its leading zero bytes, then raises it to
        /// PublicExponent modulo PublicModulus.
        /// </summary>
        public static bool Encrypt(byte[] InBuffer, byte[] PublicModulus, byte[] PublicExponent, ref byte[] OutBuffer, ref int OutSize)
        {
            byte[] T;
            int I, tLen, ls;

            int SBLen = PublicModulus == null ? 0 : PublicModulus.Length;
            ls = 0;
            // SBLen loses one for each leading zero byte of the modulus, and ls counts them
            // alongside.
            while (SBLen > 0 && PublicModulus[ls] == 0)
            {
                SBLen--;
                ls++;
            }
            // Data may use at most SBLen - 11 bytes, leaving room for 00 02, at least eight filler
            // bytes and the separator. Example: SBLen 128 allows 117 bytes.
            if ((InBuffer == null ? 0 : InBuffer.Length) > (SBLen - 11))
            {
                OutSize = 0;
                return false;
            }
            int SBPrSize = OutSize;
            // The output size check uses the full modulus length, leading zeros included.
            if (SBPrSize < (PublicModulus == null ? 0 : PublicModulus.Length))
            {
                OutSize = (PublicModulus == null ? 0 : PublicModulus.Length);
                return false;
            }
            tLen = (InBuffer == null ? 0 : InBuffer.Length);
            T = new byte[SBLen];
            T[0] = 0;
            T[1] = 2;
            I = T.Length - tLen - 2;
            for (int k = 2; k <= I; k++)
            {
                // Each filler byte is the generator value plus one, cast to byte; filler must not
                // be zero because the decoder takes the first zero after index 2 as the separator
                // and would cut the data short.
                T[k] = (byte)(SBUtils.__Global.SBRndGenerate(255) + 1);
            }
            // The separator sits just before the data, at index T.Length - tLen - 1.
            T[T.Length - tLen - 1] = 0;
            SBUtils.__Global.Move(InBuffer, 0, T, T.Length - tLen, tLen);
            TLInt SBM, SBE, SBN, SBC;
            SBMath.__Global.LCreate(out SBM);
            SBMath.__Global.LCreate(out SBE);
            SBMath.__Global.LCreate(out SBN);
            SBMath.__Global.LCreate(out SBC);
            SBUtils.__Global.PointerToLInt(ref SBM, T, (T == null ? 0 : T.Length));
            SBUtils.__Global.PointerToLInt(ref SBE, PublicExponent, (PublicExponent == null ? 0 : PublicExponent.Length));
            SBUtils.__Global.PointerToLInt(ref SBN, PublicModulus, (PublicModulus == null ? 0 : PublicModulus.Length));
            // Public-key step: padded block^PublicExponent mod PublicModulus.
            SBMath.__Global.LMModPower(SBM, SBE, SBN, ref SBC, null, null, false);
            // LIntToPointerTrunc writes the ciphertext into OutBuffer with OutSize as the
            // available size.
            SBUtils.__Global.LIntToPointerTrunc(SBC, ref OutBuffer, ref OutSize);
            SBMath.__Global.LDestroy(ref SBM);
            SBMath.__Global.LDestroy(ref SBE);
            SBMath.__Global.LDestroy(ref SBN);
            SBMath.__Global.LDestroy(ref SBC);
            return true;
        }
        /// <summary>
        /// Type 2 encryption with TLInt key parts. The output buffer must hold PublicModulus.Length
        /// &lt;&lt; 2 bytes, four per digit, while the block length K comes from the modulus bit
        /// count.
        /// </summary>
        public static bool Encrypt(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, TLInt PublicModulus, TLInt PublicExponent)
        {
            byte[] T;
            int I, K, tLen;
            TLInt M, C;
            bool result = false;
            if (OutSize < PublicModulus.Length << 2)
            {
                OutSize = PublicModulus.Length << 2;
                return result;
            }
            // K = ceil(bits / 8). Example: a 1023-bit modulus gives (1022 >> 3) + 1 = 128, and a
            // 1024-bit modulus also gives 128.
            K = (int)((SBMath.__Global.LBitCount(PublicModulus) - 1u >> 3) + 1u);
            // Returns false without touching OutSize when the data exceeds K - 11 bytes.
            if ((InBuffer == null ? 0 : InBuffer.Length) > (K - 11))
                return result;
            tLen = (InBuffer == null ? 0 : InBuffer.Length);
            T = new byte[K];
            T[0] = 0;
            T[1] = 2;
            I = T.Length - tLen - 2;
            for (int j = 2; j <= I; j++)
            {
                // Redraws until the byte is non-zero, so no filler byte can be mistaken for the
                // separator.
                do
                {
                    T[j] = (byte)SBUtils.__Global.SBRndGenerate(256);
                } while (T[j] == 0);
            }
            T[T.Length - tLen - 1] = 0;
            SBUtils.__Global.Move(InBuffer, 0, T, T.Length - tLen, tLen);
            SBMath.__Global.LCreate(out M);
            SBMath.__Global.LCreate(out C);
            SBUtils.__Global.PointerToLInt(ref M, T, (T == null ? 0 : T.Length));
            SBMath.__Global.LMModPower(M, PublicExponent, PublicModulus, ref C, null, null, false);
            SBMath.__Global.LDestroy(ref M);
            // Guards the final write: the ciphertext's digit count times four must fit in OutSize.
            if ((C.Length * 4) > OutSize)
            {
                SBMath.__Global.LDestroy(ref C);
                return result;
            }
            SBUtils.__Global.LIntToPointer(C, ref OutBuffer, ref OutSize);
            SBMath.__Global.LDestroy(ref C);
            return true;
        }
        
        /// <summary>
        /// Decrypts with the plain private exponent and removes PKCS#1 v1.5 padding of type 2 or
        /// type 1. A block whose first byte is 96 and last byte 188 (0xBC, the trailer EncodePSS
        /// writes) is unwrapped by a separate fixed-offset rule. OutBuffer must hold at least the
        /// modulus length, checked before any arithmetic.
        /// </summary>
        public static bool Decrypt(byte[] InBuffer, byte[] PublicModulus, byte[] PrivateExponent, ref byte[] OutBuffer, ref int OutSize)
        {
            TLInt C, E, M, R;
            byte[] T;
            int tLen, i, j1;
            bool result = false;
            int SBPrSize = OutSize;
            if (SBPrSize < (PublicModulus == null ? 0 : PublicModulus.Length))
            {
                OutSize = (PublicModulus == null ? 0 : PublicModulus.Length);
                return result;
            }
            SBMath.__Global.LCreate(out C);
            SBMath.__Global.LCreate(out E);
            SBMath.__Global.LCreate(out M);
            SBMath.__Global.LCreate(out R);
            SBUtils.__Global.PointerToLInt(ref C, InBuffer, (InBuffer == null ? 0 : InBuffer.Length));
            SBUtils.__Global.PointerToLInt(ref E, PrivateExponent, (PrivateExponent == null ? 0 : PrivateExponent.Length));
            SBUtils.__Global.PointerToLInt(ref M, PublicModulus, (PublicModulus == null ? 0 : PublicModulus.Length));
            // R = InBuffer^PrivateExponent mod PublicModulus.
            SBMath.__Global.LMModPower(C, E, M, ref R, null, null, false);
            tLen = R.Length * 4;
            T = new byte[tLen];
            SBUtils.__Global.LIntToPointer(R, ref T, ref tLen);
            SBMath.__Global.LDestroy(ref C);
            SBMath.__Global.LDestroy(ref E);
            SBMath.__Global.LDestroy(ref M);
            SBMath.__Global.LDestroy(ref R);
            SBUtils.__Global.SetLength(ref T, tLen);
            // Fewer than two bytes cannot hold a padding header.
            if (tLen < 2)
                return result;
            // i becomes the modulus length without leading zeros, and T is then forced to exactly
            // i bytes.
            i = (PublicModulus == null ? 0 : PublicModulus.Length);
            j1 = 0;
            while (j1 < i && PublicModulus[j1] == 0)
                j1++;
            i -= j1;
            // Too long: keep the low i bytes.
            if (tLen > i)
            {
                SBUtils.__Global.Move(T, tLen - i, T, 0, i);
                SBUtils.__Global.SetLength(ref T, i);
            }
            // Too short: grow to i, shift the bytes to the end and zero the front. Example: tLen
            // 127 and i 128 turn 02 ... into 00 02 ..., restoring a leading zero lost in
            // conversion.
            if (tLen < i)
            {
                SBUtils.__Global.SetLength(ref T, i);
                SBUtils.__Global.Move(T, 0, T, i - tLen, tLen);
                SBUtils.__Global.FillChar(T, i - tLen, (byte)0, 0);
            }

            bool hashFound;
            // The 96/188 form is recognised only by its first and last bytes.
            if ((T[0] == 96) && T[T.Length-1] == 188)
            {
                hashFound = true;
            } 
            else 
            {
                hashFound = false;
            }

            if (hashFound)
            {
                // In that form zeros from index 1 are skipped, then 9 more bytes, and everything
                // up to but not including the last byte is returned; at least 10 bytes must follow
                // the zero run. Example: 128 bytes with zeros at 1..3 start the copy at 13 and
                // return 114 bytes.
                tLen = 1;
                while (tLen < T.Length && T[tLen] == 0)
                    tLen++;
                if (T.Length - tLen < 10)
                    return result;
                tLen += 9;
                SBUtils.__Global.Move(T, tLen, OutBuffer, 0, T.Length - tLen - 1);
                OutSize = T.Length - tLen - 1;
                result = true;
                return result;
            }
            // Operator precedence makes this T[0] != 0 || (T[1] != 2 && T[1] != 1): the block must
            // start 00 and its type byte may be 1 or 2.
            if (T[0] != 0 || T[1] != 2 && T[1] != 1)
                return result;
            tLen = 2;
            // The separator is the first zero at or after index 2; no minimum filler length is
            // required here.
            while (tLen < T.Length && T[tLen] != 0)
                tLen++;
            if (tLen >= T.Length)
                return result;
            // Data starts one past the separator, and OutSize becomes its length. Example: a
            // separator at 117 in 128 bytes yields 10 bytes.
            SBUtils.__Global.Move(T, tLen + 1, OutBuffer, 0, T.Length - tLen - 1);
            OutSize = T.Length - tLen - 1;
            return true;
        }
        
        /// <summary>
        /// CRT counterpart of Decrypt: reads the same nine-field blob as Sign(blob), recombines
        /// M^E1 mod P and M^E2 mod Q with U, and strips type 1 or type 2 padding. There is no
        /// branch for the 96/188 form here.
        /// </summary>
        public static bool Decrypt(byte[] InBuffer, byte[] PrivateKeyBlob, ref byte[] OutBuffer, ref int OutSize)
        {
            TElASN1ConstrainedTag Asn, AsnCTag;
            int i = 0;
            TLInt k, Q1, P, Q, E1, E2, U, m1, m2, h, m, M;
            byte[] B, N;
            int L;
            bool result = false;
            AsnCTag = new TElASN1ConstrainedTag() ;
            if (AsnCTag.LoadFromBuffer(PrivateKeyBlob) == false)
                return result;
            if (!AsnCTag.GetField(0).IsConstrained || AsnCTag.Count != 1)
                return result;
            Asn = AsnCTag.GetField(0) as TElASN1ConstrainedTag;
            if (Asn.Count != 9)
                return result;
            for (i = 0; i <= 8; i++)
                if (Asn.GetField(i).IsConstrained || Asn.GetField(i).TagId != 2)
                    return result;
            // OutBuffer must hold the modulus field's content length, sign byte included.
            if (OutSize < (Asn.GetField(1) as TElASN1SimpleTag).Content.Length)
            {
                OutSize = (Asn.GetField(1) as TElASN1SimpleTag).Content.Length;
                return result;
            }
            SBMath.__Global.LCreate(out k);
            SBMath.__Global.LCreate(out Q1);
            SBMath.__Global.LCreate(out P);
            SBMath.__Global.LCreate(out Q);
            SBMath.__Global.LCreate(out E1);
            SBMath.__Global.LCreate(out E2);
            SBMath.__Global.LCreate(out U);
            SBMath.__Global.LCreate(out m1);
            SBMath.__Global.LCreate(out m2);
            SBMath.__Global.LCreate(out M);
            SBMath.__Global.LCreate(out m);
            SBMath.__Global.LCreate(out h);

            SBUtils.__Global.PointerToLInt(ref k, (Asn.GetField(1) as TElASN1SimpleTag).Content);
            // N keeps the modulus content so its length can bound the result after the TLInts are
            // destroyed.
            N = (Asn.GetField(1) as TElASN1SimpleTag).Content;
            SBUtils.__Global.PointerToLInt(ref Q1, (Asn.GetField(3) as TElASN1SimpleTag).Content);
            SBUtils.__Global.PointerToLInt(ref P, (Asn.GetField(4) as TElASN1SimpleTag).Content);
            SBUtils.__Global.PointerToLInt(ref Q, (Asn.GetField(5) as TElASN1SimpleTag).Content);
            SBUtils.__Global.PointerToLInt(ref E1, (Asn.GetField(6) as TElASN1SimpleTag).Content);
            SBUtils.__Global.PointerToLInt(ref E2, (Asn.GetField(7) as TElASN1SimpleTag).Content);
            SBUtils.__Global.PointerToLInt(ref U, (Asn.GetField(8) as TElASN1SimpleTag).Content);
            // M is the ciphertext as a TLInt; the CRT steps below follow Sign(blob).
            SBUtils.__Global.PointerToLInt(ref M, InBuffer);
            SBMath.__Global.LMModPower(M, E1, P, ref m1, null, null, false);
            SBMath.__Global.LMModPower(M, E2, Q, ref m2, null, null, false);
            // Same non-negative (m1 - m2) mod P reduction as in Sign(blob).
            if (SBMath.__Global.LGreater(m1, m2))
                SBMath.__Global.LSub(m1, m2, ref h);
            else
            {
                SBMath.__Global.LSub(m2, m1, ref m);
                if (SBMath.__Global.LGreater(P, m))
                    SBMath.__Global.LSub(P, m, ref h);
                else
                {
                    SBMath.__Global.LModEx(m, P, ref h);
                    SBMath.__Global.LSub(P, h, ref m);
                    SBMath.__Global.LCopy(ref h, m);
                }
            }
            SBMath.__Global.LMult(h, U, ref m);
            SBMath.__Global.LModEx(m, P, ref h);
            SBMath.__Global.LMult(h, Q, ref E2);
            SBMath.__Global.LAdd(m2, E2, ref m);
            L = m.Length * 4;
            B = new byte[L];
            SBUtils.__Global.LIntToPointer(m, ref B, ref L);
            SBMath.__Global.LDestroy(ref k);
            SBMath.__Global.LDestroy(ref Q1);
            SBMath.__Global.LDestroy(ref P);
            SBMath.__Global.LDestroy(ref Q);
            SBMath.__Global.LDestroy(ref E1);
            SBMath.__Global.LDestroy(ref E2);
            SBMath.__Global.LDestroy(ref U);
            SBMath.__Global.LDestroy(ref m1);
            SBMath.__Global.LDestroy(ref m2);
            SBMath.__Global.LDestroy(ref M);
            SBMath.__Global.LDestroy(ref m);
            SBMath.__Global.LDestroy(ref h);

            // B is cut to the length LIntToPointer reported, then to its low N.Length bytes if
            // still longer.
            SBUtils.__Global.SetLength(ref B, L);
            i = (N == null ? 0 : N.Length);
            if (L > i)
            {
                SBUtils.__Global.Move(B, L - i, B, 0, i);
                SBUtils.__Global.SetLength(ref B, i);
            }
            // Same header rule as the byte overload: 00, then type 1 or 2.
            if (B[0] != 0 || B[1] != 2 && B[1] != 1)
            {
                result = false;
                return result;
            }
            L = 2;
            // Scans for the separator from index 2; no separator means failure.
            while (L < B.Length && B[L] != 0)
                L++;
            if (L >= B.Length)
                return result;
            SBUtils.__Global.Move(B, L + 1, OutBuffer, 0, B.Length - L - 1);
            OutSize = B.Length - L - 1;
            return true;
        }

        /// <summary>
        /// Reads modulus, public exponent and private exponent from a SEQUENCE of 4 to 9 primitive
        /// INTEGERs whose first field is a single zero byte. Once the structure passes, the three
        /// sizes are always reported; the bytes are copied, and true returned, only when every
        /// caller size is large enough.
        /// </summary>
        public static bool DecodePrivateKey(byte[] Buffer, ref byte[] PublicModulus, ref int PublicModulusSize, ref byte[] PublicExponent, ref int PublicExponentSize, ref byte[] PrivateExponent, ref int PrivateExponentSize)
        {
            TElASN1ConstrainedTag Asn, AsnSUbTag;
            byte[] values;
            int i;
            bool result = false;
            if(!(Asn = new TElASN1ConstrainedTag()).LoadFromBuffer(Buffer))
                return result;
            // The parsed container's first field must be a constructed tag 48 (SEQUENCE); any
            // fields after it are ignored.
            if(!((Asn.Count >= 1) && (Asn.GetField(0).TagId == 48) && (Asn.GetField(0).IsConstrained)))
                return result;
            AsnSUbTag = Asn.GetField(0) as TElASN1ConstrainedTag;
            // Between 4 and 9 children are accepted, so both the four-field output of the short
            // EncodePrivateKey and the nine-field blob pass.
            if((AsnSUbTag.Count < 4) || (AsnSUbTag.Count > 9))
                return result;
            for(i = 0; i <= AsnSUbTag.Count - 1; i++)
                if((AsnSUbTag.GetField(i).TagId != 2) || (AsnSUbTag.GetField(i).IsConstrained))
                    return result;
            values = (AsnSUbTag.GetField(0) as TElASN1SimpleTag).Content;
            // Version check: exactly one content byte, equal to zero.
            if(((values == null ? 0 : values.Length) != 1) || (values[0] != 0))
                return result;

            // On the structural failures above the size refs are left as they were; callers such
            // as SignPSS pass 0 and treat a size still at most 0 as an unreadable blob.
            if( (PublicModulusSize < (AsnSUbTag.GetField(1) as TElASN1SimpleTag).Content.Length) ||
                (PublicExponentSize < (AsnSUbTag.GetField(2) as TElASN1SimpleTag).Content.Length) ||
                (PrivateExponentSize < (AsnSUbTag.GetField(3) as TElASN1SimpleTag).Content.Length))
                result = false;
            else
                result = true;

            // Sizes are written whether or not the buffers were big enough, giving callers the
            // lengths for a second call.
            PublicModulusSize = (AsnSUbTag.GetField(1) as TElASN1SimpleTag).Content.Length;
            PublicExponentSize = (AsnSUbTag.GetField(2) as TElASN1SimpleTag).Content.Length;
            PrivateExponentSize = (AsnSUbTag.GetField(3) as TElASN1SimpleTag).Content.Length;

            if(result)
            {
                // Copied bytes keep any leading zero sign byte from the INTEGER content.
                SBUtils.__Global.Move((AsnSUbTag.GetField(1) as TElASN1SimpleTag).Content, 0, PublicModulus, 0, PublicModulusSize);
                SBUtils.__Global.Move((AsnSUbTag.GetField(2) as TElASN1SimpleTag).Content, 0, PublicExponent, 0, PublicExponentSize);
                SBUtils.__Global.Move((AsnSUbTag.GetField(3) as TElASN1SimpleTag).Content, 0, PrivateExponent, 0, PrivateExponentSize);
            }
            return result;
        }

        /// <summary>
        /// Nine-field version: same checks, but exactly nine INTEGER children are required, and all
        /// eight values are reported and copied in blob order: modulus, public exponent, private
        /// exponent, P, Q, E1, E2, U.
        /// </summary>
        public static bool DecodePrivateKey(byte[] Buffer, ref byte[] PublicModulus, ref int PublicModulusSize, ref byte[] PublicExponent, ref int PublicExponentSize,
            ref byte[] PrivateExponent, ref int PrivateExponentSize, ref byte[] P, ref int PSize, ref byte[] Q, ref int QSize, ref byte[] E1, ref int E1Size,
            ref byte[] E2, ref int E2Size, ref byte[] U, ref int USize)
        {
            TElASN1ConstrainedTag Asn, AsnSUbTag;
            byte[] values;
            int i;
            bool result = false;
            if(!(Asn = new TElASN1ConstrainedTag()).LoadFromBuffer(Buffer))
                return result;
            if(!((Asn.Count >= 1) && (Asn.GetField(0).TagId == 48) && (Asn.GetField(0).IsConstrained)))
                return result;
            AsnSUbTag = Asn.GetField(0) as TElASN1ConstrainedTag;
            if(AsnSUbTag.Count != 9)
                return result;
            for(i = 0; i <= 8; i++)
                if((AsnSUbTag.GetField(i).TagId != 2) || (AsnSUbTag.GetField(i).IsConstrained))
                    return result;
            values = (AsnSUbTag.GetField(0) as TElASN1SimpleTag).Content;
            if(((values == null ? 0 : values.Length) != 1) || (values[0] != 0))
                return result;

            // A single undersized buffer makes the result false, and then no field is copied, not
            // even those that would fit.
            if(PublicModulusSize < (AsnSUbTag.GetField(1) as TElASN1SimpleTag).Content.Length ||
                PublicExponentSize < (AsnSUbTag.GetField(2) as TElASN1SimpleTag).Content.Length ||
                PrivateExponentSize < (AsnSUbTag.GetField(3) as TElASN1SimpleTag).Content.Length ||
                PSize < (AsnSUbTag.GetField(4) as TElASN1SimpleTag).Content.Length ||
                QSize < (AsnSUbTag.GetField(5) as TElASN1SimpleTag).Content.Length ||
                E1Size < (AsnSUbTag.GetField(6) as TElASN1SimpleTag).Content.Length ||
                E2Size < (AsnSUbTag.GetField(7) as TElASN1SimpleTag).Content.Length ||
                USize < (AsnSUbTag.GetField(8) as TElASN1SimpleTag).Content.Length)
                    result = false;
            else
                result = true;

            PublicModulusSize = (AsnSUbTag.GetField(1) as TElASN1SimpleTag).Content.Length;
            PublicExponentSize = (AsnSUbTag.GetField(2) as TElASN1SimpleTag).Content.Length;
            PrivateExponentSize = (AsnSUbTag.GetField(3) as TElASN1SimpleTag).Content.Length;
            PSize = (AsnSUbTag.GetField(4) as TElASN1SimpleTag).Content.Length;
            QSize = (AsnSUbTag.GetField(5) as TElASN1SimpleTag).Content.Length;
            E1Size = (AsnSUbTag.GetField(6) as TElASN1SimpleTag).Content.Length;
            E2Size = (AsnSUbTag.GetField(7) as TElASN1SimpleTag).Content.Length;
            USize = (AsnSUbTag.GetField(8) as TElASN1SimpleTag).Content.Length;

            if(result)
            {
                SBUtils.__Global.Move((AsnSUbTag.GetField(1) as TElASN1SimpleTag).Content, 0, PublicModulus, 0, PublicModulusSize);
                SBUtils.__Global.Move((AsnSUbTag.GetField(2) as TElASN1SimpleTag).Content, 0, PublicExponent, 0, PublicExponentSize);
                SBUtils.__Global.Move((AsnSUbTag.GetField(3) as TElASN1SimpleTag).Content, 0, PrivateExponent, 0, PrivateExponentSize);
                SBUtils.__Global.Move((AsnSUbTag.GetField(4) as TElASN1SimpleTag).Content, 0, P, 0, PSize);
                SBUtils.__Global.Move((AsnSUbTag.GetField(5) as TElASN1SimpleTag).Content, 0, Q, 0, QSize);
                SBUtils.__Global.Move((AsnSUbTag.GetField(6) as TElASN1SimpleTag).Content, 0, E1, 0, E1Size);
                SBUtils.__Global.Move((AsnSUbTag.GetField(7) as TElASN1SimpleTag).Content, 0, E2, 0, E2Size);
                SBUtils.__Global.Move((AsnSUbTag.GetField(8) as TElASN1SimpleTag).Content, 0, U, 0, USize);
            }
            return result;
        }

        /// <summary>
        /// Builds the nine-INTEGER SEQUENCE with a zero version first and the eight values in the
        /// order the decoders read them; each value is written with asymWriteInteger.
        /// </summary>
        public static bool EncodePrivateKey(byte[] PublicModulus, byte[] PublicExponent, byte[] PrivateExponent, byte[] Prime1, byte[] Prime2,
            byte[] Exponent1, byte[] Exponent2, byte[] Coef, ref byte[] OutBuffer, ref int OutSize)
        {
            TElASN1ConstrainedTag Asn = new TElASN1ConstrainedTag();
            Asn.TagId = 48;
            TElASN1SimpleTag AsnInt;
            AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
            AsnInt.TagId = 2;
            // The version is one zero byte, which both DecodePrivateKey overloads require.
            AsnInt.Content = SBUtils.__Global.GetByteArrayFromByte(0);
            AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
            SBASN1Tree.__Global.asymWriteInteger(AsnInt, PublicModulus);
            AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
            SBASN1Tree.__Global.asymWriteInteger(AsnInt, PublicExponent);
            AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
            SBASN1Tree.__Global.asymWriteInteger(AsnInt, PrivateExponent);
            AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
            SBASN1Tree.__Global.asymWriteInteger(AsnInt, Prime1);
            AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
            SBASN1Tree.__Global.asymWriteInteger(AsnInt, Prime2);
            AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
            SBASN1Tree.__Global.asymWriteInteger(AsnInt, Exponent1);
            AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
            SBASN1Tree.__Global.asymWriteInteger(AsnInt, Exponent2);
            AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
            SBASN1Tree.__Global.asymWriteInteger(AsnInt, Coef);
            // SaveToBuffer serializes into OutBuffer and decides the return value and OutSize.
            return Asn.SaveToBuffer(ref OutBuffer, ref OutSize);
        }
        
        /// <summary>
        /// Decodes a nine-field blob and checks that P and Q are prime, that P * Q equals the
        /// modulus and that (d * e) mod ((P - 1)(Q - 1)) is 1. The checks cover only P, Q, the
        /// modulus and the exponent pair.
        /// </summary>
        public static bool IsValidKey(byte[] Blob)
        {
            byte[] PublicModulus = default(byte[]), PublicExponent = default(byte[]), PrivateExponent = default(byte[]), P = default(byte[]), Q = default(byte[]), E1 = default(byte[]), E2 = default(byte[]), U = default(byte[]);
            int PublicModulusSize, PublicExponentSize, PrivateExponentSize, PSize, QSize, E1Size, E2Size, USize;
            TLInt D, F, K, N, X, Y;
            bool result = false;
            PublicModulusSize = 0;
            PublicExponentSize = 0;
            PrivateExponentSize = 0;
            PSize = 0;
            QSize = 0;
            E1Size = 0;
            E2Size = 0;
            USize = 0;
            // First call with all sizes 0 only learns the field lengths; its result is ignored.
            DecodePrivateKey(Blob, ref PublicModulus, ref PublicModulusSize, ref PublicExponent, ref PublicExponentSize, ref PrivateExponent, ref PrivateExponentSize, ref P, ref PSize, ref Q, ref QSize, ref E1, ref E1Size, ref E2, ref E2Size, ref U, ref USize);
            if (PublicModulusSize <= 0 || PublicExponentSize <= 0 || PrivateExponentSize <= 0 || PSize <= 0 || QSize <= 0)
                return result;
            PublicModulus = new byte[PublicModulusSize];
            PublicExponent = new byte[PublicExponentSize];
            PrivateExponent = new byte[PrivateExponentSize];
            P = new byte[PSize];
            Q = new byte[QSize];
            E1 = new byte[E1Size];
            E2 = new byte[E2Size];
            U = new byte[USize];
            // Second call, with buffers of exactly the reported sizes, must succeed.
            if (!DecodePrivateKey(Blob, ref PublicModulus, ref PublicModulusSize, ref PublicExponent, ref PublicExponentSize, ref PrivateExponent, ref PrivateExponentSize, ref P, ref PSize, ref Q, ref QSize, ref E1, ref E1Size, ref E2, ref E2Size, ref U, ref USize))
                return result;
            SBMath.__Global.LCreate(out D);
            SBMath.__Global.LCreate(out K);
            SBMath.__Global.LCreate(out F);
            SBMath.__Global.LCreate(out N);
            SBMath.__Global.LCreate(out X);
            SBMath.__Global.LCreate(out Y);
            try
            {
                SBUtils.__Global.PointerToLInt(ref F, P);
                SBUtils.__Global.PointerToLInt(ref N, Q);
                // F and N hold P and Q as TLInts for the primality tests and the product.
                if (!SBMath.__Global.LIsPrime(F, null, null, false) || !SBMath.__Global.LIsPrime(N, null, null, false))
                    return result;
                SBUtils.__Global.PointerToLInt(ref X, PublicModulus);
                SBMath.__Global.LMult(F, N, ref Y);
                if (!SBMath.__Global.LEqual(Y, X))
                    return result;
                SBUtils.__Global.PointerToLInt(ref D, PrivateExponent);
                SBUtils.__Global.PointerToLInt(ref K, PublicExponent);
                // LDec turns F and N into P - 1 and Q - 1, and Y becomes their product.
                SBMath.__Global.LDec(ref F);
                SBMath.__Global.LDec(ref N);
                SBMath.__Global.LMult(F, N, ref Y);
                SBMath.__Global.LMult(D, K, ref X);
                // F = (d * e) mod Y, then decremented, so zero means d * e leaves remainder 1.
                // Example: P 5, Q 11, e 3, d 27 give 81 mod 40 = 1, and LNull of 0 makes the key
                // valid.
                SBMath.__Global.LMod(X, Y, ref F);
                SBMath.__Global.LDec(ref F);
                result = SBMath.__Global.LNull(F);
            }
            finally
            {
                SBMath.__Global.LDestroy(ref D);
                SBMath.__Global.LDestroy(ref K);
                SBMath.__Global.LDestroy(ref F);
                SBMath.__Global.LDestroy(ref N);
                SBMath.__Global.LDestroy(ref X);
                SBMath.__Global.LDestroy(ref Y);
            }
            return result;
        }
        
        /// <summary>
        /// Reads an RSA public key in one of two forms. With InnerValuesOnly, Buffer must hold
        /// SEQUENCE { INTEGER modulus, INTEGER exponent }. Otherwise it must hold SEQUENCE {
        /// SEQUENCE { OID, ... }, BIT STRING }, the OID equal to SB_OID_RSAENCRYPTION and the BIT
        /// STRING wrapping the inner form. Sizes are negotiated as elsewhere in the class, and
        /// copied INTEGER content keeps any leading sign byte.
        /// </summary>
        public static bool DecodePublicKey(byte[] Buffer, ref byte[] PublicModulus, ref int PublicModulusSize, ref byte[] PublicExponent, ref int PublicExponentSize, ref byte[] AlgID, [Optional, DefaultParameterValue(false)]bool InnerValuesOnly)
        {
            TElASN1ConstrainedTag Asn, AsnTag, AsnCTag;
            byte[] B;
            int Len, ELen;
            object FreeObj;
            bool Result = false;
            if (InnerValuesOnly)
            {
                AsnCTag = new TElASN1ConstrainedTag();
                try
                {
                    if (AsnCTag.LoadFromBuffer(Buffer))
                        if (AsnCTag.Count == 1 && AsnCTag.GetField(0).CheckType(0x30, true))
                        {
                            Asn = AsnCTag.GetField(0) as TElASN1ConstrainedTag;
                            if (Asn.Count == 2 && Asn.GetField(0).CheckType(0x02, false) && Asn.GetField(1).CheckType(0x02, false))
                            {
                                Len = (Asn.GetField(0) as TElASN1SimpleTag).Content.Length;
                                ELen = (Asn.GetField(1) as TElASN1SimpleTag).Content.Length;
                                // Both sizes are reported together when either buffer is too
                                // small.
                                if (PublicModulusSize < Len || PublicExponentSize < ELen)
                                {
                                    PublicModulusSize = Len;
                                    PublicExponentSize = ELen;
                                    return Result;
                                }
                                else
                                {
                                    B = (Asn.GetField(0) as TElASN1SimpleTag).Content;
                                    PublicModulusSize = B.Length;
                                    SBUtils.__Global.Move(B, 0, PublicModulus, 0, PublicModulusSize);
                                    B = (Asn.GetField(1) as TElASN1SimpleTag).Content;
                                    PublicExponentSize = B.Length;
                                    SBUtils.__Global.Move(B, 0, PublicExponent, 0, PublicExponentSize);
                                    Result = true;
                                }
                            }
                        }
                }
                finally
                {
                    // FreeAndNil takes an object ref, so the tag goes through FreeObj and the
                    // nulled value is assigned back.
                    FreeObj = AsnCTag;
                    SBUtils.__Global.FreeAndNil(ref FreeObj);
                    AsnCTag = FreeObj as TElASN1ConstrainedTag;
                }
            }
            else
            {
                AsnTag = new TElASN1ConstrainedTag();
                try
                {
                    if (AsnTag.LoadFromBuffer(Buffer, 0, (Buffer == null ? 0 : Buffer.Length)))
                        if (AsnTag.Count == 1 && AsnTag.GetField(0).CheckType(0x30, true))
                        {
                            Asn = AsnTag.GetField(0) as TElASN1ConstrainedTag;
                            if (Asn.Count == 2 && Asn.GetField(0).CheckType(0x30, true) && Asn.GetField(1).CheckType(0x03, false))
                            {
                                // Only the first child of the algorithm SEQUENCE is examined;
                                // anything after the OID is not read.
                                if (((Asn.GetField(0) as TElASN1ConstrainedTag).GetField(0).CheckType(0x06, false)) && SBUtils.__Global.CompareContent((((Asn.GetField(0) as TElASN1ConstrainedTag).GetField(0) as TElASN1SimpleTag).Content), SBConstants.__Global.SB_OID_RSAENCRYPTION))
                                {
                                    // AlgID is set as soon as the OID matches, before the BIT
                                    // STRING is parsed, so it can change even when the method
                                    // later returns false.
                                    AlgID = (((Asn.GetField(0) as TElASN1ConstrainedTag).GetField(0) as TElASN1SimpleTag).Content);
                                    B = (Asn.GetField(1) as TElASN1SimpleTag).Content;
                                    // Skips the first BIT STRING content byte, which
                                    // EncodePublicKey writes as a zero ahead of the inner
                                    // SEQUENCE.
                                    B = SBUtils.__Global.Copy(B, 1, (B == null ? 0 : B.Length) - 1);
                                    AsnCTag = new TElASN1ConstrainedTag();
                                    try
                                    {
                                        if (AsnCTag.LoadFromBuffer(B))
                                            if (AsnCTag.Count == 1 && AsnCTag.GetField(0).CheckType(0x30, true))
                                            {
                                                Asn = AsnCTag.GetField(0) as TElASN1ConstrainedTag;
                                                if (Asn.Count == 2 && Asn.GetField(0).CheckType(0x02, false) && Asn.GetField(1).CheckType(0x02, false))
                                                {
                                                    Len = (Asn.GetField(0) as TElASN1SimpleTag).Content.Length;
                                                    ELen = (Asn.GetField(1) as TElASN1SimpleTag).Content.Length;
                                                    if (PublicModulusSize < Len || PublicExponentSize < ELen)
                                                    {
                                                        PublicModulusSize = Len;
                                                        PublicExponentSize = ELen;
                                                        return Result;
                                                    }
                                                    else
                                                    {
                                                        B = (Asn.GetField(0) as TElASN1SimpleTag).Content;
                                                        PublicModulusSize = B.Length;
                                                        SBUtils.__Global.Move(B, 0, PublicModulus, 0, PublicModulusSize);
                                                        B = (Asn.GetField(1) as TElASN1SimpleTag).Content;
                                                        PublicExponentSize = B.Length;
                                                        SBUtils.__Global.Move(B, 0, PublicExponent, 0, PublicExponentSize);
                                                        Result = true;
                                                    }
                                                }
                                            }
                                    }
                                    finally
                                    {
                                        FreeObj = AsnCTag;
                                        SBUtils.__Global.FreeAndNil(ref FreeObj);
                                        AsnCTag = FreeObj as TElASN1ConstrainedTag;
                                    }
                                }
                            }
                        }
                }
                finally
                {
                    FreeObj = AsnTag;
                    SBUtils.__Global.FreeAndNil(ref FreeObj);
                    AsnTag = FreeObj as TElASN1ConstrainedTag;
                }
            }
            return Result;
        }
        
        /// <summary>
        /// Writes what DecodePublicKey reads: with InnerValuesOnly just SEQUENCE { INTEGER modulus,
        /// INTEGER exponent }, otherwise SEQUENCE { SEQUENCE { OID AlgID, NULL }, BIT STRING { 00,
        /// inner SEQUENCE } }. FormatIntegerValue adds a zero byte where a value's top bit is set.
        /// </summary>
        public static bool EncodePublicKey(byte[] PublicModulus, byte[] PublicExponent, byte[] AlgID, ref byte[] OutBuffer, ref int OutSize, [Optional, DefaultParameterValue(false)]bool InnerValuesOnly)
        {
            byte[] B = default(byte[]);
            TElASN1ConstrainedTag Asn, Asn1;
            TElASN1SimpleTag AsnInt;
            int i;
            bool result = false;
            object FreeObj;
            if (InnerValuesOnly)
            {
                Asn1 = new TElASN1ConstrainedTag();
                Asn1.TagId = 0x30;
                try
                {
                    AsnInt = Asn1.GetField(Asn1.AddField(false)) as TElASN1SimpleTag;
                    AsnInt.TagId = 0x02;
                    AsnInt.Content = FormatIntegerValue(PublicModulus);
                    AsnInt = Asn1.GetField(Asn1.AddField(false)) as TElASN1SimpleTag;
                    AsnInt.TagId = 0x02;
                    AsnInt.Content = FormatIntegerValue(PublicExponent);
                    result = Asn1.SaveToBuffer(ref OutBuffer, ref OutSize);
                }
                finally
                {
                    FreeObj = Asn1;
                    SBUtils.__Global.FreeAndNil(ref FreeObj);
                    Asn1 = FreeObj as TElASN1ConstrainedTag;
                }
            }
            else
            {
                Asn = new TElASN1ConstrainedTag();
                try
                {
                    Asn.TagId = 0x30;
                    // AddField(true) adds a constructed child, here the algorithm identifier
                    // SEQUENCE.
                    Asn1 = Asn.GetField(Asn.AddField(true)) as TElASN1ConstrainedTag;
                    Asn1.TagId = 0x30;
                    AsnInt = Asn1.GetField(Asn1.AddField(false)) as TElASN1SimpleTag;
                    AsnInt.TagId = 0x06;
                    AsnInt.Content = AlgID;
                    AsnInt = Asn1.GetField(Asn1.AddField(false)) as TElASN1SimpleTag;
                    // Tag 0x05 with empty content is the ASN.1 NULL parameter.
                    AsnInt.TagId = 0x05;
                    AsnInt.Content = SBUtils.__Global.EmptyBuffer;
                    // A separate tree builds the inner SEQUENCE, which is serialized to bytes and
                    // placed inside the BIT STRING rather than added as a child.
                    Asn1 = new TElASN1ConstrainedTag();
                    Asn1.TagId = 0x30;
                    try
                    {
                        AsnInt = Asn1.GetField(Asn1.AddField(false)) as TElASN1SimpleTag;
                        AsnInt.TagId = 0x02;
                        AsnInt.Content = FormatIntegerValue(PublicModulus);
                        AsnInt = Asn1.GetField(Asn1.AddField(false)) as TElASN1SimpleTag;
                        AsnInt.TagId = 0x02;
                        AsnInt.Content = FormatIntegerValue(PublicExponent);
                        // Two-pass save: with size 0 the first call only reports the length in i,
                        // then B is allocated and the second call must succeed.
                        i = 0;
                        Asn1.SaveToBuffer(ref B, ref i);
                        SBUtils.__Global.SetLength(ref B, i);
                        if (!Asn1.SaveToBuffer(ref B, ref i))
                            return result;
                        SBUtils.__Global.SetLength(ref B, i);
 					    // Prepends one zero byte, the leading BIT STRING content byte that
 					    // DecodePublicKey skips.
 					    B = (byte[])(SBUtils.__Global.BytesOfString("\0") + (SBUtils.TBufferTypeConst)B);
                    }
                    finally
                    {
                        FreeObj = Asn1;
                        SBUtils.__Global.FreeAndNil(ref FreeObj);
                        Asn1 = FreeObj as TElASN1ConstrainedTag;
                    }
                    AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
                    AsnInt.TagId = 0x03;
                    AsnInt.Content = SBUtils.__Global.CloneBuffer(B);
                    result = Asn.SaveToBuffer(ref OutBuffer, ref OutSize);
                }
                finally
                {
                    FreeObj = Asn;
                    SBUtils.__Global.FreeAndNil(ref FreeObj);
                    Asn = FreeObj as TElASN1ConstrainedTag;
                }
            }
            return result;
        }
        
        /// <summary>
        /// OAEP encryption: builds DB = Hash(Salt) || zero padding || 01 || data, masks DB and a
        /// random seed with MGF1, and encrypts 00 || maskedSeed || maskedDB with the public
        /// exponent. The digest of Salt takes the place of the label hash, so DecryptOAEP needs the
        /// same Salt and HashAlg.
        /// </summary>
        public static bool EncryptOAEP(byte[] InBuffer, int InStartIndex, int InSize, byte[] PublicModulus, int PublicModulusStartIndex, int PublicModulusSize, byte[] PublicExponent, int PublicExponentStartIndex, int PublicExponentSize, byte[] Salt, int SaltStartIndex, int SaltSize, int HashAlg, byte[] OutBuffer, int OutStartIndex, ref int OutSize)
        {
            int HashLen, PSLen;
            byte[] PS, Hash, Temp, Temp2, Mask;
            int i;
            byte[] T1;
            int M;
            TElHashFunction Hashobj;
            bool Result = false;
            // Digest size in bits; -1 means HashAlg is not recognised.
            HashLen = SBUtils.__Global.GetDigestSizeBits(HashAlg);
            if (HashLen == -1)
                return Result;
            HashLen = HashLen >> 3;
            M = PublicModulusStartIndex;
            // Leading zero bytes of the modulus are dropped by moving the start index, so k below
            // is the significant modulus length.
            while (PublicModulusSize > 0 && PublicModulus[M] == 0)
            {
                M++;
                PublicModulusSize--;
            }
            PublicModulusStartIndex = M;
            // OAEP room check: data may use k - 2 * hLen - 2 bytes. Example: k 128 with a 20-byte
            // digest allows 86 bytes.
            if (InSize > PublicModulusSize - 2 * HashLen - 2)
                return Result;
            // OutSize is checked after trimming, so the size requested is the significant modulus
            // length.
            if (OutSize < PublicModulusSize)
            {
                OutSize = PublicModulusSize;
                return Result;
            }
            Hashobj = new TElHashFunction(HashAlg, (TElCustomCryptoProvider)null);
            Hashobj.Update(Salt, SaltStartIndex, SaltSize);
            // An empty Salt gives the digest of no input, which DecryptOAEP then has to match.
            Hash = Hashobj.Finish();

            object FreeObj = Hashobj;
            SBUtils.__Global.FreeAndNil(ref FreeObj);
            Hashobj = FreeObj as TElHashFunction;
            // PSLen zero bytes fill DB to k - hLen - 1 bytes. Example: k 128, hLen 20, InSize 10
            // give PSLen 76 and Temp of 20 + 76 + 1 + 10 = 107 bytes.
            PSLen = PublicModulusSize - InSize - 2 * HashLen - 2;
            PS = new byte[PSLen];
            Temp = new byte[HashLen + PSLen + InSize + 1];
            SBUtils.__Global.Move(Hash, 0, Temp, 0, HashLen);
            SBUtils.__Global.Move(PS, 0, Temp, HashLen, PSLen);
            Temp[HashLen + PSLen] = 1;
            SBUtils.__Global.Move(InBuffer, InStartIndex, Temp, HashLen + PSLen + 1, InSize);
            Temp2 = new byte[HashLen];

            // Each round draws a new seed, masks DB with MGF1(seed), then masks the seed with
            // MGF1(maskedDB). If the masked seed starts with a zero byte, the DB XOR is undone so
            // Temp holds the plain DB again, and the round repeats. This keeps the encoded block
            // at one leading zero byte, the single byte DecryptOAEP strips after exponentiation.
            do
            {
                SBUtils.__Global.SBRndGenerate(Temp2, 0, HashLen);
                // The mask has k - hLen - 1 bytes, exactly Temp.Length.
                Mask = MGF1(Temp2, 0, HashLen, PublicModulusSize - HashLen - 1, HashAlg);
                for (i = 0; i < Temp.Length; i++)
                    Temp[i] = (byte)(Temp[i] ^ Mask[i]);
                Hash = MGF1(Temp, 0, Temp.Length, HashLen, HashAlg);
                for (i = 0; i < Temp2.Length; i++)
                    Temp2[i] = (byte)(Temp2[i] ^ Hash[i]);
                if (Temp2[0] == 0)
                {
                    for (i = 0; i < Temp.Length; i++)
                        Temp[i] = (byte)(Temp[i] ^ Mask[i]);
                }
            } while (Temp2[0] == 0);
            // T1 = 00 || maskedSeed || maskedDB, k bytes in total.
            T1 = new byte[PublicModulusSize];
            T1[0] = 0;
            SBUtils.__Global.Move(Temp2, 0, T1, 1, HashLen);
            SBUtils.__Global.Move(Temp, 0, T1, 1 + HashLen, (Temp == null ? 0 : Temp.Length));
            // The trimmed modulus start and size are passed, so the exponentiation sees only the
            // significant bytes.
            Result = PerformExponentiation(PublicModulus, PublicModulusStartIndex, PublicModulusSize, PublicExponent, PublicExponentStartIndex, PublicExponentSize, T1, 0, (T1 == null ? 0 : T1.Length), OutBuffer, OutStartIndex, ref OutSize);
            return Result;
        }
        
        /// <summary>
        /// OAEP decryption with the plain private exponent: reverses EncryptOAEP and checks that DB
        /// starts with the digest of Salt, followed by zero bytes and 01. On success OutSize is the
        /// message length; each failure returns false, with OutSize changed only by the size
        /// request.
        /// </summary>
        public static bool DecryptOAEP(byte[] InBuffer, int InStartIndex, int InSize, byte[] PublicModulus, int PublicModulusStartIndex, int PublicModulusSize, byte[] PrivateExponent, int PrivateExponentStartIndex, int PrivateExponentSize, byte[] Salt, int SaltStartIndex, int SaltSize, int HashAlg, byte[] OutBuffer, int OutStartIndex, ref int OutSize)
        {
            int HashLen;
            byte[] T1;
            int M1, I;
            byte[] Hash, DB, Temp, Temp2, Mask, MaskedSalt;
            int i;
            TElHashFunction Hashobj;
            bool Result = false;
            HashLen = SBUtils.__Global.GetDigestSizeBits(HashAlg);
            if (HashLen == -1)
                return Result;
            HashLen = HashLen >> 3;
            // The size request uses the untrimmed modulus size; the message found later is never
            // longer than this bound.
            if (OutSize < PublicModulusSize - 2 * HashLen - 2)
            {
                OutSize = PublicModulusSize - 2 * HashLen - 2;
                return Result;
            }
            M1 = PublicModulusStartIndex;
            while (PublicModulusSize > 0 && PublicModulus[M1] == 0)
            {
                M1++;
                PublicModulusSize--;
            }
            PublicModulusStartIndex = M1;
            M1 = InStartIndex;
            // Leading zero bytes of the ciphertext are skipped too; what remains may not exceed k
            // bytes.
            while (InSize > 0 && InBuffer[M1] == 0)
            {
                M1++;
                InSize--;
            }
            InStartIndex = M1;
            if (InSize > PublicModulusSize)
                return Result;
            if (PublicModulusSize < 2 * HashLen + 2)
                return Result;
            // Output size rounded up to a multiple of four. Example: k 128 stays 128, k 129
            // becomes 132.
            int KeySize = ((PublicModulusSize - 1 >> 2) + 1) << 2;
            T1 = new byte[KeySize];
            // KeySize comes back as the length of the decrypted value written from index 0 of T1.
            PerformExponentiation(PublicModulus, PublicModulusStartIndex, PublicModulusSize, PrivateExponent, PrivateExponentStartIndex, PrivateExponentSize, InBuffer, InStartIndex, InSize, T1, 0, ref KeySize);
            M1 = 0;
            // At most one leading zero byte is skipped; after it at most k - 1 bytes may remain,
            // the length of maskedSeed || maskedDB.
            if (KeySize > 0 && T1[M1] == 0)
            {
                M1++;
                KeySize--;
            }
            if (KeySize > PublicModulusSize - 1)
                return Result;
            Hashobj = new TElHashFunction(HashAlg, (TElCustomCryptoProvider)null);
            Hashobj.Update(Salt, SaltStartIndex, SaltSize);
            Hash = Hashobj.Finish();
            object FreeObj = Hashobj;
            SBUtils.__Global.FreeAndNil(ref FreeObj);
            Hashobj = FreeObj as TElHashFunction;
            Mask = new byte[HashLen];
            // Mask starts as maskedSeed, and MaskedSalt starts as maskedDB with k - hLen - 1
            // bytes.
            SBUtils.__Global.Move(T1, M1, Mask, 0, HashLen);
            M1 = M1 + HashLen;
            MaskedSalt = new byte[PublicModulusSize - HashLen - 1];
            SBUtils.__Global.Move(T1, M1, MaskedSalt, 0, (MaskedSalt == null ? 0 : MaskedSalt.Length));
            // seed = maskedSeed XOR MGF1(maskedDB, hLen), left in Mask.
            Temp = MGF1(MaskedSalt, 0, (MaskedSalt == null ? 0 : MaskedSalt.Length), HashLen, HashAlg);
            for (i = 0; i < HashLen; i++)
                Mask[i] = (byte)(Mask[i] ^ Temp[i]);
            // DB = maskedDB XOR MGF1(seed), left in MaskedSalt.
            Temp2 = MGF1(Mask, 0, HashLen, (MaskedSalt == null ? 0 : MaskedSalt.Length), HashAlg);
            for (i = 0; i < MaskedSalt.Length; i++)
                MaskedSalt[i] = (byte)(MaskedSalt[i] ^ Temp2[i]);
            DB = new byte[HashLen];
            SBUtils.__Global.Move(MaskedSalt, 0, DB, 0, HashLen);
            // DB must begin with the digest of Salt.
            if (!SBUtils.__Global.CompareMem(DB, 0, Hash, 0, HashLen))
                return Result;
            // Past the digest, zero padding is skipped and a 01 byte must follow; the rest is the
            // message. Example: a 107-byte DB with 76 zeros after a 20-byte digest has 01 at 96
            // and returns 10 bytes.
            M1 = HashLen;
            I = (MaskedSalt == null ? 0 : MaskedSalt.Length) - HashLen;
            while (I > 0 && MaskedSalt[M1] == 0)
            {
                M1++;
                I--;
            }
            if (I == 0 || MaskedSalt[M1] != 1)
                return Result;
            M1++;
            I--;
            OutSize = I;
            SBUtils.__Global.Move(MaskedSalt, M1, OutBuffer, OutStartIndex, OutSize);
            Result = true;
            return Result;
        }
        
        /// <summary>
        /// Blob version: decodes modulus and exponents with the short DecodePrivateKey to learn k,
        /// decrypts through the CRT overload of PerformExponentiation, and applies the same OAEP
        /// unmasking and checks as the modulus overload.
        /// </summary>
        public static bool DecryptOAEP(byte[] InBuffer, int InStartIndex, int InSize, byte[] Blob, int BlobStartIndex, int BlobSize, byte[] Salt, int SaltStartIndex, int SaltSize, int HashAlg, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize)
        {
            int HashLen;
            byte[] T1;
            int M1, I;
            byte[] Hash, DB, Temp, Temp2, Mask, M, PublicModulus = default(byte[]), PublicExponent = default(byte[]), PrivateExponent = default(byte[]);
            int i, PublicModulusSize, PublicExponentSize, PrivateExponentSize;
            TElHashFunction Hashobj;
            bool Result = false;
            HashLen = SBUtils.__Global.GetDigestSizeBits(HashAlg);
            if (HashLen == -1)
                return Result;
            HashLen = HashLen >> 3;
            PublicModulusSize = 0;
            PublicExponentSize = 0;
            PrivateExponentSize = 0;
            // First decode with empty buffers and sizes 0 only reports the field lengths; its
            // false result is expected.
            DecodePrivateKey(SBUtils.__Global.CloneBuffer(Blob, BlobStartIndex, BlobSize), ref PublicModulus, ref PublicModulusSize, ref PublicExponent, ref PublicExponentSize, ref PrivateExponent, ref PrivateExponentSize);
            if (PublicModulusSize <= 0 || PublicExponentSize <= 0 || PrivateExponentSize <= 0)
                return Result;
            if (OutSize < PublicModulusSize - 2 * HashLen - 2)
            {
                OutSize = PublicModulusSize - 2 * HashLen - 2;
                return Result;
            }
            SBUtils.__Global.SetLength(ref PublicModulus, PublicModulusSize);
            SBUtils.__Global.SetLength(ref PublicExponent, PublicExponentSize);
            SBUtils.__Global.SetLength(ref PrivateExponent, PrivateExponentSize);
            // Second decode fills the buffers sized just above.
            DecodePrivateKey(SBUtils.__Global.CloneBuffer(Blob, BlobStartIndex, BlobSize), ref PublicModulus, ref PublicModulusSize, ref PublicExponent, ref PublicExponentSize, ref PrivateExponent, ref PrivateExponentSize);
            M1 = 0;
            // Leading zero bytes of the modulus are counted off its size only; M1 is reset below.
            while (PublicModulusSize > 0 && PublicModulus[M1] == 0)
            {
                M1++;
                PublicModulusSize--;
            }
            if (PublicModulusSize < 2 * HashLen + 2)
                return Result;
            // One more than the four-byte rounded length. Example: k 128 gives 129.
            int KeySize = (((PublicModulusSize - 1 >> 2) + 1) << 2) + 1;
            T1 = new byte[KeySize];
            // The nine-field CRT path performs the private-key operation, trims to the modulus
            // field length and sets KeySize.
            PerformExponentiation(Blob, BlobStartIndex, BlobSize, InBuffer, InStartIndex, InSize, T1, 0, ref KeySize);
            M1 = 0;
            if (KeySize > 0 && T1[M1] == 0)
            {
                M1++;
                KeySize--;
            }
            if (KeySize > PublicModulusSize - 1)
                return Result;
            Hashobj = new TElHashFunction(HashAlg, (TElCustomCryptoProvider)null);
            Hashobj.Update(Salt, SaltStartIndex, SaltSize);
            Hash = Hashobj.Finish();
            object FreeObj = Hashobj;
            SBUtils.__Global.FreeAndNil(ref FreeObj);
            Hashobj = FreeObj as TElHashFunction;
            Mask = new byte[HashLen];
            SBUtils.__Global.Move(T1, M1, Mask, 0, HashLen);
            M1 += HashLen;
            M = new byte[PublicModulusSize - HashLen - 1];
            SBUtils.__Global.Move(T1, M1, M, 0, (M == null ? 0 : M.Length));
            Temp = MGF1(M, 0, (M == null ? 0 : M.Length), HashLen, HashAlg);
            for (i = 0; i < HashLen; i++)
                Mask[i] = (byte)(Mask[i] ^ Temp[i]);
            Temp2 = MGF1(Mask, 0, HashLen, (M == null ? 0 : M.Length), HashAlg);
            for (i = 0; i < M.Length; i++)
                M[i] = (byte)(M[i] ^ Temp2[i]);
            DB = new byte[HashLen];
            SBUtils.__Global.Move(M, 0, DB, 0, HashLen);
            if (!SBUtils.__Global.CompareMem(DB, 0, Hash, 0, HashLen))
                return Result;
            M1 = HashLen;
            I = (M == null ? 0 : M.Length) - HashLen;
            while (I > 0 && M[M1] == 0)
            {
                M1++;
                I--;
            }

            if (I == 0 || M[M1] != 1)
                return Result;
            M1++;
            I--;
            OutSize = I;
            SBUtils.__Global.Move(M, M1, OutBuffer, OutStartIndex, OutSize);
            return true;
        }
        
        /// <summary>
        /// Writes a four-INTEGER SEQUENCE: zero version, modulus, public exponent, private
        /// exponent. The short DecodePrivateKey accepts it; the nine-field readers require nine
        /// children and reject it.
        /// </summary>
        public static bool EncodePrivateKey(byte[] PublicModulus, byte[] PublicExponent, byte[] PrivateExponent, ref byte[] OutBuffer, ref int OutSize)
        {
            TElASN1ConstrainedTag Asn = new TElASN1ConstrainedTag();
            Asn.TagId = 48;
            TElASN1SimpleTag AsnInt;
            AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
            AsnInt.TagId = 2;
            AsnInt.Content = SBUtils.__Global.GetByteArrayFromByte(0);
            AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
            SBASN1Tree.__Global.asymWriteInteger(AsnInt, PublicModulus);
            AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
            SBASN1Tree.__Global.asymWriteInteger(AsnInt, PublicExponent);
            AsnInt = Asn.GetField(Asn.AddField(false)) as TElASN1SimpleTag;
            SBASN1Tree.__Global.asymWriteInteger(AsnInt, PrivateExponent);
            return Asn.SaveToBuffer(ref OutBuffer,ref OutSize);
        }
        
        /// <summary>
        /// Decodes modulus and exponents from the blob with the short DecodePrivateKey, learning
        /// sizes first and filling on the second call, then delegates to the component overload.
        /// The private exponent is applied directly, without CRT.
        /// </summary>
        public static bool SignPSS(byte[] HashValue, int HashValueStart, int HashValueSize, int HashAlgorithm, int SaltSize, byte[] KeyBlob, int KeyBlobStart, int KeyBlobSize, ref byte[] Signature, int SignatureStart, ref int SignatureSize)
        {
            byte[] PublicModulus = default(byte[]), PublicExponent = default(byte[]), PrivateExponent = default(byte[]);
            int PublicModulusSize, PublicExponentSize, PrivateExponentSize;
            bool Result = false;
            PublicModulusSize = 0;
            PublicExponentSize = 0;
            PrivateExponentSize = 0;
            DecodePrivateKey(KeyBlob, ref PublicModulus, ref PublicModulusSize, ref PublicExponent, ref PublicExponentSize, ref PrivateExponent, ref PrivateExponentSize);
            if (PublicModulusSize <= 0 || PublicExponentSize <= 0 || PrivateExponentSize <= 0)
                return Result;
            PublicModulus = new byte[PublicModulusSize];
            PublicExponent = new byte[PublicExponentSize];
            PrivateExponent = new byte[PrivateExponentSize];
            if (!DecodePrivateKey(KeyBlob, ref PublicModulus, ref PublicModulusSize, ref PublicExponent, ref PublicExponentSize, ref PrivateExponent, ref PrivateExponentSize))
                return Result;
            Result = SignPSS(HashValue, HashValueStart, HashValueSize, HashAlgorithm, SaltSize, PublicModulus, 0, PublicModulusSize, PublicExponent, 0, PublicExponentSize, PrivateExponent, 0, PrivateExponentSize, ref Signature, SignatureStart, ref SignatureSize);
            return Result;
        }
        
        /// <summary>
        /// PSS signature: emBits is the modulus bit count minus 1; HashValue is encoded by
        /// EncodePSS into ceil(emBits / 8) bytes, and SignRSASP1 signs the encoding.
        /// </summary>
        public static bool SignPSS(byte[] HashValue, int HashValueStart, int HashValueSize, int HashAlgorithm, int SaltSize,
            byte[] PublicModulus, int PublicModulusStart, int PublicModulusSize, byte[] PublicExponent, int PublicExponentStart, int PublicExponentSize,
            byte[] PrivateExponent, int PrivateExponentStart, int PrivateExponentSize, ref byte[] Signature, int SignatureStart, ref int SignatureSize)
        {
            byte[] TempBuffer;
            int TempLen, modBits;
            byte[] M = default(byte[]), E = default(byte[]), D = default(byte[]);
            TLInt SBM;
            bool Result = false;
            SBMath.__Global.LCreate(out SBM);
            // The modulus slice is copied into M so later helpers can read it from index 0.
            SBUtils.__Global.SetLength(ref M, PublicModulusSize);
            SBUtils.__Global.Move(PublicModulus, PublicModulusStart, M, 0, PublicModulusSize);
            SBUtils.__Global.PointerToLInt(ref SBM, M, PublicModulusSize);
            modBits = (int)SBMath.__Global.LBitCount(SBM);
            SBMath.__Global.LDestroy(ref SBM);
            // A zero modulus yields SignatureSize 0 and false.
            if (modBits == 0)
            {
                SignatureSize = 0;
                return Result;
            }
            modBits -= 1;
            // Example: a 1024-bit modulus gives emBits 1023 and TempLen 128; a 1025-bit one gives
            // 1024 and also 128.
            TempLen = (modBits + 7) / 8;
            // A too small SignatureSize is set to TempLen, but SignRSASP1 later checks against
            // ceil(modulus bits / 8), which is 129 for the 1025-bit case.
            if (TempLen <= 0 || SignatureSize < TempLen)
            {
                if (TempLen > 0)
                    SignatureSize = TempLen;
                return Result;
            }
            TempBuffer = new byte[TempLen];
            // EncodePSS draws a fresh random salt when SaltSize is above 0.
            if (!EncodePSS(HashValue, HashValueStart, HashValueSize, HashAlgorithm, SaltSize, modBits, ref TempBuffer, 0, ref TempLen))
                return Result;
            SBUtils.__Global.SetLength(ref E, PublicExponentSize);
            SBUtils.__Global.Move(PublicExponent, PublicExponentStart, E, 0, PublicExponentSize);
            SBUtils.__Global.SetLength(ref D, PrivateExponentSize);
            SBUtils.__Global.Move(PrivateExponent, PrivateExponentStart, D, 0, PrivateExponentSize);
            Result = SignRSASP1(TempBuffer, TempLen, M, PublicModulusSize, E, PublicExponentSize, D, PrivateExponentSize, ref Signature, SignatureStart, ref SignatureSize);
            return Result;
        }
        
        /// <summary>
        /// PSS verification: recovers the encoded message with the public exponent and checks the
        /// 0xBC trailer, the zero top bits, the zero padding and 01 byte in DB, then compares H
        /// with the hash of eight zero bytes, HashValue and the recovered salt. SaltSize must match
        /// the value used when signing.
        /// </summary>
        public static bool VerifyPSS(byte[] HashValue, int HashValueStart, int HashValueSize, int HashAlgorithm, int SaltSize,
            byte[] PublicModulus, int PublicModulusStart, int PublicModulusSize, byte[] PublicExponent, int PublicExponentStart, int PublicExponentSize,
            byte[] Signature, int SignatureStart, int SignatureSize)
        {
            byte[] TempBuffer, M, Hash, h, salt = default(byte[]);
            int hLen, modBits, M1Size, i;
            TElHashFunction Hash1;
            byte[] bitHashBuf;
            TLInt SBM;
            bool Result = false;
            if (!TElHashFunction.IsAlgorithmSupported(HashAlgorithm, (TElCustomCryptoProvider)null))
                return Result;
            hLen = TElHashFunction.GetDigestSizeBits(HashAlgorithm, (TElCustomCryptoProvider)null) / 8;
            // HashValue must be exactly one digest of HashAlgorithm long.
            if (hLen != HashValueSize)
                return Result;
            SBMath.__Global.LCreate(out SBM);
            SBUtils.__Global.PointerToLInt(ref SBM, PublicModulus, PublicModulusStart, PublicModulusSize);
            modBits = (int)SBMath.__Global.LBitCount(SBM);
            SBMath.__Global.LDestroy(ref SBM);
            if (modBits == 0)
                return Result;
            modBits -= 1;
            M1Size = PublicModulusSize;
            h = new byte[M1Size];
            // h receives s^e mod n, and M1Size is updated to its length.
            if (!VerifyRSAVP1(Signature, SignatureStart, SignatureSize, PublicModulus, PublicModulusStart, PublicModulusSize, PublicExponent, PublicExponentStart, PublicExponentSize, ref h, 0, ref M1Size))
                return Result;
            // There must be room for the digest, the salt, the 01 byte and the trailer.
            if (M1Size < hLen + SaltSize + 2)
                return Result;
            if (h[(M1Size - 1)] != 0xbc)
                return Result;
            // Splits the encoding into maskedDB (the first M1Size - hLen - 1 bytes) and H (the
            // next hLen).
            M = new byte[M1Size - hLen - 1];
            Hash = new byte[hLen];
            SBUtils.__Global.Move(h, 0, M, 0, M1Size - hLen - 1);
            SBUtils.__Global.Move(h, M1Size - hLen - 1, Hash, 0, hLen);
            TempBuffer = MGF1(Hash, 0, hLen, M1Size - hLen - 1, HashAlgorithm);
            // The leftmost 8 * M1Size - modBits bits of maskedDB must be zero; 1 << 8 - i parses
            // as 1 << (8 - i). Example: M1Size 128 and modBits 1023 test one bit, 0x80.
            for (i = 1; i <= 8 * M1Size - modBits; i++)
                if ((M[0] & (1 << 8 - i)) != 0)
                    return Result;
            // DB = maskedDB XOR MGF1(H), and the same top bits are then cleared.
            for (i = 0; i <= M1Size - hLen - 2; i++)
                M[i] = (byte)(M[i] ^ TempBuffer[i]);
            for (i = 1; i <= 8 * M1Size - modBits; i++)
                M[0] = (byte)(M[0] & ~(1 << 8 - i));
            // DB must be zeros up to the 01 byte at M1Size - hLen - SaltSize - 2, with the salt
            // after it.
            for (i = 0; i <= M1Size - hLen - SaltSize - 3; i++)
                if (M[i] != 0)
                    return Result;
            if (M[M1Size - hLen - SaltSize - 2] != 1)
                return Result;
            SBUtils.__Global.SetLength(ref salt, SaltSize);
            // M' = eight zero bytes || HashValue || salt, which is hashed and compared with H.
            bitHashBuf = new byte[8 + hLen + SaltSize];
            SBUtils.__Global.Move(M, M1Size - hLen - SaltSize - 1, salt, 0, SaltSize);
            SBUtils.__Global.FillChar(bitHashBuf, 8, (byte)0, 0);
            SBUtils.__Global.Move(HashValue, HashValueStart, bitHashBuf, 8, hLen);
            if (SaltSize > 0)
                SBUtils.__Global.Move(salt, 0, bitHashBuf, 8 + hLen, SaltSize);
            Hash1 = new TElHashFunction(HashAlgorithm, (TElCustomCryptoProvider)null);
            Hash1.Update(bitHashBuf, 0, 8 + SaltSize + hLen);
            TempBuffer = Hash1.Finish();
            // Result turns true only when the recomputed digest equals H.
            if (SBUtils.__Global.CompareMem(Hash, 0, TempBuffer, 0, hLen))
                Result = true;
            return Result;
        }
        
        /// <summary>
        /// Raw RSA: InBuffer^Exponent mod Modulus written to OutBuffer at OutStartIndex. OutSize
        /// must be at least ModulusSize; otherwise it is set to ModulusSize and false returned.
        /// Past that check the method returns true unless an exception escapes.
        /// </summary>
        public static bool PerformExponentiation(byte[] Modulus, int ModulusStartIndex, int ModulusSize, byte[] Exponent, int ExponentStartIndex, int ExponentSize, byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex, ref int OutSize)
        {
            TLInt I, E, M, R;
            if (OutSize < ModulusSize)
            {
                OutSize = ModulusSize;
                return false;
            }
            SBMath.__Global.LCreate(out I);
            SBMath.__Global.LCreate(out E);
            SBMath.__Global.LCreate(out M);
            SBMath.__Global.LCreate(out R);
            try
            {
                SBUtils.__Global.PointerToLInt(ref I, InBuffer, InStartIndex, InSize);
                SBUtils.__Global.PointerToLInt(ref E, Exponent, ExponentStartIndex, ExponentSize);
                SBUtils.__Global.PointerToLInt(ref M, Modulus, ModulusStartIndex, ModulusSize);
                // The same routine serves public and private keys; which exponent is passed
                // decides the operation.
                SBMath.__Global.LMModPower(I, E, M, ref R, null, null, false);
                // LIntToPointer writes at OutStartIndex and sets OutSize.
                SBUtils.__Global.LIntToPointer(R, ref OutBuffer, OutStartIndex, ref OutSize);
			}
            finally
            {
	            SBMath.__Global.LDestroy(ref I);
	            SBMath.__Global.LDestroy(ref E);
	            SBMath.__Global.LDestroy(ref M);
	            SBMath.__Global.LDestroy(ref R);
            }
        	return true;
        }

        /// <summary>
        /// Private-key operation through the CRT with a nine-field blob: decodes all fields,
        /// computes InBuffer^E1 mod P and InBuffer^E2 mod Q, recombines them with U, and writes at
        /// most modulus-length bytes.
        /// </summary>
        public static bool PerformExponentiation(byte[] Blob, int BlobStartIndex, int BlobSize, byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex, ref int OutSize)
        {
            byte[] PublicModulus = default(byte[]), PublicExponent = default(byte[]), PrivateExponent = default(byte[]), P = default(byte[]), Q = default(byte[]), E1 = default(byte[]), E2 = default(byte[]), U = default(byte[]), M, Temp2;
            int PublicModulusSize, PublicExponentSize, PrivateExponentSize, PSize, QSize, E1Size, E2Size, USize, Len, TempLen;
            TLInt N, D, P1, Q1, E11, E21, U1, M1, M2, Msg, T, H;
            bool Result = false;
            PublicModulusSize = 0;
            PublicExponentSize = 0;
            PrivateExponentSize = 0;
            PSize = 0;
            QSize = 0;
            E1Size = 0;
            E2Size = 0;
            USize = 0;
            // First decode only learns the eight sizes, and each must be positive.
            DecodePrivateKey(SBUtils.__Global.CloneBuffer(Blob, BlobStartIndex, BlobSize), ref PublicModulus, ref PublicModulusSize, ref PublicExponent, ref PublicExponentSize, ref PrivateExponent, ref PrivateExponentSize, ref P, ref PSize, ref Q, ref QSize, ref E1, ref E1Size, ref E2, ref E2Size, ref U, ref USize);
            if (PublicModulusSize <= 0 || PublicExponentSize <= 0 || PrivateExponentSize <= 0 || PSize <= 0 || QSize <= 0 || E1Size <= 0 || E2Size <= 0 || USize <= 0)
                return Result;
            // OutSize is compared with the modulus field length, which may include a sign byte.
            if (OutSize < PublicModulusSize)
            {
                OutSize = PublicModulusSize;
                return Result;
            }
            SBUtils.__Global.SetLength(ref PublicModulus, PublicModulusSize);
            SBUtils.__Global.SetLength(ref PublicExponent, PublicExponentSize);
            SBUtils.__Global.SetLength(ref PrivateExponent, PrivateExponentSize);
            SBUtils.__Global.SetLength(ref P, PSize);
            SBUtils.__Global.SetLength(ref Q, QSize);
            SBUtils.__Global.SetLength(ref E1, E1Size);
            SBUtils.__Global.SetLength(ref E2, E2Size);
            SBUtils.__Global.SetLength(ref U, USize);
            if (DecodePrivateKey(SBUtils.__Global.CloneBuffer(Blob, BlobStartIndex, BlobSize), ref PublicModulus, ref PublicModulusSize, ref PublicExponent, ref PublicExponentSize, ref PrivateExponent, ref PrivateExponentSize, ref P, ref PSize, ref Q, ref QSize, ref E1, ref E1Size, ref E2, ref E2Size, ref U, ref USize))
            {
                SBMath.__Global.LCreate(out N);
                SBMath.__Global.LCreate(out D);
                SBMath.__Global.LCreate(out P1);
                SBMath.__Global.LCreate(out Q1);
                SBMath.__Global.LCreate(out E11);
                SBMath.__Global.LCreate(out E21);
                SBMath.__Global.LCreate(out U1);
                SBMath.__Global.LCreate(out M1);
                SBMath.__Global.LCreate(out M2);
                SBMath.__Global.LCreate(out Msg);
                SBMath.__Global.LCreate(out T);
                SBMath.__Global.LCreate(out H);
                M = SBUtils.__Global.CloneBuffer(PublicModulus, 0, PublicModulusSize);
                SBUtils.__Global.PointerToLInt(ref N, PublicModulus, PublicModulusSize);
                SBUtils.__Global.PointerToLInt(ref D, PrivateExponent, PrivateExponentSize);
                SBUtils.__Global.PointerToLInt(ref P1, P, PSize);
                SBUtils.__Global.PointerToLInt(ref Q1, Q, QSize);
                SBUtils.__Global.PointerToLInt(ref E11, E1, E1Size);
                SBUtils.__Global.PointerToLInt(ref E21, E2, E2Size);
                SBUtils.__Global.PointerToLInt(ref U1, U, USize);
                SBUtils.__Global.PointerToLInt(ref Msg, InBuffer, InStartIndex, InSize);
                SBMath.__Global.LMModPower(Msg, E11, P1, ref M1, null, null, false);
                SBMath.__Global.LMModPower(Msg, E21, Q1, ref M2, null, null, false);
                // Same non-negative (M1 - M2) mod P reduction as Sign(blob); see the worked
                // example there.
                if (SBMath.__Global.LGreater(M1, M2))
                    SBMath.__Global.LSub(M1, M2, ref H);
                else
                {
                    SBMath.__Global.LSub(M2, M1, ref T);
                    if (SBMath.__Global.LGreater(P1, T))
                        SBMath.__Global.LSub(P1, T, ref H);
                    else
                    {
                        SBMath.__Global.LModEx(T, P1, ref H);
                        SBMath.__Global.LSub(P1, H, ref T);
                        SBMath.__Global.LCopy(ref H, T);
                    }
                }

                // Result = M2 + ((H * U1) mod P1) * Q1; E21 is reused to hold the product with Q1.
                SBMath.__Global.LMult(H, U1, ref T);
                SBMath.__Global.LModEx(T, P1, ref H);
                SBMath.__Global.LMult(H, Q1, ref E21);
                SBMath.__Global.LAdd(M2, E21, ref T);
                TempLen = T.Length * 4;
                Temp2 = new byte[TempLen];
                SBUtils.__Global.LIntToPointer(T, ref Temp2, ref TempLen);
                SBMath.__Global.LDestroy(ref N);
                SBMath.__Global.LDestroy(ref D);
                SBMath.__Global.LDestroy(ref P1);
                SBMath.__Global.LDestroy(ref Q1);
                SBMath.__Global.LDestroy(ref E11);
                SBMath.__Global.LDestroy(ref E21);
                SBMath.__Global.LDestroy(ref U1);
                SBMath.__Global.LDestroy(ref M1);
                SBMath.__Global.LDestroy(ref M2);
                SBMath.__Global.LDestroy(ref Msg);
                SBMath.__Global.LDestroy(ref T);
                SBMath.__Global.LDestroy(ref H);
                SBUtils.__Global.SetLength(ref Temp2, TempLen);
                Len = (M == null ? 0 : M.Length);
                // Longer than the modulus field: keep the low Len bytes.
                if (TempLen > Len)
                {
                    SBUtils.__Global.Move(Temp2, TempLen - Len, Temp2, 0, Len);
                    SBUtils.__Global.SetLength(ref Temp2, Len);
                }
                // OutSize becomes the smaller of the result length and the modulus field length,
                // and that many bytes are copied to OutBuffer at OutStartIndex.
                OutSize = (int)SBUtils.__Global.Min((long)(Temp2 == null ? 0 : Temp2.Length), (long)Len);
                SBUtils.__Global.Move(Temp2, 0, OutBuffer, OutStartIndex, OutSize);
                Result = true;
            }
            return Result;
        }

        /// <summary>
        /// Single zero byte used as the version INTEGER content by the blob-building Generate
        /// overload.
        /// </summary>
        private static readonly byte[] hl = new byte[]{0};
        
        /// <summary>
        /// Mask generation: hashes InBuffer[StartIndex .. StartIndex + Count) followed by a
        /// four-byte big-endian counter starting at 0, appending digests until Needed bytes are
        /// reached, then truncates. Returns an empty buffer when HashAlg is unknown or Needed is 0.
        /// </summary>
        internal static byte[] MGF1(byte[] InBuffer, int StartIndex, int Count, int Needed, int HashAlg)
        {
            int HashLen, i;
            byte[] Counter, T, T2;
            TElHashFunction Hash;
            T = SBUtils.__Global.EmptyBuffer;
            T2 = SBUtils.__Global.EmptyBuffer;
            HashLen = TElHashFunction.GetDigestSizeBits(HashAlg, (TElCustomCryptoProvider)null);
            if (HashLen == -1 || Needed == 0)
                return T;
            HashLen = HashLen >> 3;
            // Counter holds the seed followed by four counter bytes that are rewritten each round.
            Counter = new byte[Count + 4];
            SBUtils.__Global.Move(InBuffer, StartIndex, Counter, 0, Count);
            i = 0;
            Hash = new TElHashFunction(HashAlg, (TElCustomCryptoProvider)null);
            while ((T == null ? 0 : T.Length) < Needed)
            {
                // Counter i in big-endian order: i = 1 gives 00 00 00 01.
                Counter[Count] = (byte)(i >> 24);
                Counter[Count + 1] = (byte)((i >> 16) & 255);
                Counter[Count + 2] = (byte)((i >> 8) & 255);
                Counter[Count + 3] = (byte)(i & 255);
                // Reset lets one hash object serve every round.
                Hash.Reset();
                Hash.Update(Counter, 0, Count + 4);
                T2 = Hash.Finish();
                var Len = (T == null ? 0 : T.Length);
                SBUtils.__Global.SetLength(ref T, Len + HashLen);
                SBUtils.__Global.Move(T2, 0, T, Len, HashLen);
                i++;
            }
            object FreeObj = Hash;
            SBUtils.__Global.FreeAndNil(ref FreeObj);
            Hash = FreeObj as TElHashFunction;
            // Truncates the last block. Example: Needed 107 with 20-byte digests takes 6 rounds
            // (120 bytes) and keeps 107.
            SBUtils.__Global.SetLength(ref T, Needed);
            return T;
        }
        
        /// <summary>
        /// Raises the encoded message to D modulo N and writes exactly ceil(bits of N / 8) bytes.
        /// The message must be numerically smaller than N; otherwise false is returned and
        /// Signature is left untouched.
        /// </summary>
        internal static bool SignRSASP1(byte[] EMessage, int EMessageSize, byte[] N, int NSize, byte[] E, int ESize, byte[] D, int DSize, ref byte[] Signature, int SignatureStart, ref int SignatureSize)
        {
            byte[] Temp;
            int ModLen, TempLen;
            TLInt SBN, SBRet, Msg, SBE;
            bool Result = false;
            SBMath.__Global.LCreate(out SBN);
            SBUtils.__Global.PointerToLInt(ref SBN, N, NSize);
            // Example: a 1024-bit N gives ModLen 128, a 1025-bit one 129.
            ModLen = (int)((SBMath.__Global.LBitCount(SBN) + 7) / 8);
            if (SignatureSize < ModLen)
            {
                SignatureSize = ModLen;
                SBMath.__Global.LDestroy(ref SBN);
                return Result;
            }
            SBMath.__Global.LCreate(out SBE);
            SBMath.__Global.LCreate(out Msg);
            SBMath.__Global.LCreate(out SBRet);
            try
            {
                SBUtils.__Global.PointerToLInt(ref Msg, EMessage, EMessageSize);
                // LGreater(SBN, Msg) enforces Msg < N.
                if (SBMath.__Global.LGreater(SBN, Msg))
                {
                    SBUtils.__Global.PointerToLInt(ref SBE, D, DSize);
                    SBMath.__Global.LMModPower(Msg, SBE, SBN, ref SBRet, null, null, false);
                    Temp = new byte[SBRet.Length * 4];
                    TempLen = (Temp == null ? 0 : Temp.Length);
                    SBUtils.__Global.LIntToPointer(SBRet, ref Temp, ref TempLen);
                    // Takes the last ModLen bytes of the converted value, its low-order end.
                    SBUtils.__Global.Move(Temp, TempLen - ModLen, Signature, SignatureStart, ModLen);
                    SignatureSize = ModLen;
                    Result = true;
                }
            }
            finally
            {
                SBMath.__Global.LDestroy(ref SBN);
                SBMath.__Global.LDestroy(ref SBE);
                SBMath.__Global.LDestroy(ref Msg);
                SBMath.__Global.LDestroy(ref SBRet);
            }
            return Result;
        }
        
        /// <summary>
        /// Public-key step for PSS: the buffer is checked against the full PublicModulusSize, then
        /// PerformExponentiation computes Signature^e mod n into EMessage.
        /// </summary>
        internal static bool VerifyRSAVP1(byte[] Signature, int SignatureStart, int SignatureSize, byte[] PublicModulus, int PublicModulusStart, int PublicModulusSize,
            byte[] PublicExponent, int PublicExponentStart, int PublicExponentSize, ref byte[] EMessage, int EMessageStart, ref int EMessageSize)
        {
            bool Result = false;
            if (EMessageSize < PublicModulusSize)
            {
                EMessageSize = PublicModulusSize;
                return Result;
            }
            Result = PerformExponentiation(PublicModulus, PublicModulusStart, PublicModulusSize, PublicExponent, PublicExponentStart, PublicExponentSize, Signature, SignatureStart, SignatureSize, EMessage, EMessageStart, ref EMessageSize);
            return Result;
        }
        
        /// <summary>
        /// PSS encoding with a new random salt: H = Hash(eight zero bytes || HashValue || salt), DB
        /// = zeros || 01 || salt, maskedDB = DB XOR MGF1(H), and EMessage = maskedDB || H || 0xBC,
        /// all in ceil(mBits / 8) bytes with the unused top bits cleared.
        /// </summary>
        internal static bool EncodePSS(byte[] HashValue, int HashValueStart, int HashValueLen, int HashAlgorithm, int SaltLen, int mBits, ref byte[] EMessage, int EMessageStart, ref int EMessageLen)
        {
            int i, Len, hLen;
            byte[] DMsg, Pad, Pad2, H, salt;
            TElHashFunction Hash;
            bool Result = false;
            if (!TElHashFunction.IsAlgorithmSupported(HashAlgorithm, (TElCustomCryptoProvider)null))
                return Result;
            salt = new byte[SaltLen];
            // SaltLen 0 leaves an empty salt and skips the generator.
            if (SaltLen > 0)
                SBUtils.__Global.SBRndGenerate(ref salt, SaltLen);
            Len = (mBits + 7) / 8;
            if (Len > EMessageLen)
            {
                EMessageLen = Len;
                return Result;
            }
            // There must be room for the hash, the salt, the 01 byte and the trailer.
            if (HashValueLen + SaltLen + 2 > Len)
                return Result;
            DMsg = new byte[8 + SaltLen + HashValueLen];
            SBUtils.__Global.FillChar(DMsg, 8, (byte)0, 0);
            SBUtils.__Global.Move(HashValue, HashValueStart, DMsg, 8, HashValueLen);
            if (SaltLen > 0)
                SBUtils.__Global.Move(salt, 0, DMsg, 8 + HashValueLen, SaltLen);
            hLen = TElHashFunction.GetDigestSizeBits(HashAlgorithm, (TElCustomCryptoProvider)null) / 8;
            Hash = new TElHashFunction(HashAlgorithm, (TElCustomCryptoProvider)null);
            Hash.Update(DMsg, 0, (DMsg == null ? 0 : DMsg.Length));
            H = Hash.Finish();
            // Pad is DB, Len - hLen - 1 bytes. Example: Len 128, hLen 32, SaltLen 32 give 95 bytes
            // with zeros at 0..61, 01 at 62 and the salt at 63..94.
            Pad = new byte[Len - hLen - 1];
            SBUtils.__Global.FillChar(Pad, Len - SaltLen - hLen - 2, (byte)0, 0);
            Pad[Len - SaltLen - hLen - 2] = 1;
            SBUtils.__Global.Move(salt, 0, Pad, Len - SaltLen - hLen - 1, SaltLen);
            Pad2 = MGF1(H, 0, (H == null ? 0 : H.Length), Len - hLen - 1, HashAlgorithm);
            for (i = 0; i <= Len - hLen - 2; i++)
                Pad[i] = (byte)(Pad[i] ^ Pad2[i]);
            // Clears the top 8 * Len - mBits bits so the encoding stays below the modulus.
            // Example: Len 128 and mBits 1023 clear only 0x80.
            for (i = 1; i <= 8 * Len - mBits; i++)
                Pad[0] = (byte)(Pad[0] & ~(1 << 8 - i));
            SBUtils.__Global.Move(Pad, 0, EMessage, 0, Len - hLen - 1);
            SBUtils.__Global.Move(H, 0, EMessage, Len - hLen - 1, hLen);
            // 0xBC is the trailer byte VerifyPSS checks.
            EMessage[Len - 1] = 0xbc;
            return true;
        }
        
        /// <summary>
        /// Prepares INTEGER content: an empty or null buffer becomes one zero byte, a buffer whose
        /// first byte has the top bit set gets a leading zero, and any other buffer is copied
        /// unchanged. Example: 80 01 becomes 00 80 01.
        /// </summary>
        internal static byte[] FormatIntegerValue(byte[] Buffer)
        {
            int Len;
            byte[] Result = default(byte[]);
            Len = (Buffer == null ? 0 : Buffer.Length);
            if (Len == 0)
                Result = SBUtils.__Global.BytesOfString("\0");
            else if ((Buffer[0] & 128) > 0)
            {
                SBUtils.__Global.SetLength(ref Result, Len + 1);
                SBUtils.__Global.Move(Buffer, 0, Result, 1, Len);
                Result[0] = 0;
            }
            else
            {
                SBUtils.__Global.SetLength(ref Result, Len);
                SBUtils.__Global.Move(Buffer, 0, Result, 0, Len);
            }

            return Result;
        }
    }
}
