/*
 * Reads and writes the PKCS#8 encrypted private key structure: a SEQUENCE holding an algorithm
 * identifier and an OCTET STRING of encrypted bytes. Load methods return integer error codes from
 * the constants here, with 0 meaning success, and RaisePKCS8Error turns such a code into an
 * EElPKCS8Error exception. Buffer and stream loads parse the bytes into an ASN.1 tree, require
 * exactly one top-level SEQUENCE and pass it to LoadFromTag. Saves build the tree with SaveToTag
 * and serialise it with a size probe followed by a real write. No decryption happens here; the
 * fields only carry the stored values.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

using SBConstants;
using SBUtils;
using SBHashFunction;
using SBRDN;
using SBASN1Tree;
using SBBlowfish;
using SBAES;
using SBRC2;
using SBRIPEMD;
using SBDES;
using SBCryptoProv;
using SBPKCS7Utils;
using SBASN1;
using SBCustomCertStorage;
using SBPublicKeyCrypto;
using SBX509;
using SBStrUtils;
using SBSHA2;

namespace SBPKCS8
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class __Global
    {
        /// <summary>
        /// Error codes returned by the load methods; the nonzero ones run consecutively upward from
        /// SB_PKCS8_ERROR_INVALID_ASN_DATA.
        /// </summary>
        public const int SB_PKCS8_ERROR_OK = 0;
        public const int SB_PKCS8_ERROR_INVALID_ASN_DATA = 8961;
        public const int SB_PKCS8_ERROR_INVALID_FORMAT = 8961 + 1;
        public const int SB_PKCS8_ERROR_UNSUPPORTED_ALGORITHM = 8961 + 2;
        public const int SB_PKCS8_ERROR_INVALID_PASSWORD = 8961 + 3;
        public const int SB_PKCS8_ERROR_INVALID_VERSION = 8961 + 4;
        public const int SB_PKCS8_ERROR_INVALID_PARAMETER = 8961 + 5;
        public const int SB_PKCS8_ERROR_UNKNOWN = 8961 + 6;
        public const int SB_PKCS8_ERROR_BUFFER_TOO_SMALL = 8961 + 7;
        public const int SB_PKCS8_ERROR_NO_PRIVATE_KEY = 8961 + 8;

        // This function is used to raise PKCS8 errors.
        public static void RaisePKCS8Error(int ErrorCode)
        {
            // A zero code returns without throwing, and each named code gets a fixed message. Any
            // other value, SB_PKCS8_ERROR_NO_PRIVATE_KEY included, falls to default and is
            // reported with its number.
            switch (ErrorCode) {
                case SBPKCS8.__Global.SB_PKCS8_ERROR_OK: {
                    
                } break;
                case SB_PKCS8_ERROR_INVALID_ASN_DATA: {
                    throw new EElPKCS8Error("Invalid ASN.1 sequence");
                }
                case SB_PKCS8_ERROR_INVALID_VERSION: {
                    throw new EElPKCS8Error("Invalid version");
                }
                case SB_PKCS8_ERROR_INVALID_PASSWORD: {
                    throw new EElPKCS8Error("Invalid password");
                }
                case SB_PKCS8_ERROR_BUFFER_TOO_SMALL: {
                    throw new EElPKCS8Error("Buffer too small");
                }
                case SB_PKCS8_ERROR_UNSUPPORTED_ALGORITHM: {
                    throw new EElPKCS8Error("Unsupported algorithm");
                }
                case SB_PKCS8_ERROR_INVALID_FORMAT: {
                    throw new EElPKCS8Error("Invalid format");
                }
                case SB_PKCS8_ERROR_INVALID_PARAMETER: {
                    throw new EElPKCS8Error("Invalid internal parameters");
                }
                case SB_PKCS8_ERROR_UNKNOWN: {
                    throw new EElPKCS8Error("Unknown error");
                }
                default: {
                    throw new EElPKCS8Error("PKCS8 error#" + ErrorCode.ToString());
                }
            }
        }
    }


    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class Unit : __Global
    {
    }


    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElPKCS8EncryptedPrivateKeyInfo
    {
        protected internal byte[] FEncryptionAlgorithm;
        protected internal byte[] FEncryptionAlgorithmParams;
        protected internal byte[] FEncryptedData;

        /// <summary>
        /// Parses Count bytes starting at StartIndex. Data that is not valid ASN.1 gives
        /// SB_PKCS8_ERROR_INVALID_ASN_DATA. Anything other than exactly one top-level constrained
        /// SEQUENCE (48) gives SB_PKCS8_ERROR_INVALID_FORMAT.
        /// </summary>
        public int LoadFromBuffer(byte[] Buffer, int StartIndex, int Count)
        {
            TElPKCS8EncryptedPrivateKeyInfo Self = this;
            int result;
            SBASN1Tree.TElASN1ConstrainedTag tag;
            SBASN1Tree.TElASN1ConstrainedTag Seq;

            SBUtils.__Global.CheckLicenseKey();

            tag = new SBASN1Tree.TElASN1ConstrainedTag();
            if (!tag.LoadFromBuffer(Buffer, StartIndex, Count))
            {
                result = SBPKCS8.__Global.SB_PKCS8_ERROR_INVALID_ASN_DATA;
                return result;
            }
            result = SBPKCS8.__Global.SB_PKCS8_ERROR_INVALID_FORMAT;
            if (tag.Count != 1)
                return result;
            if (!tag.GetField(0).IsConstrained || (tag.GetField(0).TagId != 48))
                return result;
            Seq = tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
            return Self.LoadFromTag(Seq);
        }

        /// <summary>
        /// Returns false without writing when Count is smaller than the encoding. In every case
        /// Count is set to the encoded size, so a caller can retry with that size. For example,
        /// Count 10 with a 120-byte encoding returns false and leaves Count at 120.
        /// </summary>
        public bool SaveToBuffer(byte[] Buffer, int StartIndex, ref int Count)
        {
            TElPKCS8EncryptedPrivateKeyInfo Self = this;
            bool result;
            SBASN1Tree.TElASN1ConstrainedTag tag;
            byte[] Buf;
            int BufSize;

            SBUtils.__Global.CheckLicenseKey();

            tag = new SBASN1Tree.TElASN1ConstrainedTag();
            Self.SaveToTag(tag);
            Buf = null;
            BufSize = 0;
            // This first save starts with a null buffer and size 0 and serves only to learn
            // BufSize.
            tag.SaveToBuffer(ref Buf, ref BufSize);
            if (BufSize > Count)
                result = false;
            else {
                SBUtils.__Global.SetLength(ref Buf, BufSize);
                tag.SaveToBuffer(ref Buf, ref BufSize);
                SBUtils.__Global.Move(Buf, 0, Buffer, StartIndex, BufSize);
                result = true;
            }
            Count = BufSize;
            return result;
        }

        /// <summary>
        /// Count 0 means the stream's full Length, not the bytes left from the current position. A
        /// zero count gives SB_PKCS8_ERROR_INVALID_FORMAT without parsing.
        /// </summary>
        public int LoadFromStream(System.IO.Stream Stream, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Count)
        {
            TElPKCS8EncryptedPrivateKeyInfo Self = this;
            byte[] buf;

            if (Count == 0)
                Count = (int)Stream.Length;
            buf = null;
            try
            {
                SBUtils.__Global.SetLength(ref buf, Count);
                if (Count > 0)
                {
                    // Reads until Count bytes arrive or the stream ends; only the bytes read are
                    // parsed.
                    int total = 0, n;
                    while ((total < Count) && ((n = Stream.Read(buf, total, Count - total)) > 0))
                        total += n;
                    return Self.LoadFromBuffer(buf, 0, total);
                }
                else
                    return SBPKCS8.__Global.SB_PKCS8_ERROR_INVALID_FORMAT;
            }
            finally
            {
                buf = null;
            }
        }

        public bool SaveToStream(System.IO.Stream Stream)
        {
            TElPKCS8EncryptedPrivateKeyInfo Self = this;
            bool result;
            byte[] Buf;
            int x = 0;

            Buf = null;
            // Probe call: with a null buffer and x = 0, SaveToBuffer returns false and sets x to
            // the needed size, which then sizes Buf for the real write.
            Self.SaveToBuffer(Buf, 0, ref x);
            SBUtils.__Global.SetLength(ref Buf, x);
            result = Self.SaveToBuffer(Buf, 0, ref x);
            if (!result)
            {
                return result;
            }
            Stream.Write(Buf, 0, x);
            return result;
        }

        /// <summary>
        /// Accepts exactly two fields: a constrained SEQUENCE (48) for the algorithm identifier and
        /// a primitive OCTET STRING (4); anything else gives SB_PKCS8_ERROR_INVALID_FORMAT. A
        /// nonzero result from parsing the algorithm identifier is returned unchanged and leaves
        /// FEncryptedData as it was.
        /// </summary>
        public int LoadFromTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            int result;

            result = SBPKCS8.__Global.SB_PKCS8_ERROR_INVALID_FORMAT;
            if ((Tag.Count != 2) || !Tag.GetField(0).IsConstrained || Tag.GetField(1).IsConstrained || (Tag.GetField(0).TagId != 48) || 
				(Tag.GetField(1).TagId != 4))
                return result;
            result = SBPKCS7.__Global.ProcessAlgorithmIdentifier(Tag.GetField(0), ref FEncryptionAlgorithm, ref FEncryptionAlgorithmParams, false);
            if (result != SBPKCS8.__Global.SB_PKCS8_ERROR_OK)
                return result;
            FEncryptedData = (Tag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
            return SBPKCS8.__Global.SB_PKCS8_ERROR_OK;
        }

        /// <summary>
        /// Sets Tag to a SEQUENCE and appends the algorithm identifier and the encrypted bytes as
        /// an OCTET STRING; it returns true unconditionally.
        /// </summary>
        public bool SaveToTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            SBASN1Tree.TElASN1SimpleTag dataTag;
            SBASN1Tree.TElASN1ConstrainedTag algTag;

            Tag.TagId = 48;
            algTag = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
            SBPKCS7.__Global.SaveAlgorithmIdentifier(algTag, FEncryptionAlgorithm, FEncryptionAlgorithmParams, 0, true);
            dataTag = Tag.GetField(Tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
            dataTag.TagId = 4;
            dataTag.Content = FEncryptedData;
            return true;
        }

        public byte[] EncryptionAlgorithm
        {
            get {
                return FEncryptionAlgorithm;
            }
            set {
                FEncryptionAlgorithm = value;
            }
        }

        public byte[] EncryptionAlgorithmParams
        {
            get {
                return FEncryptionAlgorithmParams;
            }
            set {
                FEncryptionAlgorithmParams = value;
            }
        }

        public byte[] EncryptedData
        {
            get {
                return FEncryptedData;
            }
            set {
                FEncryptedData = value;
            }
        }
    }
}
