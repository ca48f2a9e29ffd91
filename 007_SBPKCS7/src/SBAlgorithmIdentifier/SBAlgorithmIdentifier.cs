/*
 * Maps ASN.1 AlgorithmIdentifier structures, a SEQUENCE of an OID and optional parameters, to
 * objects and back, plus two helpers that strip or add the sign byte of INTEGER contents. The
 * static factories CreateFromBuffer, CreateFromTag and CreateByAlgorithmOID pick a subclass by
 * comparing the OID against fixed lists, then fill it through LoadFromTag or the AlgorithmOID
 * setter. Each subclass decides which OIDs it accepts through CheckAlgorithmOID, and how
 * parameters are read and written through LoadParameters and SaveParameters; the base accepts
 * none. Algorithm and AlgorithmOID are kept in step when the subclass accepts the OID: setting
 * either one looks up the other, and the RSA class also derives its hash code from the resulting
 * algorithm. Every encode or parse goes through a fresh temporary tag that is freed afterwards.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBASN1;
using SBAlgorithmIdentifier;
using SBASN1Tree;
using SBAES;

namespace SBAlgorithmIdentifier
{
  //  Utility functions
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
/// <summary>
  ///  Represents an internal unit.
  /// </summary>
  public class __Global
  {
    /// <summary>
    /// Returns a copy of a tag's content; for an ASN.1 INTEGER (tag 2) whose first byte is zero it
    /// drops that one sign byte, e.g. {0x00, 0x80} becomes {0x80}. A content of exactly {0x00}
    /// becomes an empty array, because the length is set to 0 and the copy is skipped.
    /// </summary>
    internal static byte[] ReadASN1TagData(SBASN1Tree.TElASN1SimpleTag Tag)
    {
      byte[] result = default(byte[]);
      // Null and zero-length content are both treated as empty and return the shared empty array
      // instead of a clone.
      if ((Tag.Content == null ? 0 : (((System.Array)Tag.Content).Length)) == 0)
      {
        result = SBUtils.__Global.EmptyArray;
        return result;
      }
      // Reading Content[0] is fine here because the check above guarantees at least one byte. Only
      // one leading zero is removed, so {0x00, 0x00, 0x01} yields {0x00, 0x01}.
      if (Tag.TagId == 2 && Tag.Content[0] == 0)
      {
        SBUtils.__Global.SetLength(ref result, ((System.Array)Tag.Content).Length - 1);
        if ((result == null ? 0 : (((System.Array)result).Length)) > 0)
          SBUtils.__Global.Move(Tag.Content, 1, result, 0, ((System.Array)result).Length);
      }
      else
        result = SBUtils.__Global.CloneArray(Tag.Content);
      return result;
    }

    /// <summary>
    /// Inverse of ReadASN1TagData: stores Value as the tag content and prefixes a zero byte to an
    /// INTEGER whose top bit is set, so DER does not read it as negative; e.g. {0x80, 0x01} is
    /// stored as {0x00, 0x80, 0x01}. Values already starting with 0x00 are stored unchanged, so
    /// {0x00, 0x05} comes back from ReadASN1TagData as {0x05}.
    /// </summary>
    internal static void WriteASN1TagData(SBASN1Tree.TElASN1SimpleTag Tag, byte[] Value)
    {
      if ((Value == null ? 0 : (((System.Array)Value).Length)) == 0)
      {
        // Null or empty input leaves the tag holding the shared empty buffer rather than null.
        Tag.Content = SBUtils.__Global.EmptyBuffer;
        return;
      }
      byte[] buf = default(byte[]);
      try
      {
        // Value[0] >= 128 tests the high bit of the first byte. Other tags, and integers without
        // that bit, are cloned as they are.
        if (Tag.TagId == 2 && Value[0] >= 128)
        {
          SBUtils.__Global.SetLength(ref buf, ((System.Array)Value).Length + 1);
          buf[0] = 0;
          SBUtils.__Global.Move(Value, 0, buf, 1, (Value == null ? 0 : (((System.Array)Value).Length)));
          Tag.Content = buf;
        }
        else
          Tag.Content = SBUtils.__Global.CloneArray(Value);
      }
      finally
      {
        // Clearing the local only drops this reference; Tag.Content keeps the array built above.
        buf = null;
      }
    }
  }
  
  /// <summary>
  ///  Represents a translation unit.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
  public class Unit : SBAlgorithmIdentifier.__Global
  {
  }
  
  /// <summary>
  ///  Represents a generic algorithm identifier.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
  public class TElAlgorithmIdentifier
  {
    /// <summary>
    /// OID bytes stored by SetAlgorithmOID. It holds the caller's array reference, not a copy, and
    /// starts as the empty buffer.
    /// </summary>
    internal byte[] FAlgorithmOID;
    /// <summary>
    /// Algorithm code looked up from FAlgorithmOID. 32767 is the constructor's starting value and
    /// the value SetAlgorithmOID tests before it falls back from the public-key lookup to the
    /// signature lookup.
    /// </summary>
    internal int FAlgorithm;

    /// <summary>
    /// Base parameter rule: the sequence must have exactly two fields, and the second must be ASN.1
    /// NULL (tag 5); anything else throws. LoadFromTag calls this after the OID has been accepted
    /// and stored.
    /// </summary>
    internal virtual void LoadParameters(SBASN1Tree.TElASN1ConstrainedTag Tag)
    {
      //  Load algorithm parameters.
      if ((Tag.Count != 2) || (!Tag.GetField(1).CheckType(5, false)))
        throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
    }

    /// <summary>
    /// Appends a second, simple field with tag 5 (ASN.1 NULL) after the OID field written by
    /// SaveToTag. The RSA class does not override this, so both classes emit NULL parameters and
    /// WriteParameters sees two fields.
    /// </summary>
    internal virtual void SaveParameters(SBASN1Tree.TElASN1ConstrainedTag Tag)
    {
      //  Save algorithm parameters.
      Tag.AddField(false);
      Tag.GetField(1).TagId = 5;
    }

    /// <summary>
    /// The base accepts no OID. On a plain TElAlgorithmIdentifier, SetAlgorithmOID therefore does
    /// nothing, LoadFromTag throws and IsAlgorithmSupported returns false; subclasses override this
    /// with their own OID list.
    /// </summary>
    internal virtual bool CheckAlgorithmOID(byte[] OID)
    {
      // Check whether the OID is a valid algorithm OID.
      bool result = false;
      return result;
    }

    /// <summary>
    /// Turns an algorithm code into an OID, trying the public-key table first and the signature
    /// table when that gives an empty result, then goes through SetAlgorithmOID. An OID this class
    /// rejects leaves both base fields unchanged.
    /// </summary>
    internal virtual void SetAlgorithm(int Value)
    {
      byte[] oid = SBUtils.__Global.GetOIDByPKAlgorithm(Value);
      if ((oid == null ? 0 : (((System.Array)oid).Length)) == 0)
        oid = SBUtils.__Global.GetOIDBySigAlgorithm(Value);
      SetAlgorithmOID(oid);
    }

    /// <summary>
    /// Virtual so that subclasses can derive extra state from the new OID. A rejected OID returns
    /// silently, with no exception.
    /// </summary>
    internal virtual void SetAlgorithmOID(byte[] Value)
    {
      //  Set the OID of the algorithm used.
      if (!CheckAlgorithmOID(Value))
        return;
      // When the public-key table has no entry (32767), the signature table is tried; the result
      // is stored even if it is still 32767.
      int algorithm = SBUtils.__Global.GetPKAlgorithmByOID(Value);
      if (algorithm == 32767)
        algorithm = SBUtils.__Global.GetSigAlgorithmByOID(Value);
      FAlgorithmOID = Value;
      FAlgorithm = algorithm;
    }

    /// <summary>
    /// All classification answers are false in the base. The RSA class overrides the signature,
    /// public-key and encryption answers but not the hash one.
    /// </summary>
    internal virtual bool GetIsSignatureAlgorithm()
    {
      return false;
    }

    internal virtual bool GetIsPublicKeyAlgorithm()
    {
      return false;
    }

    internal virtual bool GetIsEncryptionAlgorithm()
    {
      return false;
    }

    internal virtual bool GetIsHashAlgorithm()
    {
      return false;
    }

    /// <summary>
    /// The base reports 32767, the same value used for an unset algorithm code; the RSA class
    /// returns its HashAlgorithm instead.
    /// </summary>
    internal virtual int GetSignatureHashAlgorithm()
    {
      //  Get the hash algorithm used for signing.
      int result = 32767;
      return result;
    }

    /// <summary>
    ///  Creates an instance of TElAlgorithmIdentifier.
    /// </summary>
    public TElAlgorithmIdentifier()
    {
      //  Initializes the instance.
      FAlgorithmOID = SBUtils.__Global.EmptyBuffer;
      // Starts unset: an empty OID and 32767 as the algorithm code.
      FAlgorithm = 32767;
    }

    /// <summary>
    ///  Assigns another object to the instance.
    /// </summary>
    public virtual void Assign(TElAlgorithmIdentifier Source)
    {
      // A null Source fails this type test and throws. Any subclass instance passes, and only the
      // base fields are copied here.
      if (Source is TElAlgorithmIdentifier)
      {
        // The OID array is shared with Source, not copied.
        FAlgorithmOID = Source.FAlgorithmOID;
        FAlgorithm = Source.FAlgorithm;
      }
      else
        throw new EElAlgorithmIdentifierError("Invalid algorithm identifier");
    }

    /// <summary>
    ///  Creates a copy of the instance.
    /// </summary>
    public virtual TElAlgorithmIdentifier Clone()
    {
      // The OID chooses the concrete subclass, and Assign then copies the state. An OID found in
      // none of the lists, including the empty OID of a plain base instance, makes
      // CreateByAlgorithmOID throw.
      TElAlgorithmIdentifier result = CreateByAlgorithmOID(FAlgorithmOID);
      result.Assign(this);
      return result;
    }

    /// <summary>
    ///  Determines whether two objects represent the same type and value.
    /// </summary>
    public virtual bool Equals(TElAlgorithmIdentifier Algorithm)
    {
      // Two identifiers are equal when their full DER encodings, OID plus the parameters written
      // by SaveParameters, match byte for byte.
      bool result = false;
      byte[] buf1 = default(byte[]), buf2 = default(byte[]);
      try
      {
        int size1 = 0, size2 = 0;
        // Each object is encoded twice: the first call yields the size, the buffer is set to that
        // length, and the second call writes into it. The last SetLength trims each buffer to the
        // size actually written.
        SaveToBuffer(ref buf1, ref size1);
        // Algorithm is dereferenced directly, so it must not be null.
        Algorithm.SaveToBuffer(ref buf2, ref size2);
        SBUtils.__Global.SetLength(ref buf1, size1);
        SBUtils.__Global.SetLength(ref buf2, size2);
        SaveToBuffer(ref buf1, ref size1);
        Algorithm.SaveToBuffer(ref buf2, ref size2);
        SBUtils.__Global.SetLength(ref buf1, size1);
        SBUtils.__Global.SetLength(ref buf2, size2);
        // Encodings of different lengths are unequal without any byte comparison.
        if (size1 != size2)
          return result;
        if (size1 > 0 && SBUtils.__Global.CompareMem(buf1, 0, buf2, 0, size1))
          return true;
          else
          return result;
      }
      finally
      {
        buf1 = null;
        buf2 = null;
      }
    }

    /// <summary>
    ///  Creates an algorithm identifier from its binary representation.
    /// </summary>
    public static TElAlgorithmIdentifier CreateFromBuffer(byte[] Buffer)
    {
      // Parses Buffer as a list of top-level ASN.1 elements and expects exactly one, and that one
      // must be constructed. Extra trailing elements or a primitive element throw.
      TElAlgorithmIdentifier result = default(TElAlgorithmIdentifier);

      SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();

      try
      {
        if (!tag.LoadFromBuffer(Buffer))
          throw new EElAlgorithmIdentifierError("Invalid algorithm identifier");
        if (tag.Count != 1 || !tag.GetField(0).IsConstrained)
          throw new EElAlgorithmIdentifierError("Invalid algorithm identifier");
        result = CreateFromTag(tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
      }
      finally
      {
        // FreeAndNil takes an object by reference, so the tag goes through an object local, is
        // freed, and the nulled value is cast back.
        object T = tag;
        SBUtils.__Global.FreeAndNil(ref T);
        tag = T as SBASN1Tree.TElASN1ConstrainedTag;
      }
      return result;
    }

    /// <summary>
    ///  Creates an algorithm identifier from an ASN.1 tag.
    /// </summary>
    public static TElAlgorithmIdentifier CreateFromTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
    {
      // Same shape check as LoadFromTag: one or two fields, the first an ASN.1 OBJECT IDENTIFIER
      // (tag 6). It runs before dispatch, so a malformed tag fails before any instance is created.
      if (((Tag.Count < 1) || (Tag.Count > 2)) || (!Tag.GetField(0).CheckType(6, false)))
        throw new EElAlgorithmIdentifierError("Invalid algorithm identifier");
      // The raw OID bytes select the subclass. These lists mirror the ones in
      // CreateByAlgorithmOID, so the two factories have to be edited together.
      byte[] oid = ((Tag.GetField(0) as SBASN1Tree.TElASN1SimpleTag)).Content;
      TElAlgorithmIdentifier result = default(TElAlgorithmIdentifier);
      if (SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_RSASIGNATURE_RIPEMD160)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_MD2_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION2) 
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_SHA1_RSA)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_SHA224_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_SHA384_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_SHA512_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_EA_RSA)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_MD5))
        result = new TElRSAAlgorithmIdentifier();
      else if (SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_RSAPSS))
        result = new TElRSAPSSAlgorithmIdentifier();
      else if (SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_RSAOAEP))
        result = new TElRSAOAEPAlgorithmIdentifier();
      else if (SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_DSA)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_DSA_SHA1)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_DSA_ALT)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_DSA_SHA1_ALT))
        result = new TElDSAAlgorithmIdentifier();
      else if (SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_DH))
        result = new TElDHAlgorithmIdentifier();
      else if (SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_EC_KEY))
        result = new TElECAlgorithmIdentifier();
      else if (SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_ECDSA_SHA1)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_ECDSA_RECOMMENDED)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_ECDSA_SHA224)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_ECDSA_SHA256)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_ECDSA_SHA384)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_ECDSA_SHA512)
        || SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_ECDSA_SPECIFIED))
        result = new TElECDSAAlgorithmIdentifier();
      else
        throw new EElAlgorithmIdentifierError("Unknown algorithm identifier");
      // LoadFromTag repeats the shape check, asks the chosen subclass whether it accepts the OID
      // and reads the parameters. An OID matched here but rejected by that subclass therefore
      // still throws.
      if (result != null)
        result.LoadFromTag(Tag);
      return result;
    }

    /// <summary>
    ///  Initializes the instance for a particular algorithm type.
    /// </summary>
    public static TElAlgorithmIdentifier CreateByAlgorithm(int Algorithm)
    {
      // Uses the same lookup order as SetAlgorithm: the public-key table, then the signature table
      // when that gives an empty OID. An OID found in none of the factory lists ends in the
      // "Unknown algorithm identifier" exception.
      byte[] oid = SBUtils.__Global.GetOIDByPKAlgorithm(Algorithm);
      if ((oid == null ? 0 : (((System.Array)oid).Length)) == 0)
        oid = SBUtils.__Global.GetOIDBySigAlgorithm(Algorithm);
      return CreateByAlgorithmOID(oid);
    }

    /// <summary>
    ///  Creates an instance for a particular algorithm OID.
    /// </summary>
    public static TElAlgorithmIdentifier CreateByAlgorithmOID(byte[] OID)
    {
      // Creates the subclass for OID without parsing any parameters. Apart from the OID, the new
      // instance keeps the defaults its constructor set.
      TElAlgorithmIdentifier result = default(TElAlgorithmIdentifier);
      if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSASIGNATURE_RIPEMD160)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD2_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION2) 
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSA)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA224_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA384_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA512_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EA_RSA)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD5))
        result = new TElRSAAlgorithmIdentifier();
      else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAPSS))
        result = new TElRSAPSSAlgorithmIdentifier();
      else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAOAEP))
        result = new TElRSAOAEPAlgorithmIdentifier();
      else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA_SHA1)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA_ALT)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA_SHA1_ALT))
        result = new TElDSAAlgorithmIdentifier();
      else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DH))
        result = new TElDHAlgorithmIdentifier();
      else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_KEY))
        result = new TElECAlgorithmIdentifier();
      else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA1)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_RECOMMENDED)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA224)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA256)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA384)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA512)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SPECIFIED))
        result = new TElECDSAAlgorithmIdentifier();
      else
        throw new EElAlgorithmIdentifierError("Unknown algorithm identifier");
      // Goes through SetAlgorithmOID, so FAlgorithm, and for RSA the hash code, are derived from
      // OID. The array reference itself is kept, not copied.
      result.AlgorithmOID = OID;
      return result;
    }

    /// <summary>
    ///  Checks whether the algorithm is supported.
    /// </summary>
    public virtual bool IsAlgorithmSupported(int Algorithm)
    {
      //  Check whether "Algorithm" is a supported algorithm.
      byte[] oid = SBUtils.__Global.GetOIDByAlgorithm(Algorithm);
      // Looks up with GetOIDByAlgorithm first, whereas SetAlgorithm and CreateByAlgorithm use
      // GetOIDByPKAlgorithm, then falls back to the signature table. The answer comes from this
      // instance's CheckAlgorithmOID, so it depends on the runtime subclass.
      if ((oid == null ? 0 : (((System.Array)oid).Length)) == 0)
        oid = SBUtils.__Global.GetOIDBySigAlgorithm(Algorithm);
      return CheckAlgorithmOID(oid);
    }

    /// <summary>
    ///  Loads the structure from a buffer.
    /// </summary>
    public virtual void LoadFromBuffer(byte[] Buffer)
    {
      // Loads into this existing object, so the OID must be one this subclass accepts. Only the
      // first top-level element is used and any further ones are ignored, while CreateFromBuffer
      // requires exactly one.
      SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();
      try
      {
        if (!tag.LoadFromBuffer(Buffer))
          throw new EElAlgorithmIdentifierError("Invalid algorithm identifier");
        if (tag.Count < 1 || !tag.GetField(0).IsConstrained)
          throw new EElAlgorithmIdentifierError("Invalid algorithm identifier");
        LoadFromTag(tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
      }
      finally
      {
        object T = tag;
        SBUtils.__Global.FreeAndNil(ref T);
        tag = T as SBASN1Tree.TElASN1ConstrainedTag;
      }
    }

    /// <summary>
    ///  Saves the structure to a buffer.
    /// </summary>
    public virtual void SaveToBuffer(ref byte[] Buffer, ref int Size)
    {
      // Encodes through a temporary sequence tag. Buffer and Size follow the tag's SaveToBuffer
      // contract, which is why Equals calls this twice, once to learn the size and once to fill
      // the buffer.
      SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();
      try
      {
        SaveToTag(tag);
        tag.SaveToBuffer(ref Buffer, ref Size);
      }
      finally
      {
        object T = tag;
        SBUtils.__Global.FreeAndNil(ref T);
        tag = T as SBASN1Tree.TElASN1ConstrainedTag;
      }
    }

    /// <summary>
    ///  Loads the structure from an ASN.1 tag.
    /// </summary>
    public virtual void LoadFromTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
    {
      TElAlgorithmIdentifier _this = this;
      if ((Tag.Count < 1 || Tag.Count > 2) || (!Tag.GetField(0).CheckType(6, false)))
        throw new EElAlgorithmIdentifierError("Invalid algorithm identifier");
      // The OID is checked against this subclass before anything is stored, so a rejected OID
      // leaves the object unchanged.
      if (!CheckAlgorithmOID(((Tag.GetField(0) as SBASN1Tree.TElASN1SimpleTag)).Content))
        throw new EElAlgorithmIdentifierError("Unknown algorithm identifier");
      _this.AlgorithmOID = ((Tag.GetField(0) as SBASN1Tree.TElASN1SimpleTag)).Content;
      // Parameters are read after the OID is stored, so a parameter error throws with the new OID
      // already in place.
      LoadParameters(Tag);
    }

    /// <summary>
    ///  Saves the structure into an ASN.1 tag.
    /// </summary>
    public virtual void SaveToTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
    {
      //  Save the structure into an ASN.1 tag.
      Tag.Clear();
      // Tag 48 (0x30) is the constructed SEQUENCE header. Clear runs first so that a reused tag
      // drops its earlier fields and SaveParameters can rely on field 0 being the OID.
      Tag.TagId = 48;
      Tag.AddField(false);
      Tag.GetField(0).TagId = 6;
      ((Tag.GetField(0) as SBASN1Tree.TElASN1SimpleTag)).Content = FAlgorithmOID;
      SaveParameters(Tag);
    }

    /// <summary>
    ///  Writes algorithm parameters as a DER block.
    /// </summary>
    public virtual byte[] WriteParameters()
    {
      // Returns only the DER of the parameters field, or an empty buffer when SaveParameters added
      // nothing. For the base and RSA classes this is the encoding of NULL.
      byte[] result = default(byte[]);
      SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();
      try
      {
        SaveToTag(tag);
        if (tag.Count == 1)
          result = SBUtils.__Global.EmptyBuffer;
        else
        {
          // Two-pass encoding: the first call starts with an empty result and learns the size,
          // then the buffer is sized and the field is encoded again. The buffer is not trimmed
          // afterwards.
          int size = 0;
          tag.GetField(1).SaveToBuffer(ref result, ref size);
          SBUtils.__Global.SetLength(ref result, size);
          tag.GetField(1).SaveToBuffer(ref result, ref size);
        }
      }
      finally
      {
        object T = tag;
        SBUtils.__Global.FreeAndNil(ref T);
        tag = T as SBASN1Tree.TElASN1ConstrainedTag;
      }
      return result;
    }

    /// <summary>
    /// The setter routes through the virtual SetAlgorithmOID, so a rejected OID is ignored silently
    /// and the getter still returns the previous array.
    /// </summary>
    public byte[] AlgorithmOID
    {
      get { return FAlgorithmOID; }
      set { SetAlgorithmOID(value); }
    }
    /// <summary>
    /// The setter looks up an OID for the code and routes it through SetAlgorithmOID. The getter
    /// returns the code derived from the last accepted OID.
    /// </summary>
    public int Algorithm
    {
      get { return FAlgorithm; }
      set { SetAlgorithm(value); }
    }
    /// <summary>
    /// These read-only properties delegate to the virtual getters, so each subclass supplies its
    /// own answers.
    /// </summary>
    public int SignatureHashAlgorithm
    {
      get { return GetSignatureHashAlgorithm(); }
    }
    public bool IsSignatureAlgorithm
    {
      get { return GetIsSignatureAlgorithm(); }
    }
    public bool IsPublicKeyAlgorithm
    {
      get { return GetIsPublicKeyAlgorithm(); }
    }
    public bool IsEncryptionAlgorithm
    {
      get { return GetIsEncryptionAlgorithm(); }
    }
    public bool IsHashAlgorithm
    {
      get { return GetIsHashAlgorithm(); }
    }
  }

  /// <summary>
  ///  Represents an RSA algorithm identifier.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
  public class TElRSAAlgorithmIdentifier : TElAlgorithmIdentifier
  {
    /// <summary>
    /// Hash code paired with the current algorithm code; it is 32767 for plain RSA or any code
    /// without a pairing. The SetAlgorithmOID override and SetHashAlgorithm keep it in step.
    /// </summary>
    internal int FHashAlgorithm;

    /// <summary>
    /// Parameters are optional here: a lone OID is accepted, and a second field may be NULL (tag 5)
    /// or INTEGER (tag 2). More than two fields or any other type throws, and the INTEGER's value
    /// is not read.
    /// </summary>
    internal override void LoadParameters(SBASN1Tree.TElASN1ConstrainedTag Tag)
    {
      if (Tag.Count == 1)
        return;
      if ((Tag.Count > 2) || ((!Tag.GetField(1).CheckType(5, false)) && (!Tag.GetField(1).CheckType(2, false))))
        throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
    }

    /// <summary>
    /// Accepts the same thirteen OIDs as the RSA branch of both factories, in a different order.
    /// </summary>
    internal override bool CheckAlgorithmOID(byte[] OID)
    {
      bool result = (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EA_RSA)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD2_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION2) 
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSA) 
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA224_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA384_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA512_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSASIGNATURE_RIPEMD160)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD5));
      return result;
    }

    /// <summary>
    /// Lets the base store the OID and algorithm code, then derives FHashAlgorithm from the
    /// resulting code. The switch runs even when the base rejected the OID, so the hash code is
    /// then recomputed from the unchanged previous algorithm.
    /// </summary>
    internal override void SetAlgorithmOID(byte[] Value)
    {
      TElRSAAlgorithmIdentifier _this = this;
      
      base.SetAlgorithmOID(Value);
      // Example: an algorithm code of 8 (algSHA256) gives hash code 28932. Code 0 and any code not
      // listed here give 32767.
      switch (_this.Algorithm)
      {
        case 0: // algRSA
          FHashAlgorithm = 32767;
          break;
        case 1: // algMD2
          FHashAlgorithm = 28931;
          break;
        case 2: // algMD5
          FHashAlgorithm = 28930;
          break;
        case 3: // algSHA1
          FHashAlgorithm = 28929;
          break;
        case 7: // algSHA224
          FHashAlgorithm = 28935;
          break;
        case 8: // algSHA256
          FHashAlgorithm = 28932;
          break;
        case 9: // algSHA384
          FHashAlgorithm = 28933;
          break;
        case 10: // algSHA512
          FHashAlgorithm = 28934;
          break;
        case 13: // algMDC2
          FHashAlgorithm = 28937;
          break;
        default:
          FHashAlgorithm = 32767;
          break;
      }
    }

    //  Get/set methods.
    internal void SetHashAlgorithm(int Value)
    {
      TElRSAAlgorithmIdentifier _this = this;
      // This stored value is only provisional. Assigning Algorithm below looks up an OID and
      // re-enters the SetAlgorithmOID override, whose switch overwrites FHashAlgorithm from the
      // algorithm code it ends up with.
      FHashAlgorithm = Value;
      // Reverse of the SetAlgorithmOID switch: each known hash code maps to the algorithm code
      // that switch pairs it with, e.g. 28932 maps to 8.
      switch (FHashAlgorithm)
      {
        case 28929:
          _this.Algorithm = 3;
          break;
        case 28930:
          _this.Algorithm = 2;
          break;
        case 28931:
          _this.Algorithm = 1;
          break;
        case 28932:
          _this.Algorithm = 8;
          break;
        case 28933:
          _this.Algorithm = 9;
          break;
        case 28934:
          _this.Algorithm = 10;
          break;
        case 28935:
          _this.Algorithm = 7;
          break;
        case 28937:
          _this.Algorithm = 13;
          break;
        // An unknown hash code resets the object toward plain RSA: code 0 is assigned, and if its
        // OID is accepted the hash code stays 32767.
        default:
          FHashAlgorithm = 32767;
          _this.Algorithm = 0;
          break;
      }
    }

    /// <summary>
    /// Every accepted RSA OID counts as a signature algorithm and also as an encryption algorithm.
    /// </summary>
    internal override bool GetIsSignatureAlgorithm()
    {
      return true;
    }

    internal override bool GetIsPublicKeyAlgorithm()
    {
      TElRSAAlgorithmIdentifier _this = this;
      // Only plain RSA (code 0) is reported as a public-key algorithm; the hash-paired codes are
      // not.
      return (_this.Algorithm == 0); // algRSA
    }

    internal override bool GetIsEncryptionAlgorithm()
    {
      return true;
    }

    /// <summary>
    /// Returns HashAlgorithm, so SignatureHashAlgorithm is 32767 for plain RSA.
    /// </summary>
    internal override int GetSignatureHashAlgorithm()
    {
      TElRSAAlgorithmIdentifier _this = this;
      return _this.HashAlgorithm;
    }

    /// <summary>
    ///  Creates an instance of TElRSAAlgorithmIdentifier.
    /// </summary>
    public TElRSAAlgorithmIdentifier()
    {
      // The base constructor has already run. This sets the default OID, which goes through the
      // override to fill Algorithm and FHashAlgorithm; CreateByAlgorithmOID and CreateFromTag then
      // replace it.
      TElRSAAlgorithmIdentifier _this = this;
      _this.AlgorithmOID = SBConstants.__Global.SB_OID_RSAENCRYPTION;
    }

    /// <summary>
    ///  Assigns another object to the instance.
    /// </summary>
    public override void Assign(TElAlgorithmIdentifier Source)
    {
      // Base fields are copied before the type test, so a non-RSA source overwrites the OID and
      // algorithm code before the exception is thrown.
      base.Assign(Source);
      if (Source is TElRSAAlgorithmIdentifier)
        FHashAlgorithm = (Source as TElRSAAlgorithmIdentifier).FHashAlgorithm;
      else
        throw new EElAlgorithmIdentifierError("Invalid algorithm identifier");
    }

    /// <summary>
    /// The setter goes through SetHashAlgorithm, which also changes Algorithm and AlgorithmOID. A
    /// hash code with no pairing resets the object to plain RSA.
    /// </summary>
    public int HashAlgorithm
    {
      get { return FHashAlgorithm; }
      set
      {
        TElRSAAlgorithmIdentifier _this = this;
        _this.SetHashAlgorithm(value);
      }
    }
  }
}
