/*
 * Translates the parameter blocks of RSA-OAEP and RSA-PSS keys between ASN.1 DER bytes and plain
 * values: hash algorithm, MGF hash, label, salt size and trailer field. The MetaClass is a
 * singleton factory for TElRSAKeyMaterial, and the outer class reaches these readers and writers
 * through its static wrappers. Each reader fills its ref outputs with defaults first, then walks
 * the optional context-tagged fields of the SEQUENCE in ascending tag order, overwriting only the
 * fields that are present. Each writer does the reverse and emits only the values that differ from
 * those defaults.
 */
using System;
using SBPKCS8;
using SBX509;
using SBMath;
using SBASN1;
using SBASN1Tree;
using SBUtils;
using SBCryptoProv;
using SBConstants;
using SBPKIBlackbox;
using SBX520Common;
using static SBUtils.__Global;
using static SBConstants.__Global;
using static SBASN1.__Global;
using static SBASN1Tree.__Global;

namespace SBPublicKeyCrypto
{
	public partial class TElRSAKeyMaterial : TElPublicKeyMaterial
	{
		public class MetaClass : TElPublicKeyMaterial.MetaClass
    {
      /// <summary>
      /// Single shared instance; GetMetaClass and the static Read/Write wrappers on the outer class
      /// all route through it.
      /// </summary>
      internal static readonly MetaClass instance = new MetaClass();
      public static MetaClass Instance { get { return instance; } }
      protected internal MetaClass() { }
			public override Type ActualType { get { return typeof(TElRSAKeyMaterial); } }
      /// <summary>
      /// Returns true for a lone NULL or a well-formed SEQUENCE, and false on any structural
      /// mismatch; outputs already assigned before a failure stay assigned.
      /// </summary>
      public bool ReadOAEPParams(byte[] InBuffer, int InBufferStart, int InBufferSize, ref int HashAlgorithm, ref int MGFHashAlgorithm, ref string StrLabel)
      {
        // Defaults apply whenever the matching field is absent, so a SEQUENCE holding only a [2]
        // label still reports SHA-1 for both hashes.
        HashAlgorithm = SB_ALGORITHM_DGST_SHA1;
        MGFHashAlgorithm = SB_ALGORITHM_DGST_SHA1;
        StrLabel = "";
        TElASN1ConstrainedTag CTag;
        TElASN1ConstrainedTag ParamsTag = new TElASN1ConstrainedTag();
        // The buffer must hold exactly one top-level element; trailing data makes Count differ
        // from 1.
        if (!ParamsTag.LoadFromBuffer(InBuffer, InBufferStart, InBufferSize))
          return false;
        if (ParamsTag.Count != 1)
          return false;
        // An encoded NULL means "all defaults" and is accepted as success.
        if (ParamsTag.GetField(0).CheckType(SB_ASN1_NULL, false))
          return true;
        if (!ParamsTag.GetField(0).CheckType(0x30, true))
          return false;
        CTag = ParamsTag.GetField(0) as TElASN1ConstrainedTag;
        // At most three fields ([0], [1], [2]) may appear.
        if (CTag.Count > 3)
          return false;
        // state records the highest field seen so far (0 none, 1 hash, 2 MGF, 3 label); each
        // branch rejects a tag whose state is already reached, so fields must be ascending and
        // none may repeat.
        int state = 0;
        for (int nextFldNum = 0; ((state < 3) && (nextFldNum < CTag.Count)); nextFldNum++)
        {
          TElASN1ConstrainedTag vTag = CTag.GetField(nextFldNum) as TElASN1ConstrainedTag;
          // Every field is an explicit wrapper holding exactly one inner element.
          if (!vTag.IsConstrained || vTag.Count != 1)
            return false;
          // [0]: an AlgorithmIdentifier SEQUENCE of one OID with an optional NULL; the OID becomes
          // HashAlgorithm.
          if (vTag.TagId == 0xA0)
          {
            if (state > 0)
              return false;
            if (!vTag.GetField(0).IsConstrained)
              return false;
            vTag = vTag.GetField(0) as TElASN1ConstrainedTag;
            if (vTag.Count > 2 || vTag.Count < 1)
              return false;
            if (!vTag.GetField(0).CheckType(SB_ASN1_OBJECT, false))
              return false;
            if (vTag.Count > 1 && !vTag.GetField(1).CheckType(SB_ASN1_NULL, false))
              return false;
            HashAlgorithm = GetHashAlgorithmByOID((vTag.GetField(0) as TElASN1SimpleTag).Content);
            state = 1;
          }
          else if (vTag.TagId == 0xA1)
          {
            // [1] is allowed after [0] but not after itself or [2].
            if (state > 1)
              return false;
            if (!vTag.GetField(0).IsConstrained)
              return false;
            vTag = vTag.GetField(0) as TElASN1ConstrainedTag;
            // The [1] content must be a pair: the mask OID, then a nested AlgorithmIdentifier for
            // its hash.
            if (vTag.Count != 2 || !vTag.GetField(0).CheckType(SB_ASN1_OBJECT, false) || !vTag.GetField(1).CheckType(0x30, true))
              return false;
            // Only MGF1 is accepted as the mask generation function; any other OID fails the whole
            // read.
            if (!CompareContent((vTag.GetField(0) as TElASN1SimpleTag).Content, SB_OID_MGF1))
              return false;
            vTag = vTag.GetField(1) as TElASN1ConstrainedTag;
            if (vTag.Count > 2 || vTag.Count < 1)
              return false;
            if (!vTag.GetField(0).CheckType(SB_ASN1_OBJECT, false))
              return false;
            if (vTag.Count > 1 && !vTag.GetField(1).CheckType(SB_ASN1_NULL, false))
              return false;
            MGFHashAlgorithm = GetHashAlgorithmByOID((vTag.GetField(0) as TElASN1SimpleTag).Content);
            state = 2;
          }
          else if (vTag.TagId == 0xA2)
          {
            // [2]: a SEQUENCE of the specified-source OID and an OCTET STRING carrying the label
            // bytes.
            if (state > 2)
              return false;
            if (!vTag.GetField(0).CheckType(0x30, true))
              return false;
            vTag = vTag.GetField(0) as TElASN1ConstrainedTag;
            if (vTag.Count != 2 || !vTag.GetField(0).CheckType(SB_ASN1_OBJECT, false))
              return false;
            if (!CompareContent((vTag.GetField(0) as TElASN1SimpleTag).Content, SB_OID_OAEP_SRC_SPECIFIED))
              return false;
            if (!vTag.GetField(1).CheckType(SB_ASN1_OCTETSTRING, false))
              return false;
            StrLabel = StringOfBytes((vTag.GetField(1) as TElASN1SimpleTag).Content);
            state = 3;
          }
          else
            return false;
        }
        // Reaching the end without a rejection means every present field was valid; an empty
        // SEQUENCE succeeds with defaults.
        return true;
      }

