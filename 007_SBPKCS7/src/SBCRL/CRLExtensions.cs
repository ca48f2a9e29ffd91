/*
 * Defines CRL error codes, extension flag bits and OID buffers, a base extension class holding an
 * OID, a critical flag and a value, and CRL extension classes that decode and re-encode their own
 * value bytes. Setting Value runs the virtual SetValue: the base version saves the OID, calls the
 * virtual Clear (which resets the subclass fields), restores the OID, stores the bytes, and each
 * subclass then decodes those bytes into its fields. Reading Value runs the subclass GetValue,
 * which rebuilds the bytes from the fields rather than returning what was stored. Every subclass
 * here returns a fixed OID from GetOID and ignores SetOID.
 */
using System;

using SBUtils;

namespace SBConstants
{
	public struct TSSLVersion
    {
		public byte Major;
		public byte Minor;
	}
}
namespace SBCRL
{
	public class __Global
	{	
		/// <summary>
		/// Error codes run consecutively from 8705 to 8719.
		/// </summary>
		public const int SB_CRL_ERROR_INVALID_FORMAT = 8705;

		public const int SB_CRL_ERROR_BAD_SIGNATURE_ALGORITHM = 8706;

		public const int SB_CRL_ERROR_INVALID_ISSUER = 8707;

		public const int SB_CRL_ERROR_INVALID_SIGNATURE = 8708;

		public const int SB_CRL_ERROR_UNSUPPORTED_VERSION = 8709;

		public const int SB_CRL_ERROR_UNSUPPORTED_ALGORITHM = 8710;

		public const int SB_CRL_ERROR_INVALID_CERTIFICATE = 8711;

		public const int SB_CRL_ERROR_ALREADY_EXISTS = 8712;

		public const int SB_CRL_ERROR_NOT_FOUND = 8713;

		public const int SB_CRL_ERROR_PRIVATE_KEY_NOT_FOUND = 8714;

		public const int SB_CRL_ERROR_UNSUPPORTED_CERTIFICATE = 8715;

		public const int SB_CRL_ERROR_INTERNAL_ERROR = 8716;

		public const int SB_CRL_ERROR_BUFFER_TOO_SMALL = 8717;

		public const int SB_CRL_ERROR_NOTHING_TO_VERIFY = 8718;

		public const int SB_CRL_ERROR_NO_SIGNED_CRL_FOUND = 8719;

		/// <summary>
		/// CRL-level extension flags use bits 0 to 4, one bit each, so they can be combined with
		/// OR.
		/// </summary>
		public const short crlAuthorityKeyIdentifier = 0b00000001;

		public const short crlIssuerAlternativeName = 0b00000010;

		public const short crlCRLNumber = 0b00000100;

		public const short crlDeltaCRLIndicator = 0b00001000;

		public const short crlIssuingDistributionPoint = 0b00010000;

		/// <summary>
		/// Entry-level flags reuse bits 0 to 3, so they overlap the CRL-level flags above and the
		/// two groups must not be mixed in one value.
		/// </summary>
		public const short crlReasonCode = 0b00000001;

		public const short crlHoldInstructionCode = 0b00000010;

		public const short crlInvalidityDate = 0b00000100;

		public const short crlCertificateIssuer = 0b00001000;
		
		internal const double YEAR2050 = 54789;
		internal static TBufferTypeConst SB_OID_EXT_AUTHORITYKEYIDENTIFIER = "\x55\x1D\x23";

		internal static TBufferTypeConst SB_OID_EXT_ISSUERALTERNATIVENAME = "\x55\x1D\x12";

		internal static TBufferTypeConst SB_OID_EXT_CRLNUMBER = "\x55\x1D\x14";

		internal static TBufferTypeConst SB_OID_EXT_DELTACRLINDICATOR = "\x55\x1D\x1B";

		internal static TBufferTypeConst SB_OID_EXT_ISSUINGDISTRIBUTIONPOINT = "\x55\x1D\x1C";

		internal static TBufferTypeConst SB_OID_EXT_REASONCODE = "\x55\x1D\x15";

		internal static TBufferTypeConst SB_OID_EXT_HOLDINSTRUCTIONCODE = "\x55\x1D\x17";

		internal static TBufferTypeConst SB_OID_EXT_INVALIDITYDATE = "\x55\x1D\x18";

