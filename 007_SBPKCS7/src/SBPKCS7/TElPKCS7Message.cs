/*
 * Parses and builds PKCS#7/CMS ContentInfo messages over an ASN.1 tag tree held in FMessage.
 * Loading fills that tree from a buffer or a stream. ProcessMessage then picks the content type
 * from the outer OID, or from the preset ContentType when NoOuterContentInfo is set, and hands the
 * inner tag to one Process* method. That method checks field tags and counts, fills the matching
 * content object or FData, and returns 0 or an SB_ERROR_* code. Saving runs the other way:
 * SaveMessage clears FMessage and rebuilds it from the content objects through the Save* methods
 * before the tree is serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using SBUtils;
using SBX509;
using SBCRL;
using SBCRLStorage;
using SBCustomCertStorage;
using SBASN1Tree;
using SBPKCS7Utils;

namespace SBPKCS7
{
    /// <summary>
    /// Holds one message and its seven content-type objects. One instance can be loaded and saved
    /// repeatedly. Clear and Reset reset only FData, FCustomContentType and, for Reset, the tree;
    /// they do not reset the content objects.
    /// </summary>
    public class TElPKCS7Message : IDisposable
    {
        /// <summary>
        /// Universal ASN.1 identifier bytes as they appear in TagId. SEQUENCE and SET include the
        /// constructed bit 0x20, while the other three are primitive. Context-specific tags such as
        /// 0xA0 (constructed [0]) and 0x80 (primitive [0]) are written inline further down.
        /// </summary>
        private const byte SB_ASN1_INTEGER = 0x02;
        private const byte SB_ASN1_OCTETSTRING = 0x04;
        private const byte SB_ASN1_OBJECT_ID = 0x06;
        private const byte SB_ASN1_SEQUENCE = 0x30;
        private const byte SB_ASN1_SET = 0x31;

        /// <summary>
        /// Result codes returned by the Process* and Load* methods, where 0 means success. Both
        /// load-failure codes share 7681, so a caller cannot tell a buffer failure from a stream
        /// failure by the code alone.
        /// </summary>
        private const int SB_ERROR_CANNOT_LOAD_PKCS7_BUFFER = 7681;
        private const int SB_ERROR_CANNOT_LOAD_PKCS7_STREAM = 7681;
        private const int SB_ERROR_PKCS7_MESSAGE_TOO_SHORT = 7682;
        private const int SB_ERROR_INVALID_PKCS7_FORMAT = 7683;
        private const int SB_ERROR_PKCS7_UNKNOWN_CONTENT_TYPE = 7684;
        private const int SB_ERROR_PKCS7_INVALID_DATA_TAG = 7685;
        private const int SB_ERROR_INVALID_PKCS7_ENVELOPED_DATA = 7686;
        private const int SB_ERROR_INVALID_PKCS7_ENVELOPED_DATA_VERSION = 7687;
        private const int SB_ERROR_INVALID_PKCS7_ENCRYPTED_CONTENT = 7688;
        private const int SB_ERROR_INVALID_PKCS7_RECIPIENT_INFOS = 7689;
        private const int SB_ERROR_INVALID_PKCS7_RECIPIENT_INFO = 7690;
        private const int SB_ERROR_INVALID_PKCS7_RECIPIENT_INFO_VERSION = 7691;
        private const int SB_ERROR_INVALID_PKCS7_ENCRYPTED_KEY = 7692;
        private const int SB_ERROR_INVALID_PKCS7_SIGNED_DATA = 7695;
        private const int SB_ERROR_INVALID_PKCS7_SIGNED_DATA_VERSION = 7696;
        private const int SB_ERROR_INVALID_PKCS7_SIGNER_INFO = 7697;
        private const int SB_ERROR_INTERNAL_ERROR = 7700;
        private const int SB_ERROR_INVALID_PKCS7_DIGESTED_DATA = 7702;
        private const int SB_ERROR_INVALID_PKCS7_VERSION = 7703;
        private const int SB_ERROR_INVALID_PKCS7_ENCRYPTED_DATA = 7704;
        private const int SB_ERROR_INVALID_PKCS7_ENCRYPTED_DATA_VERSION = 7705;
        private const int SB_ERROR_INVALID_PKCS7_SIGNED_AND_ENVELOPED_DATA = 7706;
        private const int SB_ERROR_INVALID_PKCS7_SIGNED_AND_ENVELOPED_DATA_VERSION = 7707;
        private const int SB_ERROR_INVALID_AUTHENTICATED_DATA = 7708;
        private const int SB_ERROR_INVALID_PKCS7_AUTHENTICATED_DATA_VERSION = 7709;
        private const int SB_ERROR_INVALID_PKCS7_COMPRESSED_DATA = 7710;
        private const int SB_ERROR_INVALID_PKCS7_COMPRESSED_DATA_CONTENT = 7711;

        /// <summary>
        /// Applied only in LoadFromStream, through the tree's MaxSimpleTagLength; LoadFromBuffer
        /// does not set it.
        /// </summary>
        private const int MaxPKCS7BufferSize = 8192;

        /// <summary>
        /// ASN.1 tree for the whole message. LoadFromBuffer and LoadFromStream parse into it, and
        /// SaveMessage clears and rebuilds it before every save, so a parsed tree does not survive
        /// a save.
        /// </summary>
        private TElASN1ConstrainedTag FMessage;
        /// <summary>
        /// Chooses the parse branch when there is no outer ContentInfo and the Save* branch in
        /// SaveMessage. ProcessMessage overwrites it with the detected type.
        /// </summary>
        private TSBPKCS7ContentType FContentType;
        /// <summary>
        /// Raw content for ctData and ctUnknown messages. For constructed unknown content it holds
        /// the bytes produced by the tag's SaveToBuffer rather than only its content.
        /// </summary>
        private byte[] FData;
        /// <summary>
        /// Read only by SaveSignedData. When set, non-empty signed content goes straight into a
        /// primitive [0] tag instead of a [0] wrapping an OCTET STRING.
        /// </summary>
        private bool FUseImplicitContent;
        /// <summary>
        /// Selects indefinite-length encoding for constructed nodes on save. It defaults to true,
        /// and ProcessSignedData overwrites it with the parsed SignedData's own setting.
        /// </summary>
        private bool FUseUndefSize;
        private TElPKCS7EnvelopedData FEnvelopedData;
        private TElPKCS7CompressedData FCompressedData;
        private TElPKCS7SignedData FSignedData;
        private TElPKCS7DigestedData FDigestedData;
        private TElPKCS7EncryptedData FEncryptedData;
        private TElPKCS7SignedAndEnvelopedData FSignedAndEnvelopedData;
        private TElPKCS7AuthenticatedData FAuthenticatedData;
        /// <summary>
        /// Read only by ProcessMessage. When set, the first tag in the tree is taken as the content
        /// itself and FContentType decides how to parse it. SaveMessage still always writes the
        /// outer ContentInfo.
        /// </summary>
        private bool FNoOuterContentInfo;
        /// <summary>
        /// When true, an unrecognised content-type OID is accepted as ctUnknown instead of failing
        /// with SB_ERROR_PKCS7_UNKNOWN_CONTENT_TYPE.
        /// </summary>
        private bool FAllowUnknownContentTypes;
        /// <summary>
        /// OID bytes of an unknown content type, kept from parsing and written back by SaveMessage.
        /// Clear resets it to the empty buffer.
        /// </summary>
        private byte[] FCustomContentType;
        /// <summary>
        /// Guards Dispose so that a second call does nothing.
        /// </summary>
        private bool FDisposed;

        /// <summary>
        /// Walks ContentInfo ::= SEQUENCE { contentType OID, [0] content OPTIONAL } and dispatches
        /// on the OID. With an outer ContentInfo, ContentTag ends as the first child inside [0], or
        /// null when [0] is absent. ProcessData and ProcessUnknownData accept null; the structured
        /// parsers fail on it. Without an outer ContentInfo, ContentTypeTag is null and the current
        /// FContentType selects the branch.
        /// </summary>
        protected internal int ProcessMessage()
        {
            TElASN1CustomTag OuterInfoTag, ContentTypeTag, ContentTag;
            int Result;

            // An empty tree is reported as too short before any field is read.
            if ( FMessage.Count < 1)
            {
               Result = SB_ERROR_PKCS7_MESSAGE_TOO_SHORT;
               return Result;
            }
            if (FNoOuterContentInfo)
            {
                // The first top-level tag is used as the bare content; there is no OID to read in
                // this mode.
                ContentTag = (TElASN1CustomTag)(FMessage.GetField(0));
                ContentTypeTag = null;
            }
            else
            {
                OuterInfoTag = (TElASN1CustomTag)(FMessage.GetField(0));
                // The outer ContentInfo must be a constructed SEQUENCE holding at least the
                // content-type field.
                if (!OuterInfoTag.CheckType(0x30, true))
                {
                    Result = SB_ERROR_INVALID_PKCS7_FORMAT;
                    return Result;
                }
                if (((TElASN1ConstrainedTag)(OuterInfoTag)).Count < 1)
                {
                    Result = SB_ERROR_INVALID_PKCS7_FORMAT;
                    return Result;
                }
                ContentTypeTag = ((TElASN1ConstrainedTag)(OuterInfoTag)).GetField(0);
                // contentType must be a primitive OBJECT IDENTIFIER.
                if (ContentTypeTag.IsConstrained || (ContentTypeTag.TagId != SB_ASN1_OBJECT_ID))
                {
                    Result = SB_ERROR_INVALID_PKCS7_FORMAT;
                    return Result;
                }
                // Only the optional field at index 1 is looked at, and any later fields are
                // ignored. That [0] must be constructed and non-empty, and its first child is the
                // content passed on.
                if (((TElASN1ConstrainedTag)(OuterInfoTag)).Count >= 2)
                {
                    ContentTag = ((TElASN1ConstrainedTag)(OuterInfoTag)).GetField(1);
                    if (!ContentTag.IsConstrained)
                    {
                        Result = SB_ERROR_INVALID_PKCS7_FORMAT;
                        return Result;
                    }
                    if (((TElASN1ConstrainedTag)(ContentTag)).Count < 1)
                    {
                        Result = SB_ERROR_INVALID_PKCS7_FORMAT;
                        return Result;
                    }
                    ContentTag = ((TElASN1ConstrainedTag)(ContentTag)).GetField(0);

                }
                else
                    ContentTag = null;
            }

            // Left empty when there is no outer ContentInfo. In that case every branch below is
            // decided by FContentType alone, because each OID test also requires ContentTypeTag.
            byte[] ContentTypeOID = null;
            if (ContentTypeTag != null)
            {
                ContentTypeOID = ((TElASN1SimpleTag)(ContentTypeTag)).Content;
            }
            else
                SBUtils.__Global.SetLength(ref ContentTypeOID, 0);


            // Each branch matches either on the parsed OID or, without an outer ContentInfo, on
            // the preset FContentType. It records the type before parsing, so ContentType shows
            // the detected type even when parsing then fails. For example, an OID equal to
            // SB_OID_PKCS7_SIGNED_DATA sets ctSignedData and calls ProcessSignedData.
            if ((ContentTypeTag != null && SBUtils.__Global.CompareContent(ContentTypeOID, __Global.SB_OID_PKCS7_DATA)) ||
                (ContentTypeTag == null && FContentType == TSBPKCS7ContentType.ctData))
            {
                FContentType = TSBPKCS7ContentType.ctData;
                Result = ProcessData(ContentTag);
            }
            else if ((ContentTypeTag != null && SBUtils.__Global.CompareContent(ContentTypeOID, __Global.SB_OID_PKCS7_SIGNED_DATA)) ||
                (ContentTypeTag == null && FContentType == TSBPKCS7ContentType.ctSignedData))
            {
                FContentType = TSBPKCS7ContentType.ctSignedData;
                Result = ProcessSignedData(ContentTag); 
            }
            else if ((ContentTypeTag != null && SBUtils.__Global.CompareContent(ContentTypeOID, __Global.SB_OID_PKCS7_ENVELOPED_DATA)) ||
                (ContentTypeTag == null && FContentType == TSBPKCS7ContentType.ctEnvelopedData))
            {
                FContentType = TSBPKCS7ContentType.ctEnvelopedData;
                Result = ProcessEnvelopedData(ContentTag); 
            }
            else if ((ContentTypeTag != null && SBUtils.__Global.CompareContent(ContentTypeOID, __Global.SB_OID_PKCS7_COMPRESSED_DATA)) ||
                (ContentTypeTag == null && FContentType == TSBPKCS7ContentType.ctCompressedData))
            {
                FContentType = TSBPKCS7ContentType.ctCompressedData;
                Result = ProcessCompressedData(ContentTag); 
            }
            else if ((ContentTypeTag != null && SBUtils.__Global.CompareContent(ContentTypeOID, __Global.SB_OID_PKCS7_SIGNED_AND_ENVELOPED_DATA)) ||
                (ContentTypeTag == null && FContentType == TSBPKCS7ContentType.ctSignedAndEnvelopedData))
            {
                FContentType = TSBPKCS7ContentType.ctSignedAndEnvelopedData;
                Result = ProcessSignedEnvelopedData(ContentTag); 
            }
            else if ((ContentTypeTag != null && SBUtils.__Global.CompareContent(ContentTypeOID, __Global.SB_OID_PKCS7_DIGESTED_DATA)) ||
                (ContentTypeTag == null && FContentType == TSBPKCS7ContentType.ctDigestedData))
            {
                FContentType = TSBPKCS7ContentType.ctDigestedData;
                Result = ProcessDigestData(ContentTag); 
            }
            else if ((ContentTypeTag != null && SBUtils.__Global.CompareContent(ContentTypeOID, __Global.SB_OID_PKCS7_ENCRYPTED_DATA)) ||
                (ContentTypeTag == null && FContentType == TSBPKCS7ContentType.ctEncryptedData))
            {
                FContentType = TSBPKCS7ContentType.ctEncryptedData;
                Result = ProcessEncryptedData(ContentTag); 
            }
            else if ((ContentTypeTag != null && SBUtils.__Global.CompareContent(ContentTypeOID, __Global.SB_OID_PKCS7_AUTHENTICATED_DATA)) ||
                (ContentTypeTag == null && FContentType == TSBPKCS7ContentType.ctAuthenticatedData))
            {
                FContentType = TSBPKCS7ContentType.ctAuthenticatedData;
                Result = ProcessAuthenticatedData(ContentTag); 
            }
            else if (FAllowUnknownContentTypes)
            {
                // Fallback for any OID not matched above, and for a preset ctUnknown when there is
                // no outer ContentInfo. The OID is kept in FCustomContentType only when one was
                // parsed, so SaveMessage can write it back later.
                FContentType = TSBPKCS7ContentType.ctUnknown;
                if (ContentTypeTag != null)
                    FCustomContentType = ContentTypeOID;
                Result = ProcessUnknownData(ContentTag);
            }
            else
                Result = SB_ERROR_PKCS7_UNKNOWN_CONTENT_TYPE;

            return Result;
        }

        /// <summary>
        /// Extracts the octets of a Data content. A null tag, meaning a ContentInfo without [0],
        /// gives empty FData and success. The tag number must be that of OCTET STRING. A
        /// constructed, segmented string is flattened with SaveContentToBuffer; a primitive one has
        /// its Content taken directly.
        /// </summary>
        protected internal virtual int ProcessData(TElASN1CustomTag Tag)
        {
            int Result;

            if (Tag == null)
            {
                SBUtils.__Global.SetLength(ref FData, 0);
                return 0;
            }

            if ((Tag.TagNum != SB_ASN1_OCTETSTRING))
            {
                Result = SB_ERROR_PKCS7_INVALID_DATA_TAG;
                return Result;
            }

            if ((Tag.IsConstrained))
            {
                // Done in two passes: the call with Size at 0 reports the needed length in Size,
                // the buffer is resized, the second call fills it, and the last SetLength trims to
                // the written size.
                int Size = 0;
                ((TElASN1ConstrainedTag)(Tag)).SaveContentToBuffer(ref FData, ref Size);
                SBUtils.__Global.SetLength(ref FData, Size);
                ((TElASN1ConstrainedTag)(Tag)).SaveContentToBuffer(ref FData, ref Size);
                SBUtils.__Global.SetLength(ref FData, Size);
            }
            else
                FData = ((TElASN1SimpleTag)(Tag)).Content;

            return 0;
        }

        /// <summary>
        /// Stores content of an unrecognised type without interpreting it. A null tag gives empty
        /// FData. Constructed content is written with SaveToBuffer, not the SaveContentToBuffer
        /// used by ProcessData, using the same two-pass sizing. Primitive content keeps only its
        /// Content bytes.
        /// </summary>
        protected internal virtual int ProcessUnknownData(TElASN1CustomTag Tag)
        {
            if (Tag == null)
            {
                SBUtils.__Global.SetLength(ref FData, 0);
                return 0;
            }

            if (Tag.IsConstrained)
            {
                int Size = 0;
                ((TElASN1ConstrainedTag)(Tag)).SaveToBuffer(ref FData, ref Size);
                SBUtils.__Global.SetLength(ref FData, Size);
                ((TElASN1ConstrainedTag)(Tag)).SaveToBuffer(ref FData, ref Size);
                SBUtils.__Global.SetLength(ref FData, Size);
            }
            else
                FData = ((TElASN1SimpleTag)(Tag)).Content;

            return 0;
        }

        /// <summary>
        /// Parses SignedData ::= SEQUENCE { version INTEGER, digestAlgorithms SET, contentInfo
        /// SEQUENCE, [0] certificates OPTIONAL, [1] crls OPTIONAL, signerInfos SET }. Four fields
        /// are the minimum. Which index holds signerInfos depends on which optional blocks are
        /// present, and the signer parse result is returned as is.
        /// </summary>
        protected internal virtual int ProcessSignedData(TElASN1CustomTag Tag)
        {
            byte[] PrefixBuf = null, PostfixBuf = null, ContentTypeBuf = null;
            TElPKCS7Message _this = this;
            byte[] Buf;
            int Size;
            int Result;

            // Both encoded blobs start empty, so when the optional blocks are absent nothing from
            // an earlier load stays in them.
            FSignedData.FEncodedCertificates = SBUtils.__Global.EmptyBuffer;
            FSignedData.FEncodedCRLs = SBUtils.__Global.EmptyBuffer;

            if (Tag == null || !Tag.IsConstrained || Tag.TagId != SB_ASN1_SEQUENCE)
            {
                Result = SB_ERROR_INVALID_PKCS7_SIGNED_DATA;
                return Result;
            }
            // Version, digestAlgorithms, contentInfo and signerInfos make four fields at the
            // least.
            if (((TElASN1ConstrainedTag)(Tag)).Count < 4)
            {
                Result = SB_ERROR_INVALID_PKCS7_SIGNED_DATA;
                return Result;
            }

            if (((TElASN1ConstrainedTag)(Tag)).GetField(0).IsConstrained || ((TElASN1ConstrainedTag)(Tag)).GetField(0).TagId != SB_ASN1_INTEGER)
            {
                Result = SB_ERROR_INVALID_PKCS7_SIGNED_DATA;
                return Result;
            }

            // Records the input's length style so a later SaveMessage reproduces indefinite or
            // definite lengths to match it.
            FUseUndefSize = Tag.UndefSize;

            TElASN1SimpleTag IntTag = ((TElASN1ConstrainedTag)(Tag)).GetField(0) as TElASN1SimpleTag;

            Buf = IntTag.Content;
            // Only the last content byte is read, and it must be 1 to 3. For example, content
            // {0x03} gives version 3, and {0x01, 0x02} also passes, as version 2, because only its
            // final byte counts. An empty INTEGER fails.
            if ((Buf == null || Buf.Length < 1) || (Buf[Buf.Length - 1] < 1) || (Buf[Buf.Length - 1] > 3))
            {
                Result = SB_ERROR_INVALID_PKCS7_SIGNED_DATA_VERSION;
                return Result;
            }

            FSignedData.FVersion = Buf[Buf.Length - 1];

            // digestAlgorithms must be a constructed SET; its children are not read here.
            if (!((TElASN1ConstrainedTag)(Tag)).GetField(1).IsConstrained || ((TElASN1ConstrainedTag)(Tag)).GetField(1).TagId != SB_ASN1_SET)
            {
                Result = SB_ERROR_INVALID_PKCS7_SIGNED_DATA;
                return Result;
            }

            // The encapsulated content info must be a constructed SEQUENCE.
            if (!((TElASN1ConstrainedTag)(Tag)).GetField(2).IsConstrained || ((TElASN1ConstrainedTag)(Tag)).GetField(2).TagId != SB_ASN1_SEQUENCE)
            {
                Result = SB_ERROR_INVALID_PKCS7_SIGNED_DATA;
                return Result;
            }

            // Content parts are cleared before ProcessContentInfo refills them from the
            // encapsulated content info. ContentTypeBuf receives that inner OID, which then
            // becomes SignedData.ContentType.
            _this.SignedData.ClearContentParts();
            if (!__Global.ProcessContentInfo ((TElASN1ConstrainedTag) ((TElASN1ConstrainedTag)(Tag)).GetField(2), _this.SignedData, ref ContentTypeBuf))
            {
                Result = SB_ERROR_INVALID_PKCS7_SIGNED_DATA;
                return Result;
            }

            _this.SignedData.ContentType = ContentTypeBuf;
            // Captures the encoded bytes around the signed content: the content-info header, the
            // OID, the [0] header, the inner header, and the matching end-of-contents octets. They
            // are stored as FEnvelopedContentPrefix and FEnvelopedContentPostfix.
            _this.GetContentInfoPrefixAndPostfix ((TElASN1ConstrainedTag) ((TElASN1ConstrainedTag)(Tag)).GetField(2), ref PrefixBuf, ref PostfixBuf);

            FSignedData.FEnvelopedContentPrefix = PrefixBuf;
            FSignedData.FEnvelopedContentPostfix = PostfixBuf;
            // Case 1: [0] certificates at index 3 with more fields after it. The certificates are
            // loaded into FCertStorage, and the whole [0] tag is also kept, re-encoded in two
            // passes, in FEncodedCertificates. Any exception raised in this block turns into
            // SB_ERROR_INVALID_PKCS7_SIGNED_DATA.
            if (((((TElASN1ConstrainedTag)(Tag)).GetField(3).IsConstrained && ((TElASN1ConstrainedTag)(Tag)).GetField(3).TagId == 0xa0)) && (((TElASN1ConstrainedTag)(Tag)).Count > 4))
            {
                try
                {
                    _this.ProcessCertificates ((TElASN1ConstrainedTag) ((TElASN1ConstrainedTag)(Tag)).GetField(3), FSignedData.FCertStorage);
                    Size = 0;
                   ((TElASN1ConstrainedTag)(Tag)).GetField(3).SaveToBuffer(ref FSignedData.FEncodedCertificates, ref Size);
                    SBUtils.__Global.SetLength(ref FSignedData.FEncodedCertificates, Size);
                   ((TElASN1ConstrainedTag)(Tag)).GetField(3).SaveToBuffer(ref FSignedData.FEncodedCertificates, ref Size);
                    SBUtils.__Global.SetLength(ref FSignedData.FEncodedCertificates, Size);
                }
                catch {
                    Result = SB_ERROR_INVALID_PKCS7_SIGNED_DATA;
                    return Result;
                }

                // Inside case 1, a constructed [1] at index 4 with more fields after it is loaded
                // into FCRLStorage and kept encoded in FEncodedCRLs. signerInfos must then be the
                // SET at index 5, otherwise at index 4. For example, the six fields version, algs,
                // content, [0], [1], SET take this path.
                if (((TElASN1ConstrainedTag)(Tag)).GetField(4).IsConstrained && ((TElASN1ConstrainedTag)(Tag)).GetField(4).TagId == 0xa1 && ((TElASN1ConstrainedTag)(Tag)).Count > 5)
                {
                    try
                    {
                        _this.ProcessCRLs ((TElASN1ConstrainedTag) ((TElASN1ConstrainedTag)(Tag)).GetField(4), FSignedData.FCRLStorage);
                        Size = 0;
                        ((TElASN1ConstrainedTag)(Tag)).GetField(4).SaveToBuffer(ref FSignedData.FEncodedCRLs, ref Size);
                        SBUtils.__Global.SetLength(ref FSignedData.FEncodedCRLs, Size);
                        ((TElASN1ConstrainedTag)(Tag)).GetField(4).SaveToBuffer(ref FSignedData.FEncodedCRLs, ref Size);
                        SBUtils.__Global.SetLength(ref FSignedData.FEncodedCRLs, Size);
                    }
                    catch {
                        Result = SB_ERROR_INVALID_PKCS7_SIGNED_DATA;
                        return Result;
                    }
                    if ((((TElASN1ConstrainedTag)(Tag)).GetField(5).IsConstrained && ((TElASN1ConstrainedTag)(Tag)).GetField(5).TagId == 0x31))
                        Result = _this.ProcessSignerInfos (((TElASN1ConstrainedTag)(Tag)).GetField(5), _this.SignedData.FSignerList);
                    else
                    {
                        Result = SB_ERROR_INVALID_PKCS7_SIGNED_DATA;
                        return Result;
                    }
                }
                else if (((TElASN1ConstrainedTag)(Tag)).GetField(4).IsConstrained && ((TElASN1ConstrainedTag)(Tag)).GetField(4).TagId == 0x31)
                    Result = _this.ProcessSignerInfos (((TElASN1ConstrainedTag)(Tag)).GetField(4), _this.SignedData.FSignerList);
                else
                {
                    Result = SB_ERROR_INVALID_PKCS7_SIGNED_DATA;
                    return Result;
                }
            }
            else if (((((TElASN1ConstrainedTag)(Tag)).GetField(3).IsConstrained && ((TElASN1ConstrainedTag)(Tag)).GetField(3).TagId == 0xa1)) && (((TElASN1ConstrainedTag)(Tag)).Count > 4))
            {
                // Case 2: [1] CRLs at index 3 with no certificates. The CRL block is not loaded in
                // this path, so FCRLStorage and FEncodedCRLs are not filled, and signerInfos must
                // be the SET at index 4.
                if (((TElASN1ConstrainedTag)(Tag)).GetField(4).IsConstrained && ((TElASN1ConstrainedTag)(Tag)).GetField(4).TagId == 0x31)
                    Result = _this.ProcessSignerInfos (((TElASN1ConstrainedTag)(Tag)).GetField(4), _this.SignedData.FSignerList);
                else
                {
                    Result = SB_ERROR_INVALID_PKCS7_SIGNED_DATA;
                    return Result;
                }
            }
            else
            {
                // Case 3: no optional blocks, or an optional tag with nothing after it. Index 3
                // must then be the signerInfos SET. The four fields version, algs, content, SET
                // land here.
                if (((TElASN1ConstrainedTag)(Tag)).GetField(3).IsConstrained && ((TElASN1ConstrainedTag)(Tag)).GetField(3).TagId == 0x31)
                    Result = _this.ProcessSignerInfos (((TElASN1ConstrainedTag)(Tag)).GetField(3), _this.SignedData.FSignerList);
                else
                {
                    Result = SB_ERROR_INVALID_PKCS7_SIGNED_DATA;
                    return Result;
                }
            }

            return Result;
        }

        /// <summary>
        /// Parses EnvelopedData ::= SEQUENCE { version, [0] originatorInfo OPTIONAL, recipientInfos
        /// SET, encryptedContentInfo SEQUENCE, [1] unprotectedAttrs OPTIONAL }. FieldIndex steps
        /// past the optional field when it is there. At least three fields are required.
        /// </summary>
        protected internal virtual int ProcessEnvelopedData(TElASN1CustomTag Tag)
        {
            TElPKCS7Message _this = this;
            int FieldIndex;

            int Result;

            if ((Tag == null) || (!Tag.IsConstrained) || (Tag.TagId != SB_ASN1_SEQUENCE))
            {
                Result = SB_ERROR_INVALID_PKCS7_ENVELOPED_DATA;
                return Result;
            }

            if (((TElASN1ConstrainedTag)(Tag)).Count < 3)
            {
                Result = SB_ERROR_INVALID_PKCS7_ENVELOPED_DATA;
                return Result;
            }

            if (((TElASN1ConstrainedTag)(Tag)).GetField(0).IsConstrained || ((TElASN1ConstrainedTag)(Tag)).GetField(0).TagId != SB_ASN1_INTEGER)
            {
                Result = SB_ERROR_INVALID_PKCS7_ENVELOPED_DATA;
                return Result;
            }

            TElASN1SimpleTag SimpleTag = ((TElASN1ConstrainedTag)(Tag)).GetField(0) as TElASN1SimpleTag;
            byte[] Buf = SimpleTag.Content;
            byte[] buf2 = SimpleTag.Content;
            int length = buf2 == null ? 0 : buf2.Length;
            // Accepts the version when its last content byte is 0 or 2; Buf and SimpleTag.Content
            // are the same array. An empty INTEGER fails, and the version is not stored here.
            if ((length < 1) || ((Buf[length - 1] != 0) && (SimpleTag.Content[SimpleTag.Content.Length - 1] != 2)))
            {
                Result = SB_ERROR_INVALID_PKCS7_ENVELOPED_DATA_VERSION;
                return Result;
            }

            FieldIndex = 1;
            // Optional originatorInfo. Each constructed [0] child is loaded as certificates into
            // FOriginatorCertificates, each constructed [1] child as CRLs into FOriginatorCRLs,
            // and any other child is skipped. FieldIndex then moves past it.
            if (((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex).CheckType(0xa0, true))
            {
                TElASN1ConstrainedTag SubTag = ((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex) as TElASN1ConstrainedTag;
                {
                    int _stop = SubTag.Count - 1;
                    int i = 0;
                if (i <= _stop)
                {
                    int _stop1 = _stop + 1;
                    do
                    {
                        if (SubTag.GetField(i).CheckType(0xa0, true))
                            _this.ProcessCertificates (SubTag.GetField(i) as TElASN1ConstrainedTag, FEnvelopedData.FOriginatorCertificates);
                        else if (SubTag.GetField(i).CheckType(0xa1, true))
                            _this.ProcessCRLs (SubTag.GetField(i) as TElASN1ConstrainedTag, FEnvelopedData.FOriginatorCRLs);
                        i++;
                    }
                    while (i != _stop1);
                }
            }
                FieldIndex++;
            }

            // recipientInfos sits at index 1, or at index 2 after originatorInfo.
            // ProcessRecipientInfos checks the SET tag itself, and any nonzero code ends the
            // parse.
            Result = _this.ProcessRecipientInfos (((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex), FEnvelopedData.FRecipientList);
            if (Result != 0)
                return Result;

            FieldIndex++;
            // encryptedContentInfo must come next and be a constructed SEQUENCE. A message that
            // ends right after the recipients fails here.
            if (FieldIndex >= ((TElASN1ConstrainedTag)(Tag)).Count || (!((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex).IsConstrained) || (((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex).TagId != SB_ASN1_SEQUENCE))
            {
                Result = SB_ERROR_INVALID_PKCS7_ENVELOPED_DATA;
                return Result;
            }

            //encryptedContentInfo
            Result = _this.ProcessEncryptedContentInfo (((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex) as TElASN1ConstrainedTag, FEnvelopedData.EncryptedContent);
            FieldIndex++;
            // When encryptedContentInfo is the last field, its result is returned. Otherwise the
            // next field must be a constructed [1]; its attributes are parsed into
            // FUnprotectedAttributes and that result is returned. Fields after it are not read.
            if (FieldIndex >= ((TElASN1ConstrainedTag)(Tag)).Count)
                return Result;

            if (!((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex).CheckType(0xa1, true))
            {
                Result = SB_ERROR_INVALID_PKCS7_ENVELOPED_DATA;
                return Result;
            }
            return __Global.ProcessAttributes(((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex), FEnvelopedData.FUnprotectedAttributes);
        }

        /// <summary>
        /// Parses CompressedData ::= SEQUENCE { version INTEGER, compressionAlgorithm SEQUENCE,
        /// encapContentInfo SEQUENCE }, with exactly three fields. Only the OID
        /// SB_OID_PKCS7_COMPRESSION_ZLIB is accepted. The compressed bytes are not decompressed
        /// here; they are attached to FCompressedData as content parts.
        /// </summary>
        protected internal virtual int ProcessCompressedData(TElASN1CustomTag Tag)
        {
            TElASN1ConstrainedTag IntTag;

            int Result;
            if (Tag == null || !Tag.CheckType(SB_ASN1_SEQUENCE, true) || (((TElASN1ConstrainedTag)(Tag)).Count != 3))
            {
                Result = SB_ERROR_INVALID_PKCS7_COMPRESSED_DATA;
                return Result;
            }

            // Version must be a primitive INTEGER whose content matches '\0', which is version 0;
            // FVersion is then set to 0.
            if (!((TElASN1ConstrainedTag)(Tag)).GetField(0).CheckType(SB_ASN1_INTEGER, false) ||
                !SBUtils.__Global.CompareContent(((TElASN1SimpleTag)(((TElASN1ConstrainedTag)(Tag)).GetField(0))).Content, (TBufferTypeConst)'\0'))
            {
                Result = SB_ERROR_INVALID_PKCS7_COMPRESSED_DATA;
                return Result;
            }

            FCompressedData.FVersion = 0;

            if (!((TElASN1ConstrainedTag)(Tag)).GetField(1).CheckType(SB_ASN1_SEQUENCE, true) || !((TElASN1ConstrainedTag)(Tag)).GetField(2).CheckType(SB_ASN1_SEQUENCE, true))
            {
                Result = SB_ERROR_INVALID_PKCS7_COMPRESSED_DATA;
                return Result;
            }

            IntTag = ((TElASN1ConstrainedTag)(Tag)).GetField(1) as TElASN1ConstrainedTag;
            // The algorithm SEQUENCE needs at least its OID; any parameters after it are ignored.
            if (IntTag.Count < 1 || !IntTag.GetField(0).CheckType(SB_ASN1_OBJECT_ID, false) || !SBUtils.__Global.CompareContent(((TElASN1SimpleTag)(IntTag.GetField(0))).Content, __Global.SB_OID_PKCS7_COMPRESSION_ZLIB))
            {
                Result = SB_ERROR_INVALID_PKCS7_COMPRESSED_DATA;
                return Result;
            }

            IntTag = ((TElASN1ConstrainedTag)(Tag)).GetField(2) as TElASN1ConstrainedTag;
            // encapContentInfo needs its content-type OID and a constructed [0]. The OID is stored
            // as FCompressedData.ContentType.
            if (IntTag.Count < 2 || !IntTag.GetField(0).CheckType(SB_ASN1_OBJECT_ID, false) || !IntTag.GetField(1).CheckType(0xa0, true))
            {
                Result = SB_ERROR_INVALID_PKCS7_COMPRESSED_DATA;
                return Result;
            }

            FCompressedData.ContentType = ((TElASN1SimpleTag)(IntTag.GetField(0))).Content;

            // Each child of [0] is either a constructed OCTET STRING (0x24) whose segments must
            // all be primitive OCTET STRINGs, or a primitive OCTET STRING itself. Every primitive
            // segment becomes one content part, in order, so [0] { 0x24 { OS a, OS b }, OS c }
            // gives parts a, b, c. Deeper nesting fails with
            // SB_ERROR_INVALID_PKCS7_COMPRESSED_DATA_CONTENT.
            if (IntTag.GetField(1).IsConstrained)
            {
                {
                    int _stop = ((TElASN1ConstrainedTag)(IntTag.GetField(1))).Count - 1;
                    int i = 0;
                    if (i <= _stop)
                    {
                        int _stop1 = _stop + 1;
                        do
                        {
                            if (((TElASN1ConstrainedTag)(IntTag.GetField(1))).GetField(i).CheckType(0x24, true))
                            {
                                TElASN1ConstrainedTag Buffered = ((TElASN1ConstrainedTag)(IntTag.GetField(1))).GetField(i) as TElASN1ConstrainedTag;
                                {
                                    int _stop2 = Buffered.Count - 1;
                                    int strr1 = 0;
                                    if (strr1 <= _stop2)
                                    {
                                        int _stop3 = _stop2 + 1;
                                        do
                                        {
                                            if (!Buffered.GetField(strr1).CheckType(SB_ASN1_OCTETSTRING, false))
                                            {
                                                Result = SB_ERROR_INVALID_PKCS7_COMPRESSED_DATA_CONTENT;
                                                return Result;
                                            }
                                            FCompressedData.AddContentPart(((TElASN1SimpleTag)(Buffered.GetField(strr1))).DataSource);
                                            strr1++;
                                        }
                                        while (strr1 != _stop3);
                                    }
                                }

                            }
                            else
                            {
                                if (!((TElASN1ConstrainedTag)(IntTag.GetField(1))).GetField(i).CheckType(SB_ASN1_OCTETSTRING, false))
                                {
                                    Result = SB_ERROR_INVALID_PKCS7_COMPRESSED_DATA_CONTENT;
                                    return Result;
                                }
                                FCompressedData.AddContentPart(((TElASN1SimpleTag)(((TElASN1ConstrainedTag)(IntTag.GetField(1))).GetField(i))).DataSource);
                            }
                            i++;
                        }
                        while (i != _stop1);
                    }
                };
            }
            else
                FCompressedData.AddContentPart(((TElASN1SimpleTag)(IntTag.GetField(1))).DataSource);

            return 0;
        }

        /// <summary>
        /// Parses SignedAndEnvelopedData: version 1, recipientInfos SET at index 1,
        /// encryptedContentInfo at index 3, then [0] certificates, [1] CRLs and signerInfos from
        /// index 4. At least five fields are required, and index 2 is not read.
        /// </summary>
        protected internal virtual int ProcessSignedEnvelopedData(TElASN1CustomTag Tag)
        {
            TElPKCS7Message _this = this;

            int Result;
            if (Tag == null || !Tag.IsConstrained || Tag.TagId != SB_ASN1_SEQUENCE)
            {
                Result = SB_ERROR_INVALID_PKCS7_SIGNED_AND_ENVELOPED_DATA;
                return Result;
            }

            if (((TElASN1ConstrainedTag)(Tag)).Count < 5)
            {
                Result = SB_ERROR_INVALID_PKCS7_SIGNED_AND_ENVELOPED_DATA;
                return Result;
            }

            if (((TElASN1ConstrainedTag)(Tag)).GetField(0).IsConstrained || ((TElASN1ConstrainedTag)(Tag)).GetField(0).TagId != SB_ASN1_INTEGER)
            {
                Result = SB_ERROR_INVALID_PKCS7_SIGNED_AND_ENVELOPED_DATA;
                return Result;
            }

            if (!SBUtils.__Global.CompareContent(((TElASN1SimpleTag)(((TElASN1ConstrainedTag)(Tag)).GetField(0))).Content, (TBufferTypeConst)'\u0001'))
            {
                Result = SB_ERROR_INVALID_PKCS7_SIGNED_AND_ENVELOPED_DATA_VERSION;
                return Result;
            }

            if (!((TElASN1ConstrainedTag)(Tag)).GetField(1).IsConstrained || ((TElASN1ConstrainedTag)(Tag)).GetField(1).TagId != SB_ASN1_SET)
            {
                Result = SB_ERROR_INVALID_PKCS7_SIGNED_AND_ENVELOPED_DATA;
                return Result;
            }

            Result = _this.ProcessRecipientInfos (((TElASN1ConstrainedTag)(Tag)).GetField(1), FSignedAndEnvelopedData.FRecipientList);
            if (Result != 0)
                return Result;

            // Only IsConstrained is checked here. ProcessEncryptedContentInfo itself then requires
            // a SEQUENCE with at least three fields.
            if (!((TElASN1ConstrainedTag)(Tag)).GetField(3).IsConstrained)
            {
                Result = SB_ERROR_INVALID_PKCS7_SIGNED_AND_ENVELOPED_DATA;
                return Result;
            }

            //do encrypted_content_info
            Result = _this.ProcessEncryptedContentInfo (((TElASN1ConstrainedTag)(Tag)).GetField(3) as TElASN1ConstrainedTag, FSignedAndEnvelopedData.FEncryptedContent);
            if (Result != 0)
                return Result;

            if (!((TElASN1ConstrainedTag)(Tag)).GetField(4).IsConstrained)
            {
                Result = SB_ERROR_INVALID_PKCS7_SIGNED_AND_ENVELOPED_DATA;
                return Result;
            }

            // [0] certificates at index 4 with more fields after it are loaded into FCertStorage.
            // A [1] at index 5 with a field after it then sends index 6 to signer parsing, without
            // loading those CRLs; otherwise a SET at index 5 is the signer infos.
            // ProcessSignerInfos checks constructedness.
            if (((TElASN1ConstrainedTag)(Tag)).GetField(4).TagId == 0xa0 && ((TElASN1ConstrainedTag)(Tag)).Count > 5)
            {
                _this.ProcessCertificates (((TElASN1ConstrainedTag)(Tag)).GetField(4) as TElASN1ConstrainedTag, FSignedAndEnvelopedData.FCertStorage);
                if (((TElASN1ConstrainedTag)(Tag)).GetField(5).TagId == 0xa1 && ((TElASN1ConstrainedTag)(Tag)).Count > 6)
                    Result = _this.ProcessSignerInfos (((TElASN1ConstrainedTag)(Tag)).GetField(6), FSignedAndEnvelopedData.FSignerList);
                else if (((TElASN1ConstrainedTag)(Tag)).GetField(5).TagId == 0x31)
                    Result = _this.ProcessSignerInfos (((TElASN1ConstrainedTag)(Tag)).GetField(5), FSignedAndEnvelopedData.FSignerList);
                else
                    Result = SB_ERROR_INVALID_PKCS7_SIGNED_AND_ENVELOPED_DATA;
            }
            else if (((TElASN1ConstrainedTag)(Tag)).GetField(4).TagId == 0xa1 && ((TElASN1ConstrainedTag)(Tag)).Count > 5)
            {
                // [1] CRLs directly at index 4 are not loaded, and index 5 must be the constructed
                // signerInfos SET.
                if (!((TElASN1ConstrainedTag)(Tag)).GetField(5).IsConstrained || ((TElASN1ConstrainedTag)(Tag)).GetField(5).TagId != SB_ASN1_SET)
                {
                    Result = SB_ERROR_INVALID_PKCS7_SIGNED_AND_ENVELOPED_DATA;
                    return Result;
                }
                Result = _this.ProcessSignerInfos (((TElASN1ConstrainedTag)(Tag)).GetField(5), FSignedAndEnvelopedData.FSignerList);
            }
            else if (((TElASN1ConstrainedTag)(Tag)).GetField(4).TagId == 0x31)
                Result = _this.ProcessSignerInfos (((TElASN1ConstrainedTag)(Tag)).GetField(4), FSignedAndEnvelopedData.FSignerList);
            else
            {
                Result = SB_ERROR_INVALID_PKCS7_SIGNED_AND_ENVELOPED_DATA;
                return Result;
            }
            return Result;
        }

        /// <summary>
        /// Parses DigestedData ::= SEQUENCE { version, digestAlgorithm, contentInfo, digest OCTET
        /// STRING }, with exactly four fields, and fills FDigestedData's algorithm, content and
        /// digest.
        /// </summary>
        protected internal virtual int ProcessDigestData(TElASN1CustomTag Tag)
        {
            byte[] Content = null;
            byte[] Buf = null;
            int Size;
            int Result;

            if (Tag == null || !Tag.IsConstrained || Tag.TagId != SB_ASN1_SEQUENCE)
            {
                Result = SB_ERROR_INVALID_PKCS7_DIGESTED_DATA;
                return Result;
            }

            if (((TElASN1ConstrainedTag)(Tag)).Count != 4)
            {
                Result = SB_ERROR_INVALID_PKCS7_DIGESTED_DATA;
                return Result;
            }

            if (((TElASN1ConstrainedTag)(Tag)).GetField(0).TagId != SB_ASN1_INTEGER || ((TElASN1ConstrainedTag)(Tag)).GetField(0).IsConstrained)
            {
                Result = SB_ERROR_INVALID_PKCS7_DIGESTED_DATA;
                return Result;
            }

            // Version must match '\0', which is version 0. Any other value returns
            // SB_ERROR_INVALID_PKCS7_VERSION rather than the DigestedData format code.
            if (!SBUtils.__Global.CompareContent(((TElASN1SimpleTag)(((TElASN1ConstrainedTag)(Tag)).GetField(0))).Content, (TBufferTypeConst)'\0'))
            {
                Result = SB_ERROR_INVALID_PKCS7_VERSION;
                return Result;
            }

            // Writes the digest algorithm OID and its parameters straight into FDigestedData's
            // fields by reference.
            __Global.ProcessAlgorithmIdentifier (((TElASN1ConstrainedTag)(Tag)).GetField(1), ref FDigestedData.FDigestAlgorithm, ref FDigestedData.FDigestAlgorithmParams, false);

            if (!((TElASN1ConstrainedTag)(Tag)).GetField(2).IsConstrained)
            {
                Result = SB_ERROR_INVALID_PKCS7_DIGESTED_DATA;
                return Result;
            }

            // The content info is read in two passes: the first call reports the size, the second
            // fills Buf, and Buf becomes FContent.
            Size = 0;
            SBUtils.__Global.SetLength(ref Buf, Size);
            __Global.ProcessContentInfo (((TElASN1ConstrainedTag)(Tag)).GetField(2) as TElASN1ConstrainedTag, ref Buf, ref Size, ref Content);
            SBUtils.__Global.SetLength(ref Buf, Size);
            __Global.ProcessContentInfo (((TElASN1ConstrainedTag)(Tag)).GetField(2) as TElASN1ConstrainedTag, ref Buf, ref Size, ref Content);
            FDigestedData.FContent = Buf;

            // The digest must be a primitive OCTET STRING, and its bytes are stored as they are.
            if (((TElASN1ConstrainedTag)(Tag)).GetField(3).IsConstrained || ((TElASN1ConstrainedTag)(Tag)).GetField(3).TagId != SB_ASN1_OCTETSTRING)
            {
                Result = SB_ERROR_INVALID_PKCS7_DIGESTED_DATA;
                return Result;
            }

            FDigestedData.FDigest = ((TElASN1SimpleTag)(((TElASN1ConstrainedTag)(Tag)).GetField(3))).Content;
            return 0;
        }

        /// <summary>
        /// Parses EncryptedData ::= SEQUENCE { version 0, encryptedContentInfo }, with exactly two
        /// fields. The result of ProcessEncryptedContentInfo is returned directly.
        /// </summary>
        protected internal virtual int ProcessEncryptedData(TElASN1CustomTag Tag)
        {
            TElPKCS7Message _this = this;

            int Result;

            if (Tag == null || !Tag.IsConstrained || Tag.TagId != SB_ASN1_SEQUENCE)
            {
                Result = SB_ERROR_INVALID_PKCS7_ENCRYPTED_DATA;
                return Result;
            }

            if (((TElASN1ConstrainedTag)(Tag)).Count != 2)
            {
                Result = SB_ERROR_INVALID_PKCS7_ENCRYPTED_DATA;
                return Result;
            }

            if (((TElASN1ConstrainedTag)(Tag)).GetField(0).IsConstrained || ((TElASN1ConstrainedTag)(Tag)).GetField(0).TagId != SB_ASN1_INTEGER)
            {
                Result = SB_ERROR_INVALID_PKCS7_ENCRYPTED_DATA;
                return Result;
            }

            if (!SBUtils.__Global.CompareContent(((TElASN1SimpleTag)(((TElASN1ConstrainedTag)(Tag)).GetField(0))).Content, (TBufferTypeConst)'\0'))
            {
                Result = SB_ERROR_INVALID_PKCS7_ENCRYPTED_DATA_VERSION;
                return Result;
            }

            if (!((TElASN1ConstrainedTag)(Tag)).GetField(1).IsConstrained)
            {
                Result = SB_ERROR_INVALID_PKCS7_ENCRYPTED_DATA;
                return Result;
            }

            return _this.ProcessEncryptedContentInfo (((TElASN1ConstrainedTag)(Tag)).GetField(1) as TElASN1ConstrainedTag, FEncryptedData.FEncryptedContent);
        }

        /// <summary>
        /// Parses AuthenticatedData in this order: version 0, an optional [0] that is skipped and
        /// not parsed, recipientInfos, macAlgorithm, an optional [1] digest algorithm, the
        /// encapsulated content info, optional [2] authenticated attributes, the mac OCTET STRING,
        /// and optional [3] unauthenticated attributes. FieldIndex is bounds-checked before every
        /// read, so a truncated message fails with SB_ERROR_INVALID_AUTHENTICATED_DATA.
        /// </summary>
        protected internal virtual int ProcessAuthenticatedData(TElASN1CustomTag Tag)
        {
            TElPKCS7Message _this = this;

            int Result;

            if (Tag == null || !Tag.IsConstrained || Tag.TagId != SB_ASN1_SEQUENCE)
            {
                Result = SB_ERROR_INVALID_PKCS7_ENCRYPTED_DATA;
                return Result;
            }

            int FieldIndex = 0;
            if (FieldIndex >= ((TElASN1ConstrainedTag)(Tag)).Count || ((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex).IsConstrained || ((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex).TagId != SB_ASN1_INTEGER)
            {
                Result = SB_ERROR_INVALID_AUTHENTICATED_DATA;
                return Result;
            }

            if (!SBUtils.__Global.CompareContent(((TElASN1SimpleTag)(((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex))).Content, (TBufferTypeConst)'\0'))
            {
                Result = SB_ERROR_INVALID_PKCS7_AUTHENTICATED_DATA_VERSION;
                return Result;
            }

            FieldIndex++;
            if (FieldIndex >= ((TElASN1ConstrainedTag)(Tag)).Count)
            {
                Result = SB_ERROR_INVALID_AUTHENTICATED_DATA;
                return Result;
            }

            // The optional [0] is recognised by TagId alone, and its contents are not examined.
            if (((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex).TagId == 0xa0)
                FieldIndex++;

            if (FieldIndex >= ((TElASN1ConstrainedTag)(Tag)).Count)
            {
                Result = SB_ERROR_INVALID_AUTHENTICATED_DATA;
                return Result;
            }

            Result = _this.ProcessRecipientInfos (((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex), FAuthenticatedData.FRecipientList);
            if (Result != 0)
                return Result;

            FieldIndex++;
            if (FieldIndex >= ((TElASN1ConstrainedTag)(Tag)).Count)
            {
                Result = SB_ERROR_INVALID_AUTHENTICATED_DATA;
                return Result;
            }

            // MAC algorithm and parameters are read here, and any nonzero code from the helper is
            // passed through.
            Result = __Global.ProcessAlgorithmIdentifier (((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex), ref FAuthenticatedData.FMacAlgorithm, ref FAuthenticatedData.FMacAlgorithmParams, false);
            if (Result != 0)
                return Result;

            FieldIndex++;
            if (FieldIndex >= ((TElASN1ConstrainedTag)(Tag)).Count)
            {
                Result = SB_ERROR_INVALID_AUTHENTICATED_DATA;
                return Result;
            }

            // Optional [1] digest algorithm. The last argument is true here and false for the
            // untagged algorithm field above.
            if (((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex).TagId == 0xa1)
            {
                Result = __Global.ProcessAlgorithmIdentifier (((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex), ref FAuthenticatedData.FDigestAlgorithm, ref FAuthenticatedData.FDigestAlgorithmParams, true);
                if (Result != 0)
                    return Result;

                FieldIndex++;
            }

            if (FieldIndex >= ((TElASN1ConstrainedTag)(Tag)).Count || !((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex).IsConstrained)
            {
                Result = SB_ERROR_INVALID_AUTHENTICATED_DATA;
                return Result;
            }
            else
            {
                // Content parts are cleared and refilled from the encapsulated content info, whose
                // OID lands in FContentType. This field must be constructed.
                FAuthenticatedData.ClearContentParts();
                if (!__Global.ProcessContentInfo (((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex) as TElASN1ConstrainedTag, FAuthenticatedData, ref FAuthenticatedData.FContentType))
                {
                    Result = SB_ERROR_INVALID_AUTHENTICATED_DATA;
                    return Result;
                }
                FieldIndex++;
            }

            if (FieldIndex >= ((TElASN1ConstrainedTag)(Tag)).Count)
            {
                Result = SB_ERROR_INVALID_AUTHENTICATED_DATA;
                return Result;
            }

            // Optional [2] authenticated attributes, recognised only when the tag is constructed.
            if (((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex).TagId == 0xa2 && ((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex).IsConstrained)
            {
                Result = __Global.ProcessAttributes(((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex), FAuthenticatedData.FAuthenticatedAttributes);
                if (Result != 0)
                    return Result;

                FieldIndex++;
            }

            if (FieldIndex >= ((TElASN1ConstrainedTag)(Tag)).Count)
            {
                Result = SB_ERROR_INVALID_AUTHENTICATED_DATA;
                return Result;
            }

            if (((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex).TagId != SB_ASN1_OCTETSTRING || ((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex).IsConstrained)
            {
                Result = SB_ERROR_INVALID_AUTHENTICATED_DATA;
                return Result;
            }

            // The MAC bytes are stored as they are.
            FAuthenticatedData.FMac = ((TElASN1SimpleTag)(((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex))).Content;

            FieldIndex++;
            // Anything after the MAC must be a constructed [3], and its attribute parse result
            // becomes the method's result. Without it, Result is still 0 from the last successful
            // step.
            if (FieldIndex < ((TElASN1ConstrainedTag)(Tag)).Count)
            {
                if (!((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex).IsConstrained || ((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex).TagId != 0xa3)
                {
                    Result = SB_ERROR_INVALID_AUTHENTICATED_DATA;
                    return Result;
                }
                Result = __Global.ProcessAttributes(((TElASN1ConstrainedTag)(Tag)).GetField(FieldIndex), FAuthenticatedData.FUnauthenticatedAttributes);
            }

            return Result;
        }

        /// <summary>
        /// Requires a constructed SET and parses each child into a new TElPKCS7Recipient, appended
        /// to RecipientList in order. Each recipient is added before it is parsed, so after a
        /// failure the list ends with that partly filled entry and the method returns the code. An
        /// empty SET succeeds and adds nothing.
        /// </summary>
        protected internal int ProcessRecipientInfos(TElASN1CustomTag Tag, ArrayList RecipientList)
        {
            int i;
            TElPKCS7Recipient Recipient;

            int Result;

            if (!Tag.IsConstrained || Tag.TagId != SB_ASN1_SET)
            {
                Result = SB_ERROR_INVALID_PKCS7_RECIPIENT_INFOS;
                return Result;
            }

            int _stop = ((TElASN1ConstrainedTag)(Tag)).Count - 1;
            i = 0;
            if (i <= _stop)
            {
                int _stop1 = _stop + 1;
                do
                {
                    Recipient = new TElPKCS7Recipient();
                    RecipientList.Add(Recipient);
                    Result = ProcessRecipientInfo(((TElASN1ConstrainedTag)(Tag)).GetField(i), Recipient);
                    if (Result != 0)
                        return Result;
                    i++;
                }
                while (i != _stop1);
            }
            return 0;
        }

        /// <summary>
        /// Parses RecipientInfo ::= SEQUENCE { version, issuerAndSerialNumber,
        /// keyEncryptionAlgorithm, encryptedKey OCTET STRING }. At least four fields are needed and
        /// extra fields are ignored. A nonzero code from any helper stops the parse and is
        /// returned.
        /// </summary>
        protected internal virtual int ProcessRecipientInfo(TElASN1CustomTag Tag, TElPKCS7Recipient Recipient)
        {
            int Result;

            if (!Tag.IsConstrained || Tag.TagId != SB_ASN1_SEQUENCE)
            {
                Result = SB_ERROR_INVALID_PKCS7_RECIPIENT_INFO;
                return Result;
            }

            if (((TElASN1ConstrainedTag)(Tag)).Count < 4)
            {
                Result = SB_ERROR_INVALID_PKCS7_RECIPIENT_INFO;
                return Result;
            }

            if (((TElASN1ConstrainedTag)(Tag)).GetField(0).IsConstrained || ((TElASN1ConstrainedTag)(Tag)).GetField(0).TagId != SB_ASN1_INTEGER)
            {
                Result = SB_ERROR_INVALID_PKCS7_RECIPIENT_INFO;
                return Result;
            }

            TElASN1SimpleTag IntTag = ((TElASN1ConstrainedTag)(Tag)).GetField(0) as TElASN1SimpleTag;
            byte[] buf2 = IntTag.Content;
            byte[] buf3 = IntTag.Content;
            int length = buf3 == null ? 0 : buf3.Length;
            // The version must end in byte 0, and an empty INTEGER fails. For example, {0x00}
            // passes, while {0x02} fails with SB_ERROR_INVALID_PKCS7_RECIPIENT_INFO_VERSION.
            if (length < 1 || buf2[length - 1] != 0)
            {
                Result = SB_ERROR_INVALID_PKCS7_RECIPIENT_INFO_VERSION;
                return Result;
            }

            //get issuer/serialnumber; encryption type, encrypted key
            Result = __Global.ProcessIssuerAndSerialNumber(((TElASN1ConstrainedTag)(Tag)).GetField(1), Recipient.Issuer);
            if (Result != 0)
                return Result;

            //encryption type
            Result = __Global.ProcessAlgorithmIdentifier(((TElASN1ConstrainedTag)(Tag)).GetField(2), ref Recipient.FKeyEncryptionAlgorithm, ref Recipient.FKeyEncryptionAlgorithmParams, false);
            if (Result != 0)
                return Result;

            //encrypted key
            if (((TElASN1ConstrainedTag)(Tag)).GetField(3).IsConstrained || ((TElASN1ConstrainedTag)(Tag)).GetField(3).TagId != SB_ASN1_OCTETSTRING)
            {
                Result = SB_ERROR_INVALID_PKCS7_ENCRYPTED_KEY;
                return Result;
            }

            Recipient.FEncryptedKey = ((TElASN1SimpleTag)(((TElASN1ConstrainedTag)(Tag)).GetField(3))).Content;
            return 0;
        }

        /// <summary>
        /// Parses EncryptedContentInfo ::= SEQUENCE { contentType OID, contentEncryptionAlgorithm,
        /// encryptedContent [0] } into EncryptedContent. At least three fields are required; later
        /// ones are ignored.
        /// </summary>
        protected internal int ProcessEncryptedContentInfo(TElASN1ConstrainedTag Tag, TElPKCS7EncryptedContent EncryptedContent)
        {
            TElASN1CustomTag ContentTag;
            int i;

            int Result;

            if (!Tag.IsConstrained || Tag.TagId != SB_ASN1_SEQUENCE)
            {
                Result = SB_ERROR_INVALID_PKCS7_ENCRYPTED_CONTENT;
                return Result;
            }

            if (Tag.Count < 3)
            {
                Result = SB_ERROR_INVALID_PKCS7_ENCRYPTED_CONTENT;
                return Result;
            }

            //content type
            if (Tag.GetField(0).IsConstrained || Tag.GetField(0).TagId != SB_ASN1_OBJECT_ID)
            {
                Result = SB_ERROR_INVALID_PKCS7_ENCRYPTED_CONTENT;
                return Result;
            }

            EncryptedContent.FContentType = ((TElASN1SimpleTag)(Tag.GetField(0))).Content;

            //content encryption algorithm
            Result = __Global.ProcessAlgorithmIdentifier(Tag.GetField(1), ref EncryptedContent.FContentEncryptionAlgorithm, ref EncryptedContent.FContentEncryptionAlgorithmParams, false);
            if (Result != 0)
                return Result;


            //get the encrypted content
            EncryptedContent.ClearContentParts();
            ContentTag = Tag.GetField(2);
            // Two encodings are accepted. A constructed [0] (0xA0) must hold primitive OCTET
            // STRINGs, each added as a content part in order. A primitive [0] (0x80) is itself the
            // single part. Parts were cleared just above, so a reload replaces rather than
            // appends.
            if (!(ContentTag.IsConstrained && ContentTag.TagId == 0xa0) && !(!ContentTag.IsConstrained && ContentTag.TagId == 0x80))
            {
                Result = SB_ERROR_INVALID_PKCS7_ENCRYPTED_CONTENT;
                return Result;
            }

            if (ContentTag.IsConstrained)
            {
                {
                    int _stop = ((TElASN1ConstrainedTag)(ContentTag)).Count - 1;
                    i = 0;
                    if (i <= _stop)
                    {
                        int _stop1 = _stop + 1;
                        do
                        {
                            if (((TElASN1ConstrainedTag)(ContentTag)).GetField(i).IsConstrained || ((TElASN1ConstrainedTag)(ContentTag)).GetField(i).TagId != SB_ASN1_OCTETSTRING)
                            {
                                Result = SB_ERROR_INVALID_PKCS7_ENCRYPTED_CONTENT;
                                return Result;
                            }
                            EncryptedContent.AddContentPart(((TElASN1SimpleTag)(((TElASN1ConstrainedTag)(ContentTag)).GetField(i))).DataSource);
                            i++;
                        }
                        while (i != _stop1);
                    }
                };
            }
            else
                EncryptedContent.AddContentPart(((TElASN1SimpleTag)(ContentTag)).DataSource);

            return 0;
        }

        /// <summary>
        /// Empties Storage, then re-encodes each child of Tag in two passes and loads it into one
        /// reused certificate object, which is then added to Storage. A child that fails to encode,
        /// load or add is skipped without a report, so one bad entry does not stop the rest. The
        /// certificate object is freed after the loop.
        /// </summary>
        protected internal void ProcessCertificates(TElASN1ConstrainedTag Tag, TElCustomCertStorage Storage)
        {
            // Removes index 0 until the store is empty.
            while (Storage.Count > 0)
                Storage.Remove(0);

            int i;
            int Size;
            byte[] Buf = null;
            TElX509Certificate Cert = new TElX509Certificate((TSBComponentBase)null);
            {
                int _stop = Tag.Count - 1;
                i = 0;
                if (i <= _stop)
                {
                    int _stop1 = _stop + 1;
                    do
                    {
                        Size = 0;
                        try
                        {
                            SBUtils.__Global.SetLength(ref Buf, Size);
                            Tag.GetField(i).SaveToBuffer(ref Buf, ref Size);
                            SBUtils.__Global.SetLength(ref Buf, Size);
                            Tag.GetField(i).SaveToBuffer(ref Buf, ref Size);
                            Cert.LoadFromBuffer(Buf);
                            Storage.Add(Cert, true);
                        }
                        catch {
                        }

                        i++;
                    }
                    while (i != _stop1);
                }
            }
            object tempObject = Cert;
            SBUtils.__Global.FreeAndNil(ref tempObject);
            Cert = tempObject as TElX509Certificate;
        }

        /// <summary>
        /// Same pattern for CRLs. Storage is cleared, each child is re-encoded, loaded into one
        /// reused CRL object and added, and failing entries are skipped. The finally block frees
        /// the CRL object even if the loop throws.
        /// </summary>
        protected internal void ProcessCRLs(TElASN1ConstrainedTag Tag, TElMemoryCRLStorage Storage)
        {
            Storage.Clear();
            TElCertificateRevocationList CRL = new TElCertificateRevocationList((Component)null);

            int i;
            int Size;
            byte[] Buf = null;

            try
            {
                int _stop = Tag.Count - 1;
                i = 0;
                if (i <= _stop)
                {
                    int _stop1 = _stop + 1;
                    do
                    {
                        Size = 0;
                        try
                        {
                            SBUtils.__Global.SetLength(ref Buf, Size);
                            Tag.GetField(i).SaveToBuffer(ref Buf, ref Size);
                            SBUtils.__Global.SetLength(ref Buf, Size);
                            Tag.GetField(i).SaveToBuffer(ref Buf, ref Size);
                            CRL.LoadFromBuffer(Buf);
                            Storage.Add(CRL);
                        }
                        catch {
                        }

                        i++;
                    }
                    while (i != _stop1);
                }
            }
            finally
            {
                object tempObject = CRL;
                SBUtils.__Global.FreeAndNil(ref tempObject);
                CRL = tempObject as TElCertificateRevocationList;
            }
        }

        /// <summary>
        /// Appends one TElPKCS7Signer per child of the constructed Tag and parses it with the
        /// global ProcessSignerInfo. The loop stops at the first nonzero code and returns it,
        /// leaving that signer and all earlier ones in the list. An empty set returns 0, and the
        /// SET tag number itself is not checked.
        /// </summary>
        protected internal int ProcessSignerInfos(TElASN1CustomTag Tag, ArrayList SignerList)
        {
            int i;
            TElPKCS7Signer Signer;

            int Result;

            if (!Tag.IsConstrained)
            {
                Result = SB_ERROR_INVALID_PKCS7_SIGNER_INFO;
                return Result;
            }

            // A null list is reported as SB_ERROR_INTERNAL_ERROR rather than as a format error.
            if (SignerList == null)
            {
                Result = SB_ERROR_INTERNAL_ERROR;
                return Result;
            }

            Result = 0;
            {
                int _stop = ((TElASN1ConstrainedTag)(Tag)).Count - 1;
                i = 0;
                if (i <= _stop)
                {
                    int _stop1 = _stop + 1;
                    do
                    {
                        Signer = new TElPKCS7Signer();
                        SignerList.Add(Signer);
                        Result = __Global.ProcessSignerInfo(((TElASN1ConstrainedTag)(Tag)).GetField(i), Signer);
                        if (Result != 0)
                            break;
                        i++;
                    }
                    while (i != _stop1);
                }
            };
            return Result;
        }

        /// <summary>
        /// Resets only the raw content and the custom OID. The tree, the content objects and
        /// ContentType are left unchanged.
        /// </summary>
        protected internal void Clear()
        {
            SBUtils.__Global.SetLength(ref FData, 0);
            FCustomContentType = SBUtils.__Global.EmptyBuffer;
        }

        /// <summary>
        /// Appends an EnvelopedData SEQUENCE under Tag in the order ProcessEnvelopedData reads it:
        /// version, optional [0] originatorInfo, recipientInfos, encryptedContentInfo, and optional
        /// [1] unprotected attributes.
        /// </summary>
        protected internal void SaveEnvelopedData(TElASN1ConstrainedTag Tag)
        {
            TElPKCS7Message _this = this;
            TElASN1SimpleTag IntTag;
            TElASN1ConstrainedTag Buff, IntTag1, Buff2;
            int i;
            byte[] Buf = null;

            Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            Buff.TagId = SB_ASN1_SEQUENCE;
            Buff.UndefSize = FUseUndefSize;

            IntTag = (TElASN1SimpleTag)(Buff.GetField(Buff.AddField(false)));
            IntTag.TagId = SB_ASN1_INTEGER;
            // The version is written as a single byte taken from EnvelopedData.Version.
            IntTag.Content = SBUtils.__Global.GetByteArrayFromByte((byte)FEnvelopedData.Version);

            // originatorInfo is written only when there are originator certificates or CRLs.
            // Inside it, the [0] certificate block and the [1] CRL block each appear only when
            // non-empty.
            if (FEnvelopedData.FOriginatorCertificates.Count > 0 || FEnvelopedData.FOriginatorCRLs.Count > 0)
            {
                IntTag1 = (TElASN1ConstrainedTag)(Buff.GetField(Buff.AddField(true)));
                IntTag1.TagId = 0xa0;

                if (FEnvelopedData.FOriginatorCertificates.Count > 0)
                {
                    Buff2 = (TElASN1ConstrainedTag)(IntTag1.GetField(IntTag1.AddField(true)));
                    Buff2.TagId = 0xa0;
                    {
                        int _stop = FEnvelopedData.FOriginatorCertificates.Count - 1;
                        int i2 = 0;
                        if (i2 <= _stop)
                        {
                            int _stop1 = _stop + 1;
                            do
                            {
                                // Each certificate is encoded in two passes into Buf, with the
                                // size counter i reset to 0 first. It is placed in a tag with
                                // WriteHeader false, so its own encoded bytes are emitted without
                                // another header around them.
                                i = 0;
                                FEnvelopedData.FOriginatorCertificates[i2].SaveToBuffer(ref Buf, ref i);
                                SBUtils.__Global.SetLength(ref Buf, i);
                                FEnvelopedData.FOriginatorCertificates[i2].SaveToBuffer(ref Buf, ref i);
                                SBUtils.__Global.SetLength(ref Buf, i);
                                IntTag = (TElASN1SimpleTag)(Buff2.GetField(Buff2.AddField(false)));
                                IntTag.WriteHeader = false;
                                IntTag.Content = SBUtils.__Global.CloneBuffer(Buf);
                                i2++;
                            }
                            while (i2 != _stop1);
                        }
                    };
                }
                if (FEnvelopedData.FOriginatorCRLs.Count > 0)
                {
                    Buff2 = (TElASN1ConstrainedTag)(IntTag1.GetField(IntTag1.AddField(true)));
                    Buff2.TagId = 0xa1;
                    {
                        int _stop2 = FEnvelopedData.FOriginatorCRLs.Count - 1;
                        int i3 = 0;
                        if (i3 <= _stop2)
                        {
                            int _stop3 = _stop2 + 1;
                            do
                            {
                                // CRLs use the same two-pass, headerless pattern as the
                                // certificates above.
                                i = 0;
                                FEnvelopedData.FOriginatorCRLs[i3].SaveToBuffer(ref Buf, ref i);
                                SBUtils.__Global.SetLength(ref Buf, i);
                                FEnvelopedData.FOriginatorCRLs[i3].SaveToBuffer(ref Buf, ref i);
                                SBUtils.__Global.SetLength(ref Buf, i);
                                IntTag = (TElASN1SimpleTag)(Buff2.GetField(Buff2.AddField(false)));
                                IntTag.WriteHeader = false;
                                IntTag.Content = SBUtils.__Global.CloneBuffer(Buf);
                                i3++;
                            }
                            while (i3 != _stop3);
                        }
                    };
                }
            }

            //recipient info
            _this.SaveRecipientInfos (((TElASN1ConstrainedTag)(Buff.GetField(Buff.AddField(true)))) as TElASN1ConstrainedTag, FEnvelopedData.FRecipientList);

            //encrypted content info
            _this.SaveEncryptedContentInfo (((TElASN1ConstrainedTag)(Buff.GetField(Buff.AddField(true)))) as TElASN1ConstrainedTag, FEnvelopedData.FEncryptedContent);

            //unprotectedAttributes
            if (FEnvelopedData.FUnprotectedAttributes.Count > 0)
            {
                // Buff moves to a new child of the EnvelopedData SEQUENCE. SaveAttributes is given
                // SET (0x31), and TagId is assigned afterwards, so the value left on the node is
                // constructed [1].
                Buff = (TElASN1ConstrainedTag)(Buff.GetField(Buff.AddField(true)));
                SBPKCS7Utils.__Global.SaveAttributes(Buff, FEnvelopedData.FUnprotectedAttributes, 0x31);
                Buff.TagId = (byte)(0xa0 | 1);
            }
        }

        /// <summary>
        /// Appends CompressedData ::= SEQUENCE { INTEGER 0, SEQUENCE { compression OID }, SEQUENCE
        /// { content type OID, [0] { content } } }. The children of the new SEQUENCE are addressed
        /// by position 0, 1 and 2, which only works because Buff starts empty.
        /// </summary>
        protected internal void SaveCompressedData(TElASN1ConstrainedTag Tag)
        {
            TElPKCS7Message _this = this;
            TElASN1ConstrainedTag Buff;

            Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));

            //0-wrapping tag
            Buff.TagId = SB_ASN1_SEQUENCE;
            Buff.UndefSize = FUseUndefSize;
            Buff.AddField(false);
            //version number
            ((TElASN1SimpleTag)(Buff.GetField(0))).TagId = SB_ASN1_INTEGER;
            ((TElASN1SimpleTag)(Buff.GetField(0))).Content = SBUtils.__Global.BytesOfString("\0");
            //compression algorithm
            Buff.AddField(true);
            ((TElASN1ConstrainedTag)(Buff.GetField(1))).TagId = SB_ASN1_SEQUENCE;
            ((TElASN1ConstrainedTag)(Buff.GetField(1))).AddField(false);
            ((TElASN1SimpleTag)(((TElASN1ConstrainedTag)(Buff.GetField(1))).GetField(0))).TagId = SB_ASN1_OBJECT_ID;
            ((TElASN1SimpleTag)(((TElASN1ConstrainedTag)(Buff.GetField(1))).GetField(0))).Content = (byte[])__Global.SB_OID_PKCS7_COMPRESSION_ZLIB;

            //uncompressed content info
            Buff.AddField(true);
            // Buff switches to the encapsulated content info, since the outer SEQUENCE needs
            // nothing more.
            Buff = (TElASN1ConstrainedTag)(Buff.GetField(2));
            Buff.TagId = SB_ASN1_SEQUENCE;
            Buff.UndefSize = FUseUndefSize;
            {
                TElASN1SimpleTag ST = (TElASN1SimpleTag)(Buff.GetField(Buff.AddField(false)));
                ST.TagId = SB_ASN1_OBJECT_ID;
                // An absent or empty content type falls back to SB_OID_PKCS7_DATA.
                if (_this.CompressedData.ContentType != null && _this.CompressedData.ContentType.Length > 0)
                    ST.Content = SBUtils.__Global.CloneBuffer(_this.CompressedData.ContentType);
                else
                    ST.Content = (byte[])__Global.SB_OID_PKCS7_DATA;
            }

            Buff = (TElASN1ConstrainedTag)(Buff.GetField(Buff.AddField(true)));
            Buff.TagId = 0xa0;
            Buff.UndefSize = FUseUndefSize;

            TElASN1SimpleTag IntTag = (TElASN1SimpleTag)(Buff.GetField(Buff.AddField(false)));
            // A positive FragmentSize gives a constructed OCTET STRING tag (0x24) with that
            // FragmentSize. Otherwise the content is one primitive OCTET STRING.
            if (_this.CompressedData.FragmentSize > 0)
            {
                IntTag.TagId = 0x24;
                IntTag.FragmentSize = _this.CompressedData.FragmentSize;
            }
            else
                IntTag.TagId = SB_ASN1_OCTETSTRING;

            // Without a DataSource the bytes come from CompressedContent; otherwise the DataSource
            // is cloned into the tag's own data source.
            if (_this.CompressedData.DataSource == null)
                IntTag.Content = SBUtils.__Global.CloneBuffer(_this.CompressedData.CompressedContent);
            else
                _this.CompressedData.DataSource.Clone(IntTag.DataSource);
        }

        /// <summary>
        /// Tags Tag as a SET and adds one constructed child per recipient, in list order. An empty
        /// list yields an empty SET.
        /// </summary>
        protected internal void SaveRecipientInfos(TElASN1ConstrainedTag Tag, ArrayList RecipientList)
        {
            TElPKCS7Message _this = this;
            Tag.TagId = SB_ASN1_SET;
            TElASN1ConstrainedTag Buff;

            {
                int _stop = RecipientList.Count - 1;
                int i = 0;
                if (i <= _stop)
                {
                    int _stop1 = _stop + 1;
                    do
                    {
                        Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
                        _this.SaveRecipientInfo(Buff, RecipientList[i] as TElPKCS7Recipient);
                        i++;
                    }
                    while (i != _stop1);
                }
            };
        }

        /// <summary>
        /// Writes the four RecipientInfo fields that ProcessRecipientInfo reads. The version
        /// written is always 0, whatever the parsed recipient held.
        /// </summary>
        protected internal void SaveRecipientInfo(TElASN1ConstrainedTag Tag, TElPKCS7Recipient Recipient)
        {
            Tag.TagId = SB_ASN1_SEQUENCE;
            TElASN1SimpleTag IntTag;
            TElASN1ConstrainedTag Buff;

            //version
            IntTag = (TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
            IntTag.TagId = SB_ASN1_INTEGER;
            IntTag.Content = SBUtils.__Global.GetByteArrayFromByte((byte)0);

            //issuer and serial number
            Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            __Global.SaveIssuerAndSerialNumber(Buff, Recipient.FIssuer);

            //algorithm
            Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            __Global.SaveAlgorithmIdentifier(Buff, Recipient.FKeyEncryptionAlgorithm, Recipient.FKeyEncryptionAlgorithmParams, 0, true);

            //encrypted key
            IntTag = (TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
            IntTag.TagId = SB_ASN1_OCTETSTRING;
            IntTag.Content = SBUtils.__Global.CloneBuffer(Recipient.FEncryptedKey);
        }

        /// <summary>
        /// Writes the content type, the algorithm, and the encrypted bytes in one of the two forms
        /// ProcessEncryptedContentInfo accepts. UndefSize follows FUseUndefSize.
        /// </summary>
        protected internal void SaveEncryptedContentInfo(TElASN1ConstrainedTag Tag, TElPKCS7EncryptedContent EncryptedContent)
        {
            Tag.TagId = SB_ASN1_SEQUENCE;
            Tag.UndefSize = FUseUndefSize;

            TElASN1SimpleTag IntTag;
            TElASN1ConstrainedTag Buff;

            //content type
            IntTag = (TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
            IntTag.TagId = SB_ASN1_OBJECT_ID;
            IntTag.Content = SBUtils.__Global.CloneBuffer(EncryptedContent.FContentType);

            //encryption algorithm
            Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            Buff.TagId = SB_ASN1_SEQUENCE;
            __Global.SaveAlgorithmIdentifier(Buff, EncryptedContent.FContentEncryptionAlgorithm, EncryptedContent.FContentEncryptionAlgorithmParams, 0, true);

            //encrypted content
            if (EncryptedContent.FUseImplicitContentEncoding)
            {
                // Implicit encoding: the encrypted bytes go straight into a primitive [0] (0x80),
                // with no OCTET STRING inside.
                IntTag = (TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
                IntTag.TagId = 0x80;
            }
            else
            {
                // Explicit encoding: a constructed [0] wraps one OCTET STRING that carries the
                // bytes.
                Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
                Buff.TagId = (byte)(0xa0);
                Buff.UndefSize = FUseUndefSize;
                IntTag = (TElASN1SimpleTag)(Buff.GetField(Buff.AddField(false)));
                IntTag.TagId = SB_ASN1_OCTETSTRING;
            }

            // Without a DataSource the bytes come from EncryptedContent; otherwise the DataSource
            // is cloned into the tag.
            if (EncryptedContent.DataSource == null)
                IntTag.Content = SBUtils.__Global.CloneBuffer(EncryptedContent.EncryptedContent);
            else
                EncryptedContent.DataSource.Clone(IntTag.DataSource);
        }

        /// <summary>
        /// Appends SignedData: version, the SET of distinct signer digest algorithms, the content
        /// info, [0] certificates and [1] CRLs when present, then the signer infos. Tag is
        /// reassigned to the new SEQUENCE, so every later field goes under it.
        /// </summary>
        protected internal void SaveSignedData(TElASN1ConstrainedTag Tag)
        {
            TElPKCS7Message _this = this;
            Tag = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            Tag.TagId = SB_ASN1_SEQUENCE;
            Tag.UndefSize = FUseUndefSize;
            int i, j;
            bool AreEqual;
            TElASN1SimpleTag IntTag;
            TElASN1ConstrainedTag Buff;
            ArrayList Algs = new ArrayList();
            byte[] Buf = null;

            //version
            IntTag = (TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
            IntTag.TagId = SB_ASN1_INTEGER;
            IntTag.Content = SBUtils.__Global.GetByteArrayFromByte((byte)FSignedData.Version);
            //digest algorithms
            Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            Buff.TagId = SB_ASN1_SET;
            {
                // Collects each signer's digest algorithm OID once, in first-seen order, comparing
                // bytes with CompareMem. For example, signers using algorithms A, B, A give the
                // list A, B.
                int _stop = FSignedData.SignerCount - 1;
                i = 0;
                if (i <= _stop)
                {
                    int _stop1 = _stop + 1;
                    do
                    {
                        AreEqual = false;
                        {
                            int _stop2 = Algs.Count - 1;
                            j = 0;
                            if (j <= _stop2)
                            {
                                int _stop3 = _stop2 + 1;
                                do
                                {
                                    if (SBUtils.__Global.CompareMem(((byte[])(Algs[j] as byte[])), ((byte[])(FSignedData[i].FDigestAlgorithm))))
                                    {
                                        AreEqual = true;
                                        break;
                                    }
                                    j++;
                                }
                                while (j != _stop3);
                            }
                        };
                        if (!AreEqual)
                            Algs.Add(FSignedData[i].FDigestAlgorithm);
                        i++;
                    }
                    while (i != _stop1);
                }
            };
            {
                int _stop4 = Algs.Count - 1;
                i = 0;
                if (i <= _stop4)
                {
                    int _stop5 = _stop4 + 1;
                    do
                    {
                        {
                            TElASN1ConstrainedTag Buff2 = (TElASN1ConstrainedTag)(Buff.GetField(Buff.AddField(true)));
                            // Buf is emptied before each call, so every digest AlgorithmIdentifier
                            // is written with empty parameters.
                            SBUtils.__Global.SetLength(ref Buf, 0);
                            __Global.SaveAlgorithmIdentifier(Buff2, Algs[i] as byte[], Buf, 0, true);
                        };
                        i++;
                    }
                    while (i != _stop5);
                }
            };

            //content info
            Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            Buff.TagId = SB_ASN1_SEQUENCE;
            IntTag = (TElASN1SimpleTag)(Buff.GetField(Buff.AddField(false)));
            IntTag.TagId = SB_ASN1_OBJECT_ID;
            // The content type defaults to SB_OID_PKCS7_DATA when none is set.
            if (_this.FSignedData.FContentType != null && _this.FSignedData.FContentType.Length > 0)
                IntTag.Content = SBUtils.__Global.CloneBuffer(FSignedData.FContentType);
            else
                IntTag.Content = (byte[])__Global.SB_OID_PKCS7_DATA;
            // Content is written only when the data source holds bytes; otherwise the content info
            // carries just its OID. With UseImplicitContent the bytes go into a primitive [0];
            // otherwise a constructed [0] wraps an OCTET STRING. Both paths set Buff.UndefSize
            // from FUseUndefSize.
            if (FSignedData.DataSource.Size > 0)
            {
                if (FUseImplicitContent)
                {
                    IntTag = (TElASN1SimpleTag)(Buff.GetField(Buff.AddField(false)));
                    IntTag.TagId = 0xa0;
                    FSignedData.DataSource.Clone(IntTag.DataSource);
                }
                else
                {
                    TElASN1ConstrainedTag ContentTag = (TElASN1ConstrainedTag)(Buff.GetField(Buff.AddField(true)));
                    ContentTag.TagId = (byte)(0xa0);
                    ContentTag.UndefSize = FUseUndefSize;
                    IntTag = (TElASN1SimpleTag)(ContentTag.GetField(ContentTag.AddField(false)));
                    IntTag.TagId = SB_ASN1_OCTETSTRING;
                    FSignedData.DataSource.Clone(IntTag.DataSource);
                }
                Buff.UndefSize = FUseUndefSize;
            }
            else
                Buff.UndefSize = FUseUndefSize;

            //certificates
            if (FSignedData.FCertStorage.Count > 0)
            {
                // Certificates go in [0] and CRLs in [1], each only when its store is non-empty.
                // The tag byte is set after the entries are added.
                Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
                _this.SaveCertificates(FSignedData.FCertStorage, Buff);
                Buff.TagId = (byte)(0xa0 | 0);
            }

            //crls
            if (FSignedData.FCRLStorage.Count > 0)
            {
                Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
                _this.SaveCRLs(FSignedData.FCRLStorage, Buff);
                Buff.TagId = (byte)(0xa0 | 1);
            }

            //signerinfos
            Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            _this.SaveSignerInfos(Buff, FSignedData.FSignerList);
        }

        /// <summary>
        /// Adds one headerless simple tag per certificate, filled with CertificateSize bytes of
        /// CertificateBinary, so each stored encoding is emitted unchanged. The caller sets the
        /// enclosing tag.
        /// </summary>
        protected internal void SaveCertificates(TElCustomCertStorage Storage, TElASN1ConstrainedTag Tag)
        {
            int i;
            TElASN1SimpleTag IntTag;
            byte[] Buf = null;

            {
                int _stop = Storage.Count - 1;
                i = 0;
                if (i <= _stop)
                {
                    int _stop1 = _stop + 1;
                    do
                    {
                        IntTag = (TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
                        IntTag.WriteHeader = false;
                        SBUtils.__Global.SetLength(ref Buf, Storage[i].CertificateSize);
                        SBUtils.__Global.Move(Storage[i].CertificateBinary, 0, Buf, 0, Buf == null ? 0 : Buf.Length);
                        IntTag.Content = SBUtils.__Global.CloneBuffer(Buf);
                        i++;
                    }
                    while (i != _stop1);
                }
            };
        }

        /// <summary>
        /// Same as SaveCertificates, but each CRL is encoded with its own SaveToBuffer in two
        /// passes, with Size reset to 0 for each entry.
        /// </summary>
        protected internal void SaveCRLs(TElCustomCRLStorage Storage, TElASN1ConstrainedTag Tag)
        {
            int i, Size;
            TElASN1SimpleTag IntTag;
            byte[] Buf = null;

            {
                int _stop = Storage.Count - 1;
                i = 0;
                if (i <= _stop)
                {
                    int _stop1 = _stop + 1;
                    do
                    {
                        IntTag = (TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
                        IntTag.WriteHeader = false;
                        Size = 0;
                        Storage[i].SaveToBuffer(ref Buf, ref Size);
                        SBUtils.__Global.SetLength(ref Buf, Size);
                        Storage[i].SaveToBuffer(ref Buf, ref Size);
                        SBUtils.__Global.SetLength(ref Buf, Size);

                        IntTag.Content = SBUtils.__Global.CloneBuffer(Buf);
                        i++;
                    }
                    while (i != _stop1);
                }
            };
        }

        /// <summary>
        /// Tags Tag as a SET and writes each signer, in list order, into its own constructed child
        /// with the global SaveSignerInfo.
        /// </summary>
        protected internal void SaveSignerInfos(TElASN1ConstrainedTag Tag, ArrayList SignerList)
        {
            Tag.TagId = SB_ASN1_SET;

            int i;
            {
                int _stop = SignerList.Count - 1;
                i = 0;
                if (i <= _stop)
                {
                    int _stop1 = _stop + 1;
                    do
                    {
                        __Global.SaveSignerInfo(((TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true))))as TElASN1ConstrainedTag, SignerList[i] as TElPKCS7Signer);
                        i++;
                    }
                    while (i != _stop1);
                }
            };
        }

        /// <summary>
        /// Appends DigestedData: version, digest algorithm, a content info always typed
        /// SB_OID_PKCS7_DATA with FContent in a [0] OCTET STRING, then the digest OCTET STRING.
        /// </summary>
        protected internal void SaveDigestedData(TElASN1ConstrainedTag Tag)
        {

            Tag = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            Tag.TagId = SB_ASN1_SEQUENCE;
            Tag.UndefSize = FUseUndefSize;
            TElASN1SimpleTag IntTag;
            TElASN1ConstrainedTag Buff;

            //version
            IntTag = (TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
            IntTag.TagId = SB_ASN1_INTEGER;
            IntTag.Content = SBUtils.__Global.GetByteArrayFromByte((byte)FDigestedData.FVersion);

            //algorithm
            Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            __Global.SaveAlgorithmIdentifier(Buff, FDigestedData.FDigestAlgorithm, FDigestedData.FDigestAlgorithmParams, 0, true);

            //contentInfo
            Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            Buff.TagId = SB_ASN1_SEQUENCE;
            IntTag = (TElASN1SimpleTag)(Buff.GetField(Buff.AddField(false)));
            IntTag.TagId = SB_ASN1_OBJECT_ID;
            IntTag.Content = ((byte[])__Global.SB_OID_PKCS7_DATA);
            Buff = (TElASN1ConstrainedTag)(Buff.GetField(Buff.AddField(true)));
            Buff.TagId = 0xa0;
            IntTag = (TElASN1SimpleTag)(Buff.GetField(Buff.AddField(false)));
            IntTag.TagId = SB_ASN1_OCTETSTRING;
            IntTag.Content = SBUtils.__Global.CloneBuffer(FDigestedData.FContent);

            //digest
            IntTag = (TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
            IntTag.TagId = SB_ASN1_OCTETSTRING;
            IntTag.Content = SBUtils.__Global.CloneBuffer(FDigestedData.FDigest);
        }

        /// <summary>
        /// Appends EncryptedData: the version byte followed by one encrypted content info.
        /// </summary>
        protected internal void SaveEncryptedData(TElASN1ConstrainedTag Tag)
        {
            TElPKCS7Message _this = this;
            TElASN1SimpleTag IntTag;
            Tag = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            Tag.TagId = SB_ASN1_SEQUENCE;
            Tag.UndefSize = FUseUndefSize;

            //version
            IntTag = (TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
            IntTag.TagId = SB_ASN1_INTEGER;
            IntTag.Content = SBUtils.__Global.GetByteArrayFromByte((byte)FEncryptedData.FVersion);

            //content info
            _this.SaveEncryptedContentInfo (((TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)))) as TElASN1ConstrainedTag, FEncryptedData.FEncryptedContent);
        }

        /// <summary>
        /// Appends SignedAndEnvelopedData in the order ProcessSignedEnvelopedData reads it:
        /// version, recipient infos, digest algorithm SET, encrypted content info, optional [0]
        /// certificates, then signer infos. No CRL block is written.
        /// </summary>
        protected internal void SaveSignedAndEnvelopedData(TElASN1ConstrainedTag Tag)
        {
            TElPKCS7Message _this = this;
            TElASN1SimpleTag IntTag;
            TElASN1ConstrainedTag Buff;
            int i;
            ArrayList Algs = new ArrayList();
            bool AreEqual;
            int j;

            Tag = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            Tag.TagId = SB_ASN1_SEQUENCE;
            Tag.UndefSize = FUseUndefSize;

            //version
            IntTag = (TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
            IntTag.TagId = SB_ASN1_INTEGER;
            IntTag.Content = SBUtils.__Global.GetByteArrayFromByte((byte)FSignedAndEnvelopedData.FVersion);
            //recipient infos
            Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            _this.SaveRecipientInfos(Buff, FSignedAndEnvelopedData.FRecipientList);

            //digest algorithms
            Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            Buff.TagId = SB_ASN1_SET;
            {
                // Same first-seen de-duplication of digest algorithms as in SaveSignedData, except
                // that parameters are passed as null here.
                int _stop = FSignedAndEnvelopedData.SignerCount - 1;
                i = 0;
                if (i <= _stop)
                {
                    int _stop1 = _stop + 1;
                    do
                    {
                        AreEqual = false;
                        {
                            int _stop2 = Algs.Count - 1;
                            j = 0;
                            if (j <= _stop2)
                            {
                                int _stop3 = _stop2 + 1;
                                do
                                {
                                    if (SBUtils.__Global.CompareMem(((byte[])(Algs[j] as byte[])), ((byte[])(FSignedAndEnvelopedData.get_Signers(i).FDigestAlgorithm))))
                                    {
                                        AreEqual = true;
                                        break;
                                    }
                                    j++;
                                }
                                while (j != _stop3);
                            }
                        };
                        if (!AreEqual)
                            Algs.Add(FSignedAndEnvelopedData.get_Signers(i).FDigestAlgorithm);
                        i++;
                    }
                    while (i != _stop1);
                }
            }
            {
                int _stop4 = Algs.Count - 1;
                i = 0;
                if (i <= _stop4)
                {
                    int _stop5 = _stop4 + 1;
                    do
                    {
                        {
                            TElASN1ConstrainedTag AlgTag = ((TElASN1ConstrainedTag)(Buff.GetField(Buff.AddField(true))));
                            __Global.SaveAlgorithmIdentifier(AlgTag, Algs[i] as byte[], null, 0, true);
                        };
                        i++;
                    }
                    while (i != _stop5);
                }
            };

            //encrypted content
            Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            _this.SaveEncryptedContentInfo(Buff, FSignedAndEnvelopedData.FEncryptedContent);

            //certificates
            if (FSignedAndEnvelopedData.FCertStorage.Count > 0)
            {
                Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
                Buff.TagId = (byte)(0xa0);
                _this.SaveCertificates(FSignedAndEnvelopedData.FCertStorage, Buff);
            }

            //signers
            Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            _this.SaveSignerInfos(Buff, FSignedAndEnvelopedData.FSignerList);
        }

        /// <summary>
        /// Appends AuthenticatedData: version, recipient infos, MAC algorithm, optional [1] digest
        /// algorithm, content info, optional [2] authenticated attributes, the MAC, and optional
        /// [3] unauthenticated attributes. No originatorInfo field is written.
        /// </summary>
        protected internal void SaveAuthenticatedData(TElASN1ConstrainedTag Tag)
        {
            TElPKCS7Message _this = this;
            TElASN1ConstrainedTag Buff, IntTag2;
            TElASN1SimpleTag IntTag, IntTag1;

            Tag = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            Tag.TagId = SB_ASN1_SEQUENCE;
            Tag.UndefSize = FUseUndefSize;

            IntTag = (TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
            IntTag.TagId = SB_ASN1_INTEGER;
            IntTag.Content = SBUtils.__Global.GetByteArrayFromByte((byte)FAuthenticatedData.FVersion);

            Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            _this.SaveRecipientInfos(Buff, FAuthenticatedData.FRecipientList);

            Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            __Global.SaveAlgorithmIdentifier(Buff, FAuthenticatedData.FMacAlgorithm, null, 0, true);

            //authenticated attributes
            if (FAuthenticatedData.FAuthenticatedAttributes.Count > 0)
            {
                // The [1] digest algorithm is written only when there are authenticated
                // attributes. Passing 0xA1 to SaveAlgorithmIdentifier gives it that tag.
                Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
                __Global.SaveAlgorithmIdentifier(Buff, FAuthenticatedData.FDigestAlgorithm, null, 0xa1, true);
            }

            //contentInfo
            Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            Buff.TagId = SB_ASN1_SEQUENCE;

            IntTag = (TElASN1SimpleTag)(Buff.GetField(Buff.AddField(false)));
            IntTag.TagId = SB_ASN1_OBJECT_ID;
            // The content type is written as stored, with no fallback to the data OID.
            IntTag.Content = ((byte[])(FAuthenticatedData.FContentType));

            Buff = (TElASN1ConstrainedTag)(Buff.GetField(Buff.AddField(true)));
            Buff.TagId = (byte)(0xa0); //explicit ASN.1 tagging is used for contentInfo.content


            // Zero or one content part gives a single OCTET STRING filled from DataSource. More
            // parts give a constructed OCTET STRING (0x24) with one segment per part, in order;
            // for example, three parts give three OCTET STRING children.
            if (FAuthenticatedData.ContentPartCount <= 1)
            {
                IntTag1 = (TElASN1SimpleTag)(Buff.GetField(Buff.AddField(false)));
                IntTag1.TagId = SB_ASN1_OCTETSTRING;
                FAuthenticatedData.DataSource.Clone(IntTag1.DataSource);
            }
            else
            {
                IntTag2 = (TElASN1ConstrainedTag)(Buff.GetField(Buff.AddField(true)));
                IntTag2.TagId = 0x24;
                {
                    int _stop = FAuthenticatedData.ContentPartCount - 1;
                    int i = 0;
                    if (i <= _stop)
                    {
                        int _stop1 = _stop + 1;
                        do
                        {
                            IntTag1 = (TElASN1SimpleTag)(IntTag2.GetField(IntTag2.AddField(false)));
                            IntTag1.TagId = SB_ASN1_OCTETSTRING;
                            FAuthenticatedData.get_ContentParts(i).Clone(IntTag1.DataSource);
                            i++;
                        }
                        while (i != _stop1);
                    }
                };
            }

            //authenticated attributes
            if (FAuthenticatedData.FAuthenticatedAttributes.Count > 0)
            {
                // SaveAttributes is given SET and the tag is then set to [2]. The [3] block
                // further down follows the same order of steps.
                Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
                SBPKCS7Utils.__Global.SaveAttributes(Buff, FAuthenticatedData.FAuthenticatedAttributes, 0x31);
                Buff.TagId = (byte)(0xa2);
            }

            //mac
            IntTag1 = (TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
            IntTag1.TagId = (byte)SB_ASN1_OCTETSTRING;
            IntTag1.Content = FAuthenticatedData.FMac;

            //unauthenticated attributes
            if (FAuthenticatedData.FUnauthenticatedAttributes.Count > 0)
            {
                Buff = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
                SBPKCS7Utils.__Global.SaveAttributes(Buff, FAuthenticatedData.FUnauthenticatedAttributes, 0x31);
                Buff.TagId = (byte)(0xa3);
            }
        }

        /// <summary>
        /// Clears FMessage and rebuilds ContentInfo ::= SEQUENCE { OID, [0] content }, choosing the
        /// OID and the Save* method from FContentType. The OID tag is created first and filled by
        /// each branch. NoOuterContentInfo is not consulted. If no branch matches, including
        /// ctUnknown with an empty custom type, the OID tag gets no content and [0] stays empty.
        /// </summary>
        protected internal void SaveMessage()
        {
            TElPKCS7Message _this = this;
            TElASN1SimpleTag IntTag;
            TElASN1ConstrainedTag Buff;

            FMessage.Clear();

            FMessage.TagId = SB_ASN1_SEQUENCE;
            FMessage.UndefSize = FUseUndefSize;

            IntTag = (TElASN1SimpleTag)(FMessage.GetField(FMessage.AddField(false)));
            IntTag.TagId = SB_ASN1_OBJECT_ID;

            Buff = (TElASN1ConstrainedTag)(FMessage.GetField(FMessage.AddField(true)));
            Buff.TagId = 0xa0;
            Buff.UndefSize = FUseUndefSize;

            if (FContentType == TSBPKCS7ContentType.ctEnvelopedData)
            {
                IntTag.Content = ((byte[])__Global.SB_OID_PKCS7_ENVELOPED_DATA);
                _this.SaveEnvelopedData(Buff);
            }
            else if (FContentType == TSBPKCS7ContentType.ctSignedData)
            {
                IntTag.Content = ((byte[])__Global.SB_OID_PKCS7_SIGNED_DATA);
                _this.SaveSignedData(Buff);
            }
            else if (FContentType == TSBPKCS7ContentType.ctDigestedData)
            {
                IntTag.Content = ((byte[])__Global.SB_OID_PKCS7_DIGESTED_DATA);
                _this.SaveDigestedData(Buff);
            }
            else if (FContentType == TSBPKCS7ContentType.ctEncryptedData)
            {
                IntTag.Content = ((byte[])__Global.SB_OID_PKCS7_ENCRYPTED_DATA);
                _this.SaveEncryptedData(Buff);
            }
            else if (FContentType == TSBPKCS7ContentType.ctData)
            {
                // Data content is written as one OCTET STRING inside [0].
                IntTag.Content = ((byte[])__Global.SB_OID_PKCS7_DATA);
                IntTag = (TElASN1SimpleTag)(Buff.GetField(Buff.AddField(false)));
                IntTag.TagId = SB_ASN1_OCTETSTRING;
                IntTag.Content = SBUtils.__Global.CloneBuffer(FData);
            }
            else if (FContentType == TSBPKCS7ContentType.ctSignedAndEnvelopedData)
            {
                IntTag.Content = ((byte[])__Global.SB_OID_PKCS7_SIGNED_AND_ENVELOPED_DATA);
                _this.SaveSignedAndEnvelopedData(Buff);
            }
            else if (FContentType == TSBPKCS7ContentType.ctAuthenticatedData)
            {
                IntTag.Content = ((byte[])__Global.SB_OID_PKCS7_AUTHENTICATED_DATA);
                _this.SaveAuthenticatedData(Buff);
            }
            else if (FContentType == TSBPKCS7ContentType.ctCompressedData)
            {
                IntTag.Content = ((byte[])__Global.SB_OID_PKCS7_COMPRESSED_DATA);
                _this.SaveCompressedData(Buff);
            }
            else if (FContentType == TSBPKCS7ContentType.ctUnknown && FCustomContentType != null && FCustomContentType.Length > 0)
            {
                // Unknown content: the custom OID is written back, and FData goes into a
                // headerless tag, so its bytes appear exactly as stored.
                IntTag.Content = FCustomContentType;
                IntTag = (TElASN1SimpleTag)(Buff.GetField(Buff.AddField(false)));
                IntTag.TagId = SB_ASN1_OCTETSTRING;
                IntTag.WriteHeader = false;
                IntTag.Content = SBUtils.__Global.CloneBuffer(FData);
            }
        }

        /// <summary>
        /// Creates the tree and all seven content objects up front, so the content properties
        /// return objects from the start; four of them get this message as FOwner. Defaults are
        /// indefinite lengths on save, explicit content in SignedData, an expected outer
        /// ContentInfo, and unknown types allowed.
        /// </summary>
        public TElPKCS7Message() : base()
        {
            FMessage = new TElASN1ConstrainedTag();
            FEnvelopedData = new TElPKCS7EnvelopedData();
            FEnvelopedData.FOwner = this;
            FCompressedData = new TElPKCS7CompressedData();
            FCompressedData.FOwner = this;
            FSignedData = new TElPKCS7SignedData();
            FSignedData.FOwner = this;
            FDigestedData = new TElPKCS7DigestedData();
            FEncryptedData = new TElPKCS7EncryptedData();
            FEncryptedData.FOwner = this;
            FSignedAndEnvelopedData = new TElPKCS7SignedAndEnvelopedData();
            FAuthenticatedData = new TElPKCS7AuthenticatedData();
            FUseImplicitContent = false;
            FUseUndefSize = true;
            FNoOuterContentInfo = false;
            FAllowUnknownContentTypes = true;
            FCustomContentType = SBUtils.__Global.EmptyBuffer;
            FDisposed = false;
        }

        /// <summary>
        /// Frees the tree and each content object on the first call only. Each field goes through
        /// an object temporary because FreeAndNil takes a ref object parameter, which a typed field
        /// cannot be passed as directly, and the result is cast back into the field.
        /// </summary>
        public virtual void Dispose()
        {
            if (!FDisposed)
            {
                object tempObject = FMessage;
                SBUtils.__Global.FreeAndNil(ref tempObject);
                FMessage = tempObject as TElASN1ConstrainedTag;

                tempObject = FEnvelopedData;
                SBUtils.__Global.FreeAndNil(ref tempObject);
                FEnvelopedData = tempObject as TElPKCS7EnvelopedData;

                tempObject = FCompressedData;
                SBUtils.__Global.FreeAndNil(ref tempObject);
                FCompressedData = tempObject as TElPKCS7CompressedData;

                tempObject = FSignedData;
                SBUtils.__Global.FreeAndNil(ref tempObject);
                FSignedData = tempObject as TElPKCS7SignedData;


                tempObject = FDigestedData;
                SBUtils.__Global.FreeAndNil(ref tempObject);
                FDigestedData = tempObject as TElPKCS7DigestedData;

                tempObject = FEncryptedData;
                SBUtils.__Global.FreeAndNil(ref tempObject);
                FEncryptedData = tempObject as TElPKCS7EncryptedData;

                tempObject = FSignedAndEnvelopedData;
                SBUtils.__Global.FreeAndNil(ref tempObject);
                FSignedAndEnvelopedData = tempObject as TElPKCS7SignedAndEnvelopedData;


                tempObject = FAuthenticatedData;
                SBUtils.__Global.FreeAndNil(ref tempObject);
                FAuthenticatedData = tempObject as TElPKCS7AuthenticatedData;

                FData = null;
                FCustomContentType = null;
                FDisposed = true;
            }
        }

        /// <summary>
        /// Clears FData, FCustomContentType and the tree. The content objects and settings such as
        /// ContentType are kept.
        /// </summary>
        public void Reset()
        {
            TElPKCS7Message _this = this;
            _this.Clear();
            FMessage.Clear();
        }

        /// <summary>
        /// Checks the license key, empties the tree and the raw content, parses Buffer into
        /// FMessage, then interprets it with ProcessMessage. FContentType is not reset, which
        /// ProcessMessage relies on when NoOuterContentInfo is set. A parse failure, where
        /// LoadFromBufferSingle returns -1, clears the tree again and returns
        /// SB_ERROR_CANNOT_LOAD_PKCS7_BUFFER.
        /// </summary>
        public int LoadFromBuffer(byte[] Buffer)
        {
            TElPKCS7Message _this = this;
            SBUtils.__Global.CheckLicenseKey();

            FMessage.Clear();
            _this.Clear();

            if (FMessage.LoadFromBufferSingle(Buffer) == -1)
            {
                int Result = SB_ERROR_CANNOT_LOAD_PKCS7_BUFFER;
                FMessage.Clear();
                return Result;
            }

            return _this.ProcessMessage();
        }

        /// <summary>
        /// Rebuilds the tree with SaveMessage on every call, then returns the result of the tree's
        /// SaveToBuffer with Buffer and Size passed through. A caller that sizes its buffer with
        /// two calls rebuilds the tree twice.
        /// </summary>
        public bool SaveToBuffer(ref byte[] Buffer, ref int Size)
        {
            TElPKCS7Message _this = this;
            _this.SaveMessage();
            return FMessage.SaveToBuffer(ref Buffer, ref Size);
        }

        /// <summary>
        /// Works like LoadFromBuffer but reads from Stream and passes Count (default 0) to
        /// LoadFromStreamSingle. It sets MaxSimpleTagLength to MaxPKCS7BufferSize before reading.
        /// </summary>
        public int LoadFromStream(Stream Stream, [DefaultParameterValue(0)] int Count)
        {
            TElPKCS7Message _this = this;
            SBUtils.__Global.CheckLicenseKey();
            FMessage.Clear();
            _this.Clear();

            FMessage.MaxSimpleTagLength = MaxPKCS7BufferSize;

            if (!FMessage.LoadFromStreamSingle(Stream, Count))
            {
                int Result = SB_ERROR_CANNOT_LOAD_PKCS7_STREAM;
                FMessage.Clear();
                return Result;
            }

            return _this.ProcessMessage();
        }

        /// <summary>
        /// Rebuilds the tree with SaveMessage, then writes it to Stream.
        /// </summary>
        public void SaveToStream(Stream Stream)
        {
            TElPKCS7Message _this = this;
            _this.SaveMessage();
            FMessage.SaveToStream(Stream);
        }

        /// <summary>
        /// Set it before loading to choose the parser when NoOuterContentInfo is true, and before
        /// saving to choose the Save* branch. Loading overwrites it with the detected type.
        /// </summary>
        public TSBPKCS7ContentType ContentType
        {
            get
            {
                return FContentType;
            }

            set
            {
                FContentType = value;
            }
        }

        /// <summary>
        /// Raw content used by ctData and ctUnknown; the array is stored and returned as is.
        /// </summary>
        public byte[] Data
        {
            get
            {
                return FData;
            }

            set
            {
                FData = value;
            }
        }

        public TElPKCS7EnvelopedData EnvelopedData
        {
            get
            {
                return FEnvelopedData;
            }
        }

        public TElPKCS7CompressedData CompressedData
        {
            get
            {
                return FCompressedData;
            }
        }

        public TElPKCS7SignedData SignedData
        {
            get
            {
                return FSignedData;
            }
        }

        public TElPKCS7DigestedData DigestedData
        {
            get
            {
                return FDigestedData;
            }
        }

        public TElPKCS7EncryptedData EncryptedData
        {
            get
            {
                return FEncryptedData;
            }
        }

        public TElPKCS7SignedAndEnvelopedData SignedAndEnvelopedData
        {
            get
            {
                return FSignedAndEnvelopedData;
            }
        }

        public TElPKCS7AuthenticatedData AuthenticatedData
        {
            get
            {
                return FAuthenticatedData;
            }
        }

        /// <summary>
        /// Changes only how SaveSignedData writes non-empty content.
        /// </summary>
        public bool UseImplicitContent
        {
            get
            {
                return FUseImplicitContent;
            }

            set
            {
                FUseImplicitContent = value;
            }
        }

        /// <summary>
        /// Loading a SignedData message overwrites this to match the input.
        /// </summary>
        public bool UseUndefSize
        {
            get
            {
                return FUseUndefSize;
            }

            set
            {
                FUseUndefSize = value;
            }
        }

        /// <summary>
        /// Consulted only when parsing; saving always writes the outer ContentInfo.
        /// </summary>
        public bool NoOuterContentInfo
        {
            get
            {
                return FNoOuterContentInfo;
            }

            set
            {
                FNoOuterContentInfo = value;
            }
        }

        /// <summary>
        /// Checked only when ProcessMessage meets a content type that no branch recognises.
        /// </summary>
        public bool AllowUnknownContentTypes
        {
            get
            {
                return FAllowUnknownContentTypes;
            }

            set
            {
                FAllowUnknownContentTypes = value;
            }
        }

        /// <summary>
        /// Filled from the parsed OID for unknown content, and needed non-empty for SaveMessage to
        /// write ctUnknown content.
        /// </summary>
        public byte[] CustomContentType
        {
            get
            {
                return FCustomContentType;
            }

            set
            {
                FCustomContentType = value;
            }
        }

        /// <summary>
        /// Returns a new array holding First followed by Second, with null treated as empty. For
        /// example, lengths 2 and 3 give a 5-byte result in which Second starts at offset 2.
        /// </summary>
        private static byte[] ConcatBuffers(byte[] First, byte[] Second)
        {
            int FirstLength = First == null ? 0 : First.Length;
            int SecondLength = Second == null ? 0 : Second.Length;
            byte[] Result = new byte[FirstLength + SecondLength];
            if (FirstLength > 0)
                System.Buffer.BlockCopy(First, 0, Result, 0, FirstLength);
            if (SecondLength > 0)
                System.Buffer.BlockCopy(Second, 0, Result, FirstLength, SecondLength);
            return Result;
        }

        /// <summary>
        /// Rebuilds the bytes around the innermost content octets of a content info. Prefix
        /// collects the SEQUENCE header, the full OID encoding, the [0] header and the inner tag's
        /// header. Postfix collects two zero bytes (end-of-contents) for each indefinite-length
        /// level. With all three levels indefinite, Prefix is tag 0x80, OID, 0xA0 0x80, inner tag
        /// 0x80, and Postfix is six zero bytes.
        /// </summary>
        private void GetContentInfoPrefixAndPostfix(TElASN1ConstrainedTag EnvDataTag, ref byte[] Prefix, ref byte[] Postfix)
        {
            Postfix = SBUtils.__Global.EmptyBuffer;
            Prefix = SBUtils.__Global.EmptyBuffer;
            // Anything not shaped as an OID followed by a non-empty constructed [0] leaves both
            // buffers empty.
            if ((EnvDataTag.Count < 2 || !EnvDataTag.GetField(0).CheckType(SB_ASN1_OBJECT_ID, false)) || !EnvDataTag.GetField(1).CheckType(0xa0, true) || ((TElASN1ConstrainedTag)(EnvDataTag.GetField(1))).Count < 1)
                return;

            // An indefinite length gives a header of the tag followed by 0x80, closed by 0x00
            // 0x00. Otherwise a definite header is built from TagContentSize.
            if (EnvDataTag.UndefSize)
            {
                Prefix = new byte[] { (byte)EnvDataTag.TagId, 0x80 };
                Postfix = new byte[] { 0, 0 };
            }

            else
                Prefix = SBASN1Tree.__Global.ASN1WriteTagAndLength(EnvDataTag.TagId, EnvDataTag.TagContentSize);

            int i = 0;
            byte[] Buffer = null;
            // The OID tag is encoded whole, in two passes, and appended to Prefix.
            EnvDataTag.GetField(0).SaveToBuffer(ref Buffer, ref i);
            SBUtils.__Global.SetLength(ref Buffer, i);
            EnvDataTag.GetField(0).SaveToBuffer(ref Buffer, ref i);
            SBUtils.__Global.SetLength(ref Buffer, i);
            Prefix = ConcatBuffers(Prefix, Buffer);

            // Same rule for the [0] header. Its end-of-contents bytes go in front of any already
            // in Postfix, the nesting order, which here are all zeros.
            if (EnvDataTag.GetField(1).UndefSize)
            {
                Prefix = ConcatBuffers(Prefix, new byte[] { (byte)EnvDataTag.GetField(1).TagId, 0x80 });
                Postfix = ConcatBuffers(new byte[] { 0, 0 }, Postfix);
            }

            else
                Prefix = ConcatBuffers(Prefix, SBASN1Tree.__Global.ASN1WriteTagAndLength(EnvDataTag.GetField(1).TagId, EnvDataTag.GetField(1).TagContentSize));

            // Innermost header: an indefinite length gives the tag plus 0x80. A definite
            // constructed tag uses TagContentSize, and a primitive one uses its data source size,
            // so only the header is emitted and never the data.
            TElASN1CustomTag C1 = (EnvDataTag.GetField(1) as TElASN1ConstrainedTag).GetField(0);
            if (C1.UndefSize)
            {
                Prefix = ConcatBuffers(Prefix, new byte[] { (byte)C1.TagId, 0x80 });
                Postfix = ConcatBuffers(new byte[] { 0, 0 }, Postfix);
            }

            else if (C1.IsConstrained)
                Prefix = ConcatBuffers(Prefix, SBASN1Tree.__Global.ASN1WriteTagAndLength(C1.TagId, C1.TagContentSize));

            else
                Prefix = ConcatBuffers(Prefix, SBASN1Tree.__Global.ASN1WriteTagAndLength(C1.TagId, (C1 as TElASN1SimpleTag).DataSource.Size));
        }
    }
}