      /// <summary>
      /// Builds the mirror image of ReadOAEPParams: SHA-1 hashes and an empty or null label are
      /// omitted, so feeding the output back through the reader restores the two hash values.
      /// </summary>
      public byte[] WriteOAEPParams(int HashAlgorithm, int MGFHashAlgorithm, string StrLabel)
      {
        byte[] Result = SBUtils.__Global.EmptyBuffer;
        TElASN1ConstrainedTag STag = new TElASN1ConstrainedTag();
        STag.TagId = 0x30;
        TElASN1SimpleTag Tag;
        TElASN1ConstrainedTag CTag;
        // The [0] hash AlgorithmIdentifier is written with an explicit NULL parameter, which the
        // reader accepts as optional.
        if (HashAlgorithm != SB_ALGORITHM_DGST_SHA1)
        {
          CTag = STag.GetField(STag.AddField(true)) as TElASN1ConstrainedTag;
          CTag.TagId = 0xA0;
          CTag = CTag.GetField(CTag.AddField(true)) as TElASN1ConstrainedTag;
          CTag.TagId = 0x30;
          Tag = CTag.GetField(CTag.AddField(false)) as TElASN1SimpleTag;
          Tag.TagId = SB_ASN1_OBJECT;
          Tag.Content = GetOIDByHashAlgorithm(HashAlgorithm);
          Tag = CTag.GetField(CTag.AddField(false)) as TElASN1SimpleTag;
          Tag.TagId = SB_ASN1_NULL;
        }
        // [1] nests MGF1's OID and a further AlgorithmIdentifier naming the mask hash.
        if (MGFHashAlgorithm != SB_ALGORITHM_DGST_SHA1)
        {
          CTag = STag.GetField(STag.AddField(true)) as TElASN1ConstrainedTag;
          CTag.TagId = 0xA1;
          CTag = CTag.GetField(CTag.AddField(true)) as TElASN1ConstrainedTag;
          CTag.TagId = 0x30;
          Tag = CTag.GetField(CTag.AddField(false)) as TElASN1SimpleTag;
          Tag.TagId = SB_ASN1_OBJECT;
          Tag.Content = SB_OID_MGF1;
          CTag = CTag.GetField(CTag.AddField(true)) as TElASN1ConstrainedTag;
          CTag.TagId = 0x30;
          Tag = CTag.GetField(CTag.AddField(false)) as TElASN1SimpleTag;
          Tag.TagId = SB_ASN1_OBJECT;
          Tag.Content = GetOIDByHashAlgorithm(MGFHashAlgorithm);
          Tag = CTag.GetField(CTag.AddField(false)) as TElASN1SimpleTag;
          Tag.TagId = SB_ASN1_NULL;
        }
        // A null or empty label emits no [2] field.
        if (StrLabel != null && StrLabel.Length > 0)
        {
          CTag = STag.GetField(STag.AddField(true)) as TElASN1ConstrainedTag;
          CTag.TagId = 0xA2;
          CTag = CTag.GetField(CTag.AddField(true)) as TElASN1ConstrainedTag;
          CTag.TagId = 0x30;
          Tag = CTag.GetField(CTag.AddField(false)) as TElASN1SimpleTag;
          Tag.TagId = SB_ASN1_OBJECT;
          Tag.Content = SB_OID_OAEP_SRC_SPECIFIED;
          Tag = CTag.GetField(CTag.AddField(false)) as TElASN1SimpleTag;
          Tag.TagId = SB_ASN1_OCTETSTRING;
          Tag.Content = BytesOfString(StrLabel);
        }
        int OutSize = 0;
        // With every value at its default the SEQUENCE is empty, and a bare NULL is written
        // instead; the reader maps that back to defaults.
        if (STag.Count == 0)
          Result = WriteNULL();
        else
        {
          // The first save into an empty buffer only reports the needed size in OutSize; the
          // buffer is resized and saved again, and a failing second save yields an empty result.
          STag.SaveToBuffer(ref Result, ref OutSize);
          SetLength(ref Result, OutSize);
          if (!STag.SaveToBuffer(ref Result, ref OutSize))
            Result = SBUtils.__Global.EmptyBuffer;
          else
            SetLength(ref Result, OutSize);
        }
        return Result;
      }
      /// <summary>
      /// Same ordered-field walk as ReadOAEPParams, extended with [2] salt size and [3] trailer
      /// field; MGF is never changed from its default of 513.
      /// </summary>
      public bool ReadPSSParams(byte[] InBuffer, int InBufferStart, int InBufferSize, ref int HashAlgorithm, ref int SaltSize, ref int MGF, ref int MGFHashAlgorithm, ref int TrailerField)
      {
        bool Result = false;
        TElASN1ConstrainedTag STag;
        TElASN1ConstrainedTag ParamsTag = new TElASN1ConstrainedTag();
        TElASN1ConstrainedTag CTag;
        // Defaults: SHA-1 for both hashes, salt 20, MGF 513, trailer 1.
        HashAlgorithm = SB_ALGORITHM_DGST_SHA1;
        SaltSize = 20;
        MGF = 513;
        MGFHashAlgorithm = SB_ALGORITHM_DGST_SHA1;
        TrailerField = 1;
        // The load result is not checked; a failed parse is instead caught by the Count test
        // below.
        ParamsTag.LoadFromBuffer(InBuffer, InBufferStart, InBufferSize);
        if (ParamsTag.Count != 1)
          return Result;
        if (ParamsTag.GetField(0).CheckType(SB_ASN1_NULL, false))
        {
          Result = true;
          return Result;
        }
        if (!ParamsTag.GetField(0).CheckType(0x30, true))
          return Result;
        STag = ParamsTag.GetField(0) as TElASN1ConstrainedTag;
        // A SEQUENCE with more than three fields is rejected.
        if (STag.Count > 3)
          return Result;
        int nextFldNum = 0;
        // nextFldNum advances at the top of each pass, and state plays the same ordering role as
        // in ReadOAEPParams, now with four levels.
        for (int state = 0; state < 4 && nextFldNum < STag.Count; )
        {
          CTag = STag.GetField(nextFldNum) as TElASN1ConstrainedTag;
          nextFldNum = nextFldNum + 1;
          if (!CTag.IsConstrained || CTag.Count != 1)
            return Result;
          if (CTag.TagId == 0xA0)
          {
            if (state > 0)
              return Result;
            if (!CTag.GetField(0).IsConstrained)
              return Result;
            CTag = CTag.GetField(0) as TElASN1ConstrainedTag;
            if (CTag.Count > 2 || CTag.Count < 1)
              return Result;
            if (!CTag.GetField(0).CheckType(SB_ASN1_OBJECT, false))
              return Result;
            if (CTag.Count > 1 && !CTag.GetField(1).CheckType(SB_ASN1_NULL, false))
              return Result;
            HashAlgorithm = GetHashAlgorithmByOID((CTag.GetField(0) as TElASN1SimpleTag).Content);
            state = 1;
          }
          else if (CTag.TagId == 0xA1)
          {
            if (state > 1)
              return Result;
            if (!CTag.GetField(0).IsConstrained)
              return Result;
            CTag = CTag.GetField(0) as TElASN1ConstrainedTag;
            if (CTag.Count != 2 || !CTag.GetField(0).CheckType(SB_ASN1_OBJECT, false) || !CTag.GetField(1).CheckType(0x30, true))
              return Result;
            if (!CompareContent((CTag.GetField(0) as TElASN1SimpleTag).Content, SB_OID_MGF1))
              return Result;
            CTag = CTag.GetField(1) as TElASN1ConstrainedTag;
            if (CTag.Count > 2 || CTag.Count < 1)
              return Result;
            if (!CTag.GetField(0).CheckType(SB_ASN1_OBJECT, false))
              return Result;
            if (CTag.Count > 1 && !CTag.GetField(1).CheckType(SB_ASN1_NULL, false))
              return Result;
            MGFHashAlgorithm = GetHashAlgorithmByOID((CTag.GetField(0) as TElASN1SimpleTag).Content);
            state = 2;
          }
          else if (CTag.TagId == 0xA2)
          {
            if (state > 2)
              return Result;
            // [2] holds a bare INTEGER, narrowed to int for SaltSize.
            if (!CTag.GetField(0).CheckType(SB_ASN1_INTEGER, false))
              return Result;
            SaltSize = (int)ASN1ReadInteger(CTag.GetField(0) as TElASN1SimpleTag);
            state = 3;
          }
          else if (CTag.TagId == 0xA3)
          {
            if (state > 3)
              return Result;
            if (!CTag.GetField(0).CheckType(SB_ASN1_INTEGER, false))
              return Result;
            // TrailerField is written before the check, so a value other than 1 is still visible
            // to the caller even though the read returns false.
            TrailerField = (int)ASN1ReadInteger(CTag.GetField(0) as TElASN1SimpleTag);
            if (TrailerField != 1)
              return Result;
            state = 4;
          }
          else
            return Result;
        }
        return true;
      }