		internal static TBufferTypeConst SB_OID_EXT_CERTIFICATEISSUER = "\x55\x1D\x1D";

		internal static TBufferTypeConst SB_OID_EXT_HIC_NONE = @"";

		internal static TBufferTypeConst SB_OID_EXT_HIC_CALLISSUER = @"";

		internal static TBufferTypeConst SB_OID_EXT_HIC_REJECT = @"";


	}
}
namespace SBX509Ext
{
	public class TElCustomExtension : TSBDisposableBase
	{
		protected internal bool FCritical;

		protected internal byte[] FOID;

		protected internal byte[] FValue;

		/// <summary>
		/// Empties both buffers but leaves FCritical alone; subclasses override this to reset their
		/// own decoded fields instead.
		/// </summary>
		protected internal virtual void Clear()
		{
			SBUtils.__Global.SetLength(ref FOID, 0);
			SBUtils.__Global.SetLength(ref FValue, 0);
		}
		
		/// <summary>
		/// Does nothing for a non-critical extension, so parsers call this on malformed input and
		/// carry on when the extension may be ignored.
		/// </summary>
		protected internal void RaiseInvalidExtensionError()
		{
			TElCustomExtension extension = this;
			if (extension.Critical)
				throw new EElCertificateError("Unrecognized critical certificate extension");
		}

		protected internal virtual byte[] GetOID() => FOID;
		
		protected internal virtual void SetOID(byte[] Value) => FOID = SBUtils.__Global.CloneBuffer(Value);

		/// <summary>
		/// Clear is virtual and may empty FOID (the base version does), so the OID is saved first
		/// and put back afterwards; in subclasses this Clear call is what resets the decoded fields
		/// before they are parsed again.
		/// </summary>
		protected internal virtual void SetValue(byte[] Value)
		{
			byte[] oid = FOID;
			Clear();
			FOID = oid;
			FValue = SBUtils.__Global.CloneBuffer(Value);
		}
		
		protected internal virtual byte[] GetValue() => FValue;
		
		public TElCustomExtension()
		{
			SBUtils.__Global.SetLength(ref FOID, 0);
			SBUtils.__Global.SetLength(ref FValue, 0);
		}
		
		/// <summary>
		/// Builds a SEQUENCE (tag 48) of three primitive fields in order: the OID (tag 6), a
		/// BOOLEAN (tag 1) that is written even when false, and an OCTET STRING (tag 4) holding the
		/// encoded value.
		/// </summary>
		public virtual void SaveToTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			TElCustomExtension extension = this;
			Tag.TagId = 48;
			SBASN1Tree.TElASN1SimpleTag field = Tag.GetField(Tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			field.TagId = 6;
			field.Content = extension.OID;
			field = Tag.GetField(Tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			field.TagId = 1;
			// The BOOLEAN content is one byte, 0xFF for true and 0x00 for false.
			if (extension.Critical)
				field.Content = SBUtils.__Global.GetByteArrayFromByte(0xFF);
			else
				field.Content = SBUtils.__Global.GetByteArrayFromByte(0);

			field = Tag.GetField(Tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			field.TagId = 4;
			// Value goes through the virtual GetValue, so for a subclass this is its freshly
			// rebuilt encoding.
			field.Content = SBUtils.__Global.CloneBuffer(extension.Value);
		}

		public bool Critical
		{
			get => FCritical;
			set => FCritical = value;
		}
		
		public byte[] OID
		{
			get => GetOID();
			set => SetOID(value);
		}
		
		public byte[] Value
		{
			get => GetValue();
			set => SetValue(value);
		}
	}
}
namespace SBCRL
{
    using SBUtils;
    using SBX509Ext;

    /// <summary>
    /// Holds the three optional parts of an authority key identifier: a key id, an issuer name set
    /// and a serial number.
    /// </summary>
    public class TElAuthorityKeyIdentifierCRLExtension : TElCustomExtension
	{
		private byte[] FKeyIdentifier;

		private TElGeneralNames FAuthorityCertIssuer;

		private byte[] FAuthorityCertSerial;

		/// <summary>
		/// Controls whether GetValue writes the issuer; it is exposed as IssuerSet and is set by
		/// SetValue when an issuer field is parsed.
		/// </summary>
		private bool FSaveIssuer;

		/// <summary>
		/// Called from base.SetValue before parsing, so each new value starts with empty key id,
		/// empty serial, an empty issuer and IssuerSet false.
		/// </summary>
		protected internal override void Clear()
		{
			TElAuthorityKeyIdentifierCRLExtension extension = this;
			SBUtils.__Global.SetLength(ref FKeyIdentifier, 0);
			SBUtils.__Global.SetLength(ref FAuthorityCertSerial, 0);
			FAuthorityCertIssuer.Clear();
			extension.IssuerSet = false;
		}
		
		protected internal override byte[] GetOID() => (byte[])__Global.SB_OID_EXT_AUTHORITYKEYIDENTIFIER;
		
		protected internal override void SetOID(byte[] Value)
		{
			//nothing to do
		}
		
		/// <summary>
		/// The input must be one top-level constructed SEQUENCE (tag 48); inside it the fields are
		/// optional but only read in order: [0] primitive key id (tag 128), then [1] constructed
		/// issuer (tag 161), then [2] primitive serial (tag 130). For example, a sequence holding
		/// only [0] and [2] sets the key id, skips the issuer check, and sets the serial.
		/// </summary>
		protected internal override void SetValue(byte[] Value)
		{
			TElAuthorityKeyIdentifierCRLExtension extension = this;
			base.SetValue(Value);
			SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				// A buffer that fails to load, or loads to anything but a single SEQUENCE, falls
				// to RaiseInvalidExtensionError, which throws only for a critical extension;
				// otherwise the fields stay as Clear left them.
				if (tag.LoadFromBuffer(Value))
				{
					if ((tag.Count == 1) && tag.GetField(0).CheckType(48, true))
					{
						SBASN1Tree.TElASN1ConstrainedTag sequence = tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
						int index = 0;
						if ((index < sequence.Count) && sequence.GetField(index).CheckType(128, false))
						{
							// Keeps the Content array from the parsed tag, which is freed in the
							// finally block below.
							FKeyIdentifier = (sequence.GetField(index) as SBASN1Tree.TElASN1SimpleTag).Content;
							index++;
						}

						if ((index < sequence.Count) && sequence.GetField(index).CheckType(161, true))
						{
							FAuthorityCertIssuer.LoadFromTag(sequence.GetField(index) as SBASN1Tree.TElASN1ConstrainedTag, true);
							extension.IssuerSet = true;
							index++;
						}

						// A field that is out of order or carries another tag ends reading here
						// without an error, so trailing fields are ignored.
						if ((index < sequence.Count) && sequence.GetField(index).CheckType(130, false))
							FAuthorityCertSerial = (sequence.GetField(index) as SBASN1Tree.TElASN1SimpleTag).Content;
					}
					else
						extension.RaiseInvalidExtensionError();
				}
				else
					extension.RaiseInvalidExtensionError();
			}
			finally
			{
				// FreeAndNil takes an object by reference, hence the round trip through an object
				// variable.
				object tagObject = tag;
				SBUtils.__Global.FreeAndNil(ref tagObject);
				tag = tagObject as SBASN1Tree.TElASN1ConstrainedTag;
			}
		}
		