      /// <summary>
      /// Returns an empty buffer unless MGFAlgorithm is 513; otherwise writes a SEQUENCE in which
      /// [0] and [1] appear only for a non-SHA-1 hash and [3] only for a trailer other than 1.
      /// </summary>
      public byte[] WritePSSParams(int HashAlgorithm, int SaltSize, int MGFAlgorithm, int TrailerField)
      {
        byte[] Result = SBUtils.__Global.EmptyBuffer;
        TElASN1ConstrainedTag STag;
        TElASN1ConstrainedTag CTag;
        TElASN1SimpleTag Tag;
        if (MGFAlgorithm != 513)
          return Result;
        STag = new TElASN1ConstrainedTag();
        STag.TagId = 0x30;
        if (HashAlgorithm != SB_ALGORITHM_DGST_SHA1)
        {
          CTag = STag.GetField(STag.AddField(true)) as TElASN1ConstrainedTag;
          CTag.TagId = 0xA0;
          CTag = CTag.GetField(CTag.AddField(true)) as TElASN1ConstrainedTag;
          CTag.TagId = 0x30;
          Tag = CTag.GetField(CTag.AddField(false)) as TElASN1SimpleTag;
          Tag.TagId = SB_ASN1_OBJECT;
          Tag.Content = GetOIDByHashAlgorithm(HashAlgorithm);
          Tag = CTag.GetField(CTag.AddField(false)) as TElASN1SimpleTag;
          Tag.TagId = SB_ASN1_NULL;
        }
        // The MGF1 block depends on HashAlgorithm and uses HashAlgorithm as its mask hash, so the
        // mask hash always equals the message hash here.
        if (HashAlgorithm != SB_ALGORITHM_DGST_SHA1)
        {
          CTag = STag.GetField(STag.AddField(true)) as TElASN1ConstrainedTag;
          CTag.TagId = 0xA1;
          CTag = CTag.GetField(CTag.AddField(true)) as TElASN1ConstrainedTag;
          CTag.TagId = 0x30;
          Tag = CTag.GetField(CTag.AddField(false)) as TElASN1SimpleTag;
          Tag.TagId = SB_ASN1_OBJECT;
          Tag.Content = SB_OID_MGF1;
          CTag = CTag.GetField(CTag.AddField(true)) as TElASN1ConstrainedTag;
          CTag.TagId = 0x30;
          Tag = CTag.GetField(CTag.AddField(false)) as TElASN1SimpleTag;
          Tag.TagId = SB_ASN1_OBJECT;
          Tag.Content = GetOIDByHashAlgorithm(HashAlgorithm);
          Tag = CTag.GetField(CTag.AddField(false)) as TElASN1SimpleTag;
          Tag.TagId = SB_ASN1_NULL;
        }
        // The salt size is always written, even when it equals the reader's default of 20.
        CTag = STag.GetField(STag.AddField(true)) as TElASN1ConstrainedTag;
        CTag.TagId = 0xA2;
        Tag = CTag.GetField(CTag.AddField(false)) as TElASN1SimpleTag;
        Tag.TagId = SB_ASN1_INTEGER;
        ASN1WriteInteger(Tag, SaltSize);
        if (TrailerField != 1)
        {
          CTag = STag.GetField(STag.AddField(true)) as TElASN1ConstrainedTag;
          CTag.TagId = 0xA3;
          Tag = CTag.GetField(CTag.AddField(false)) as TElASN1SimpleTag;
          Tag.TagId = SB_ASN1_INTEGER;
          ASN1WriteInteger(Tag, TrailerField);
        }
        int OutSize = 0;
        // Two-pass save: size query, resize, then the real save; a failing save gives an empty
        // buffer.
        STag.SaveToBuffer(ref Result, ref OutSize);
        SetLength(ref Result, OutSize);
        if (!STag.SaveToBuffer(ref Result, ref OutSize))
          Result = SBUtils.__Global.EmptyBuffer;
        else
          SetLength(ref Result, OutSize);
        return Result;
      }
      /// <summary>
      /// Factory overloads forward to the matching constructors, letting generic code create RSA
      /// material from the metaclass.
      /// </summary>
      public override object @new() { return new TElRSAKeyMaterial(); }
      public override object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) { return new TElRSAKeyMaterial(Manager, Prov); }
      public override object @new(TElCustomCryptoProvider Prov) { return new TElRSAKeyMaterial(Prov); }
		}
	}
}