		/// <summary>
		/// Rebuilds the sequence from the current fields, writing each part only if present: key id
		/// when non-empty, issuer only when IssuerSet is true, serial when non-empty. With every
		/// part absent the result is an empty SEQUENCE.
		/// </summary>
		protected internal override byte[] GetValue()
		{
			SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();
			tag.TagId = 48;
			byte[] keyIdentifier = FKeyIdentifier;
			int keyIdentifierLength;
			if (keyIdentifier != null)
				keyIdentifierLength = keyIdentifier.Length;
			else
			{
				keyIdentifierLength = 0;
			}
			
			SBASN1Tree.TElASN1ConstrainedTag issuerTag;
			SBASN1Tree.TElASN1SimpleTag field;
			if (keyIdentifierLength > 0)
			{
				field = tag.GetField(tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				field.TagId = 128;
				field.Content = SBUtils.__Global.CloneBuffer(FKeyIdentifier);
			}

			if (FSaveIssuer)
			{
				issuerTag = tag.GetField(tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
				FAuthorityCertIssuer.SaveToTag(issuerTag);
				// Set after SaveToTag so that any tag id written by SaveToTag is replaced with the
				// context tag [1].
				issuerTag.TagId = 161;
			}

			byte[] serial = FAuthorityCertSerial;
			int serialLength;
			if (serial != null)
				serialLength = serial.Length;
			else
			{
				serialLength = 0;
			}
			
			if (serialLength > 0)
			{
				field = tag.GetField(tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				field.TagId = 130;
				field.Content = SBUtils.__Global.CloneBuffer(FAuthorityCertSerial);
			}

			// SaveToBuffer is called first with an empty buffer and size 0, which updates size;
			// the buffer is then sized to that value and written again, and finally trimmed to the
			// size reported by the second call.
			int size = 0;
			byte[] buffer = null;
			SBUtils.__Global.SetLength(ref buffer, size);
			tag.SaveToBuffer(ref buffer, ref size);
			SBUtils.__Global.SetLength(ref buffer, size);
			tag.SaveToBuffer(ref buffer, ref size);
			SBUtils.__Global.SetLength(ref buffer, size);
			object tagObject = tag;
			SBUtils.__Global.FreeAndNil(ref tagObject);
			tag = tagObject as SBASN1Tree.TElASN1ConstrainedTag;
			return buffer;
		}
		
		/// <summary>
		/// The issuer object is owned by this extension and freed only on an explicit dispose;
		/// base.Dispose runs in finally so it happens even if freeing throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!(this.Disposed))
			{
				try
				{
					if (Disposing)
					{
						object issuerObject = FAuthorityCertIssuer;
						SBUtils.__Global.FreeAndNil(ref issuerObject);
						FAuthorityCertIssuer = issuerObject as TElGeneralNames;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		/// <summary>
		/// The issuer container is created here and never replaced, so AuthorityCertIssuer has no
		/// setter and is filled in place.
		/// </summary>
		public TElAuthorityKeyIdentifierCRLExtension()
		{
			TElAuthorityKeyIdentifierCRLExtension extension = this;
			FAuthorityCertIssuer = new TElGeneralNames();
			extension.IssuerSet = false;
		}

		public byte[] KeyIdentifier
		{
			get => FKeyIdentifier;
			// Keeps the caller's array reference, so later changes to that array show up in the
			// next encoded value.
			set => FKeyIdentifier = value;
		}

		public TElGeneralNames AuthorityCertIssuer
		{
			get => FAuthorityCertIssuer;
		}

		public byte[] AuthorityCertSerial
		{
			get => FAuthorityCertSerial;
			set => FAuthorityCertSerial = value;
		}

		public bool IssuerSet
		{
			get => FSaveIssuer;
			set => FSaveIssuer = value;
		}
	}

	/// <summary>
	/// Holds a CRL number as big-endian bytes, read and written as a DER INTEGER with a one-byte
	/// length.
	/// </summary>
	public class TElCRLNumberCRLExtension : TElCustomExtension
	{
		private byte[]FBinaryNumber;

		protected internal override void Clear()
		{
			FBinaryNumber = SBUtils.__Global.EmptyBuffer;
		}

		protected internal override byte[] GetOID() => (byte[])__Global.SB_OID_EXT_CRLNUMBER;
		
		protected internal override void SetOID(byte[] Value)
		{
			//nothing to do
		}
		
		/// <summary>
		/// Only accepts INTEGER tag 2 with a short-form length byte that fits in the buffer;
		/// anything else returns early, leaving the empty buffer that Clear set. For example, {2,
		/// 2, 0x01, 0x00} gives the number bytes {0x01, 0x00}.
		/// </summary>
		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			if ((Value == null) || (Value.Length < 2) || (Value[0] != 2))
				return;

			int length = Value[1];
			if (length > Value.Length - 2)
				return;

			byte[] number = null;
			SBUtils.__Global.SetLength(ref number, length);
			SBUtils.__Global.Move(Value as Array, 2, number as Array, 0, length);
			FBinaryNumber = SBUtils.__Global.CloneBuffer(number);
		}
		
		protected internal override byte[] GetValue()
		{
			byte[] number = FBinaryNumber;
			int numberLength;
			if (number != null)
				numberLength = number.Length;
			else
			{
				numberLength = 0;
			}

			byte[] result = null;
			// An empty number is written as INTEGER 0, {2, 1, 0}, rather than as a zero-length
			// INTEGER.
			if (numberLength == 0)
			{
				SBUtils.__Global.SetLength(ref result, 3);
                result[0] = 2;
				result[1] = 1;
				result[2] = 0;
			}
			else
			{
				int headerLength = 2;
				byte[] sizeSource = FBinaryNumber;
				int contentLength;
				if (sizeSource != null)
					contentLength = sizeSource.Length;
				else
				{
					contentLength = 0;
				}
				
				SBUtils.__Global.SetLength(ref result, headerLength + contentLength);
				result[0] = 2;
				byte[] target = result;
				int lengthIndex = 1;
				byte[] lengthSource = FBinaryNumber;
				int lengthByte;
				if (lengthSource != null)
					lengthByte = lengthSource.Length;
				else
				{
					lengthByte = 0;
				}
				
				// The length goes into a single byte, so only short-form lengths are produced.
				target[lengthIndex] = (byte)lengthByte;
				Array source = FBinaryNumber as Array;
				int sourceIndex = 0;
				Array destination = result as Array;
				int destinationIndex = 2;
				byte[] countSource = FBinaryNumber;
				int count;
				if (countSource != null)
					count = countSource.Length;
				else
				{
					count = 0;
				}
				
				SBUtils.__Global.Move(source, sourceIndex, destination, destinationIndex, count);
			}
			return result;
		}
		
		/// <summary>
		/// Reads the bytes as big-endian, starting from the last byte with shift 0 and adding 8
		/// bits per step. For {0x01, 0x02}: 0x02 | (0x01 &lt;&lt; 8) = 258. An empty buffer gives
		/// 0.
		/// </summary>
		protected internal int GetNumber()
		{
			byte[] number = FBinaryNumber;
			int numberLength;
			if (number != null)
				numberLength = number.Length;
			else
			{
				numberLength = 0;
			}

			int shift, index, result;
			if (numberLength == 0)
				result = 0;
			else
			{
				byte[] checkSource = FBinaryNumber;
				int checkLength;
				if (checkSource != null)
					checkLength = checkSource.Length;
				else
				{
					checkLength = 0;
				}
				
				// Up to four bytes fit in an int; five or more throw EElCRLError instead of being
				// truncated.
				if (checkLength < 5)
				{
					result = 0;
					shift = 0;
					int lowBound = 1;
					byte[] loopSource = FBinaryNumber;
					int loopLength;
					if (loopSource != null)
						loopLength = loopSource.Length;
					else
					{
						loopLength = 0;
					}
					
					index = loopLength;
					if (index >= lowBound)
					{
						lowBound--;
						do
						{
							// Bytes are promoted to int before the shift, so a fourth byte of 0x80
							// or more lands in the sign bit and gives a negative result.
							result |= FBinaryNumber[index - 1] << shift;
							shift += 8;
							index--;
						}
						while (index != lowBound);
					}
				}
				else
					throw new EElCRLError("Number is too long to fit into 32 bit integer");
			}

			return result;
		}
		
		/// <summary>
		/// Writes the int as four big-endian bytes, then drops leading zero bytes. For 258: {0, 0,
		/// 1, 2} becomes {1, 2}. Zero becomes an empty buffer, which GetValue encodes as {2, 1, 0}.
		/// </summary>
		protected internal void SetNumber(int Value)
		{
			byte[] bytes = null;
			if (Value == 0)
				SBUtils.__Global.SetLength(ref FBinaryNumber, 0);
			else
			{
				SBUtils.__Global.SetLength(ref bytes, 4);
				bytes[0] = (byte)((Value >> 24) & 255);
				bytes[1] = (byte)((Value >> 16) & 255);
				bytes[2] = (byte)((Value >> 8) & 255);
				bytes[3] = (byte)(Value & 255);
				int skip = 0;
				while (true)
				{
					// Value is non-zero here, so at least one byte is non-zero and skip stops
					// before reaching 4, keeping the index in range. A negative value has a
					// non-zero top byte and keeps all four bytes.
					if (!((bytes[skip] == 0) && (skip < 4)))
						break;

					skip++;
				};
				
				SBUtils.__Global.SetLength(ref FBinaryNumber, 4 - skip);
				Array source = bytes as Array;
				int sourceIndex = skip;
				Array destination = FBinaryNumber as Array;
				int destinationIndex = 0;
				byte[] target = FBinaryNumber;
				int count;
				if (target != null)
					count = target.Length;
				else
				{
					count = 0;
				}
				
				SBUtils.__Global.Move(source, sourceIndex, destination, destinationIndex, count);
			}
		}

		public TElCRLNumberCRLExtension()
		{
			//nothing to do
		}
		
		public int Number
		{
			get
			{
				TElCRLNumberCRLExtension extension = this;
				return extension.GetNumber();
			}

			set
			{
				TElCRLNumberCRLExtension extension = this;
				extension.SetNumber(value);
			}
		}

		/// <summary>
		/// Gets and sets the stored array reference directly, with no length check; GetNumber
		/// applies the four-byte limit only when read.
		/// </summary>
		public byte[] BinaryNumber
		{
			get => FBinaryNumber;
			set => FBinaryNumber = value;
		}
	}

	/// <summary>
	/// Stores its number exactly as the CRL number extension does, in big-endian bytes with the
	/// same INTEGER encoding and int conversion; only the OID differs.
	/// </summary>
	public class TElDeltaCRLIndicatorCRLExtension : TElCustomExtension
    {
        private byte[] FBinaryNumber;

		protected internal override void Clear()
		{
			FBinaryNumber = SBUtils.__Global.EmptyBuffer;
		}

		protected internal override byte[] GetOID() => (byte[])__Global.SB_OID_EXT_DELTACRLINDICATOR;
		
		protected internal override void SetOID(byte[] Value)
		{
			//nothing to do
		}
		
		/// <summary>
		/// Same rules as the CRL number parser: INTEGER tag 2 and a length byte that fits, or the
		/// number stays empty.
		/// </summary>
		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			if ((Value == null) || (Value.Length < 2) || (Value[0] != 2))
				return;

			int length = Value[1];
			if (length > Value.Length - 2)
				return;

			byte[] number = null;
			SBUtils.__Global.SetLength(ref number, length);
			SBUtils.__Global.Move(Value as Array, 2, number as Array, 0, length);
			FBinaryNumber = SBUtils.__Global.CloneBuffer(number);
		}
		
		protected internal override byte[] GetValue()
		{
			byte[] number = FBinaryNumber;
			int numberLength;
			if (number != null)
				numberLength = number.Length;
			else
			{
				numberLength = 0;
			}

			byte[] result = null;
			// Empty is written as INTEGER 0, {2, 1, 0}.
			if (numberLength == 0)
			{
				SBUtils.__Global.SetLength(ref result, 3);
                result[0] = 2;
				result[1] = 1;
				result[2] = 0;
			}
			else
			{
				int headerLength = 2;
				byte[] sizeSource = FBinaryNumber;
				int contentLength;
				if (sizeSource != null)
					contentLength = sizeSource.Length;
				else
				{
					contentLength = 0;
				}
				
				SBUtils.__Global.SetLength(ref result, headerLength + contentLength);
				result[0] = 2;
				byte[] target = result;
				int lengthIndex = 1;
				byte[] lengthSource = FBinaryNumber;
				int lengthByte;
				if (lengthSource != null)
					lengthByte = lengthSource.Length;
				else
				{
					lengthByte = 0;
				}
				
				target[lengthIndex] = (byte)lengthByte;
				Array source = FBinaryNumber as Array;
				int sourceIndex = 0;
				Array destination = result as Array;
				int destinationIndex = 2;
				byte[] countSource = FBinaryNumber;
				int count;
				if (countSource != null)
					count = countSource.Length;
				else
				{
					count = 0;
				}
				
				SBUtils.__Global.Move(source, sourceIndex, destination, destinationIndex, count);
			}
			return result;
		}
		
		/// <summary>
		/// Big-endian read of up to four bytes; {0x00, 0xFF} gives 255, and five or more bytes
		/// throw.
		/// </summary>
		protected internal int GetNumber()
		{
			byte[] number = FBinaryNumber;
			int numberLength;
			if (number != null)
				numberLength = number.Length;
			else
			{
				numberLength = 0;
			}

			int shift, index, result;
			if (numberLength == 0)
				result = 0;
			else
			{
				byte[] checkSource = FBinaryNumber;
				int checkLength;
				if (checkSource != null)
					checkLength = checkSource.Length;
				else
				{
					checkLength = 0;
				}
				
				if (checkLength < 5)
				{
					result = 0;
					shift = 0;
					int lowBound = 1;
					byte[] loopSource = FBinaryNumber;
					int loopLength;
					if (loopSource != null)
						loopLength = loopSource.Length;
					else
					{
						loopLength = 0;
					}
					
					index = loopLength;
					if (index >= lowBound)
					{
						lowBound--;
						do
						{
							result |= FBinaryNumber[index - 1] << shift;
							shift += 8;
							index--;
						}
						while (index != lowBound);
					}
				}
				else
					throw new EElCRLError("Number is too long to fit into 32 bit integer");
			}

			return result;
		}
		
		/// <summary>
		/// Same four-byte split as the CRL number; for 65536, {0, 1, 0, 0} becomes {1, 0, 0}.
		/// </summary>
		protected internal void SetNumber(int Value)
		{
			byte[] bytes = null;
			if (Value == 0)
				SBUtils.__Global.SetLength(ref FBinaryNumber, 0);
			else
			{
				SBUtils.__Global.SetLength(ref bytes, 4);
				bytes[0] = (byte)((Value >> 24) & 255);
				bytes[1] = (byte)((Value >> 16) & 255);
				bytes[2] = (byte)((Value >> 8) & 255);
				bytes[3] = (byte)(Value & 255);
				int skip = 0;
				while (true)
				{
					if (!((bytes[skip] == 0) && (skip < 4)))
						break;

					skip++;
				};
				
				SBUtils.__Global.SetLength(ref FBinaryNumber, 4 - skip);
				Array source = bytes as Array;
				int sourceIndex = skip;
				Array destination = FBinaryNumber as Array;
				int destinationIndex = 0;
				byte[] target = FBinaryNumber;
				int count;
				if (target != null)
					count = target.Length;
				else
				{
					count = 0;
				}
				
				SBUtils.__Global.Move(source, sourceIndex, destination, destinationIndex, count);
			}
		}

		public TElDeltaCRLIndicatorCRLExtension()
		{
			//nothing to do
		}
		
		public int Number
		{
			get
			{
				TElDeltaCRLIndicatorCRLExtension extension = this;
				return extension.GetNumber();
			}

			set
			{
				TElDeltaCRLIndicatorCRLExtension extension = this;
				extension.SetNumber(value);
			}
		}

		public byte[] BinaryNumber
		{
			get => FBinaryNumber;
			set => FBinaryNumber = value;
		}
	}

	/// <summary>
	/// Keeps the reason as a bit flag in FReason, where ReasonFlags[code] is 1 shifted left by the
	/// ENUMERATED code, and tracks code 8 separately in FRemoveFromCRL.
	/// </summary>
	public class TElReasonCodeCRLExtension : TElCustomExtension
    {
        static readonly int[] ReasonFlags =new int[]{1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024};
		private int FReason;

		private bool FRemoveFromCRL;

		/// <summary>
		/// Reason 1 is the flag for code 0; this runs from base.SetValue, so RemoveFromCRL is reset
		/// before every parse.
		/// </summary>
		protected internal override void Clear()
		{
			FReason = 1;
			FRemoveFromCRL = false;
		}

		protected internal override byte[] GetOID() => (byte[])__Global.SB_OID_EXT_REASONCODE;
		
		protected internal override void SetOID(byte[] Value)
		{
			//nothing to do
		}
		
		/// <summary>
		/// Expects ENUMERATED tag 10 and at least three bytes; only the first content byte is read.
		/// For {10, 1, 5}, code 5 gives FReason = 32, and GetValue turns it back into {10, 1, 5}.
		/// </summary>
		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			FReason = 1;
			byte[] buffer = Value;
			int length;
			if (Value != null)
				length = buffer.Length;
			else
			{
				length = 0;
			}

			if ((length > 2) && (Value[0] == 10))
			{
				byte code;
				// A zero length byte is read as code 0.
				if (Value[1] >= 1)
					code = Value[2];
				else
					code = 0;

				// Codes above 10 leave FReason at 1; the ReasonFlags lookup is limited to indexes
				// 0 to 10.
				if (code <= 10)
				{
					FReason = ReasonFlags[code];
					if (code == 8)
						FRemoveFromCRL = true;
				}
				else
					FRemoveFromCRL = false;
            }
		}
		
		/// <summary>
		/// Always produces three bytes, {10, 1, code}. RemoveFromCRL takes precedence and gives
		/// code 8 whatever FReason holds; otherwise the flags 2, 4, 8, 16, 32, 64, 512 and 1024 map
		/// back to codes 1 to 6, 9 and 10, and every other FReason value, 1 among them, gives code
		/// 0.
		/// </summary>
		protected internal override byte[] GetValue()
		{
			byte[] result = null;
			byte code;
			if (FRemoveFromCRL)
				code = 8;
			else
			{
				if (FReason == 2)
					code = 1;
				else
				{
					if (FReason == 4)
						code = 2;
					else
					{
						if (FReason == 8)
							code = 3;
						else
						{
							if (FReason == 16)
								code = 4;
							else
							{
								if (FReason == 32)
									code = 5;
								else
								{
									if (FReason == 64)
										code = 6;
									else if (FReason == 512)
										code = 9;
									else if (FReason == 1024)
										code = 10;
									else
										code = 0;
								}
							}
						}
					}
				}
			}

			SBUtils.__Global.SetLength(ref result, 3);
			result[0] = 10;
			result[1] = 1;
			result[2] = code;
			return result;
		}

		public TElReasonCodeCRLExtension()
		{
			//nothing to do
		}
		
		public int Reason
		{
			get => FReason;
			set => FReason = value;
		}

		public bool RemoveFromCRL
		{
			get => FRemoveFromCRL;
			set => FRemoveFromCRL = value;
		}
	}
	
	/// <summary>
	/// Stores a hold instruction as one of three codes, matched to OID constants when decoding and
	/// rebuilt from them when encoding.
	/// </summary>
	public class TElHoldInstructionCodeCRLExtension : TElCustomExtension
	{
		private TElInstructionCode FCode;

		protected internal override void Clear() => FCode = TElInstructionCode.icNone;
		
		protected internal override byte[] GetOID() => (byte[])__Global.SB_OID_EXT_HOLDINSTRUCTIONCODE;
		
		protected internal override void SetOID(byte[] Value)
		{
			//nothing to do
		}
		
		/// <summary>
		/// Needs more than three bytes, tag 6 and an OID length that fits in the rest of the
		/// buffer; the OID is then checked against the call-issuer constant first, then reject, and
		/// any other OID or bad input gives icNone.
		/// </summary>
		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			byte[] buffer = Value;
			int length;
			if (Value != null)
				length = buffer.Length;
			else
			{
				length = 0;
			}

			int oidLength;
			byte[] oid = null;
			if ((length > 3) && (Value[0] == 6) && (Value[1] <= length - 2))
			{
				oidLength = Value[1];
				SBUtils.__Global.SetLength(ref oid, oidLength);
				SBUtils.__Global.Move(Value as Array, 2, oid as Array, 0, oidLength);
				if (SBUtils.__Global.CompareContent(oid, __Global.SB_OID_EXT_HIC_CALLISSUER))
					FCode = TElInstructionCode.icCallIssuer;
				else
				{
					if (SBUtils.__Global.CompareContent(oid, __Global.SB_OID_EXT_HIC_REJECT))
						FCode = TElInstructionCode.icReject;
					else
						FCode = TElInstructionCode.icNone;
				}
            }
			else
				FCode = TElInstructionCode.icNone;
		}
		
		/// <summary>
		/// Builds tag 6, a one-byte length and the OID bytes for the current code, so the OID
		/// constants must stay under 256 bytes.
		/// </summary>
		protected internal override byte[] GetValue()
		{
			if (FCode == TElInstructionCode.icNone)
				return (byte[])((TBufferTypeConst)(byte)6 + (TBufferTypeConst)(byte)__Global.SB_OID_EXT_HIC_NONE.Length() + __Global.SB_OID_EXT_HIC_NONE);
			else
			{
				if (FCode == TElInstructionCode.icCallIssuer)
					return (byte[])((TBufferTypeConst)(byte)6 + (TBufferTypeConst)(byte)__Global.SB_OID_EXT_HIC_CALLISSUER.Length() + __Global.SB_OID_EXT_HIC_CALLISSUER);
				else
					return (byte[])((TBufferTypeConst)(byte)6 + (TBufferTypeConst)(byte)__Global.SB_OID_EXT_HIC_REJECT.Length() + __Global.SB_OID_EXT_HIC_REJECT);
			}
		}

		public TElHoldInstructionCodeCRLExtension()
		{
			//nothing to do
		}
		
		/// <summary>
		/// Setting Code is not checked; any value other than icNone and icCallIssuer is encoded
		/// with the reject OID.
		/// </summary>
		public TElInstructionCode Code
		{
			get => FCode;
			set => FCode = value;
		}
	}
}
