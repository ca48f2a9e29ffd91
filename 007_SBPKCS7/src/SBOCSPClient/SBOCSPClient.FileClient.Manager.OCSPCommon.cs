/*
 * Lets application code answer OCSP requests in place of a network transport, picks an OCSP client
 * for a location through registered factories, and defines OCSP status codes, error codes, reason
 * conversions and exception types. TElFileOCSPClient builds a request with the inherited
 * CreateRequest and hands it to the OnOCSPValidationNeeded handler as a stream. It then copies
 * whatever the handler wrote to the answer stream into Reply and passes it to ProcessReply.
 * TElOCSPClientManager keeps a list of factories, asks each in list order whether it supports a
 * location, and lets the first match create the client. PerformRequest returns the __Global
 * SB_OCSP_ERROR_* codes when the handler is missing or gives no usable answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace SBOCSPClient
{
	using SBUtils;
	using SBX509;
	using SBOCSPCommon;
	using TBytes = System.Byte[];
	
	//**************************************************************************
	// TElFileOCSPClient
	//**************************************************************************
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	
	public class TElFileOCSPClient : TElOCSPClient
	{
		/// <summary>
		/// Backing delegate for OnOCSPValidationNeeded; while it is null, PerformRequest fails at
		/// once.
		/// </summary>
		private TSBOCSPValidationNeededEvent FOnOCSPValidationNeeded;
		
		/// <summary>
		/// Always false, so any lookup that routes by location through this method never selects
		/// this client.
		/// </summary>
		public override bool SupportsLocation(String URI)
		{
			return false;
		}
		
		/// <summary>
		/// Returns an SB_OCSP_ERROR_* code when it stops before parsing; otherwise returns
		/// ProcessReply's result, which also fills ServerResult. Reply is resized to the answer
		/// length.
		/// </summary>
		public override int PerformRequest(ref short ServerResult, ref TBytes Reply)
		{
			int Result = 0;
			TBytes RequestData = null;
			System.IO.MemoryStream RequestStream, AnswerStream;

			// Checked first, so no streams are allocated when no handler can answer.
			if (FOnOCSPValidationNeeded == null)
			{
				Result = SBOCSPCommon.__Global.SB_OCSP_ERROR_NO_EVENT_HANDLER;

				return Result;
			}

			RequestStream = new System.IO.MemoryStream();
			try
			{
				AnswerStream = new System.IO.MemoryStream();
				try
				{
					// If RequestData stays null, the null-guarded length makes the write add
					// nothing.
					this.CreateRequest(ref RequestData);
					RequestStream.Write(RequestData, 0, RequestData != null ? RequestData.Length : 0);
					// Rewound so the handler reads the request from its start, not from the end
					// where writing left the position.
					RequestStream.Position = 0;

					// The handler can change Cancel through the ref parameter, and the value left
					// after the call decides whether the answer is used or NO_REPLY is returned.
					TSBBoolean Cancel = TSBBoolean.bTrue;

					FOnOCSPValidationNeeded(this,URL,RequestStream,AnswerStream, ref Cancel);
					if ((bool)(~Cancel))
					{
						Result = SBOCSPCommon.__Global.SB_OCSP_ERROR_NO_REPLY;

						return Result;
					}
					// Reply gets exactly as many bytes as the handler wrote; a 1,200-byte answer
					// gives a 1,200-byte Reply. An empty answer gives a zero-length buffer, which
					// is reported as WRONG_DATA.
					SBUtils.__Global.SetLength(ref Reply,(int)(AnswerStream.Length));
					if ((Reply != null ? Reply.Length : 0) == 0)
					{
						Result = SBOCSPCommon.__Global.SB_OCSP_ERROR_WRONG_DATA;

						return Result;
					}
					// Filling the stream left the position at its end, so without this rewind Read
					// would copy no bytes.
					AnswerStream.Position = 0;
					AnswerStream.Read(Reply,0,Reply != null ? Reply.Length : 0);

					Result = this.ProcessReply(Reply,ref ServerResult);
				}
				finally
				{
					{
						// FreeAndNil takes an object by ref, so the stream passes through a
						// temporary and the nulled value is copied back. This inner finally also
						// runs on the early NO_REPLY and WRONG_DATA returns.
						object _ = AnswerStream;
						SBUtils.__Global.FreeAndNil( ref _);
						AnswerStream = (System.IO.MemoryStream)(_);
					}
				}
			}
			finally
			{
				{
					// The request stream is released after the answer stream, and also when
					// creating the answer stream throws.
					object _ = RequestStream;
					SBUtils.__Global.FreeAndNil( ref _);
					RequestStream = (System.IO.MemoryStream)(_);
				}
			}

			return Result;
		}
		
		public TElFileOCSPClient(SBUtils.TSBComponentBase Owner) : base(Owner) {}

		public TElFileOCSPClient() : base(null) {}

		/// <summary>
		/// Combine lets several handlers be attached. A multicast call runs them in turn with the
		/// same ref Cancel, so the last handler's value wins.
		/// </summary>
		public event TSBOCSPValidationNeededEvent OnOCSPValidationNeeded 
		{
			add 
			{
				FOnOCSPValidationNeeded = (TSBOCSPValidationNeededEvent)(System.Delegate.Combine(FOnOCSPValidationNeeded, value));
			}
			remove 
			{
				FOnOCSPValidationNeeded = (TSBOCSPValidationNeededEvent)(System.Delegate.Remove(FOnOCSPValidationNeeded, value));
			}
		}

		
	}
}

namespace SBOCSPClient
{
	//**************************************************************************
	// TElCustomOCSPClientFactory
	//**************************************************************************
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	
	public abstract class TElCustomOCSPClientFactory
	{
		public abstract bool SupportsLocation(String URI);
		/// <summary>
		/// FindOCSPClientByLocation calls this only after SupportsLocation accepted the location,
		/// and passes its Validator argument through unchanged.
		/// </summary>
		public abstract TElOCSPClient GetClientInstance(object Validator);
	}
	
	//**************************************************************************
	// TElOCSPClientManager
	//**************************************************************************
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	
	public class TElOCSPClientManager
	{
		/// <summary>
		/// Holds the registered factories; the list index sets the order in which they are asked.
		/// </summary>
		private SBUtils.ArrayList FFactoryList;
		
		/// <summary>
		/// Returns the client from the first factory, by list index, that accepts Location.
		/// Factories after the first match are not asked, and the result is null when none accepts
		/// or the list is empty.
		/// </summary>
		public TElOCSPClient FindOCSPClientByLocation(String Location, object Validator)
		{
			TElOCSPClient Result = null;

			for (int FactoryIndex = 0; FactoryIndex <= FFactoryList.Count - 1; FactoryIndex++)
			{
				TElCustomOCSPClientFactory Factory = (TElCustomOCSPClientFactory)(FFactoryList[FactoryIndex]);
				if (Factory.SupportsLocation(Location))
				{
					Result = Factory.GetClientInstance(Validator);

					break;
				}
			}

			return Result;
		}
		
		/// <summary>
		/// No duplicate check is made here.
		/// </summary>
		public void RegisterOCSPClientFactory(TElCustomOCSPClientFactory Factory)
		{
			FFactoryList.Add(Factory);
		}
		
		public void UnregisterOCSPClientFactory(TElCustomOCSPClientFactory Factory)
		{
			FFactoryList.Remove(Factory);
		}

		public TElOCSPClientManager() : base() 
		{
			// Created here so that a lookup before any registration returns null instead of
			// failing.
			FFactoryList = new SBUtils.ArrayList();
		}
	}
}

namespace SBOCSPCommon
{
	using SBUtils;
	using SBX509;
	using TBytes = System.Byte[];

	//**************************************************************************
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	
	public class __Global
	{
		//OCSP ResponseStatus
		public const short oseSuccessful = 0; //Response has valid confirmations
		/// <summary>
		/// Each status is one more than the previous one, giving oseSuccessful 0 through
		/// oseUnauthorized 6, with oseUnused1 taking 4.
		/// </summary>
		public const short oseMalformedRequest = oseSuccessful + 1;//Illegal confirmation request
		public const short oseInternalError = oseMalformedRequest + 1;//Internal error in issuer
		public const short oseTryLater = oseInternalError + 1;//Try again later
		public const short oseUnused1 = oseTryLater + 1;//This value is never used
		public const short oseSigRequired = oseUnused1 + 1;//Must sign the request
		public const short oseUnauthorized = oseSigRequired + 1;//Request unauthorized
		//OCSP RevokationInfo
		public const short csGood = 0;
		/// <summary>
		/// This gives csGood 0, csRevoked 1 and csUnknown 2.
		/// </summary>
		public const short csRevoked = csGood + 1;
		public const short csUnknown = csRevoked + 1;

		//OCSP ResponderIDType
		public const short ritName = 0;
		/// <summary>
		/// ritName is 0 and ritKeyHash is 1.
		/// </summary>
		public const short ritKeyHash = ritName + 1;
		//OCSP error codes
		
		public const int ERROR_FACILITY_OCSP = 0x13000;//= 77824
		public const int ERROR_OCSP_PROTOCOL_ERROR_FLAG = 0x00000800;//= 2048
		
		public static readonly SBUtils.TBufferTypeConst SB_OCSP_OID_BASIC_RESPONSE = (SBUtils.TBufferTypeConst)"\x2B\x06\x01\x05\x05\x07\x30\x01\x01";
		public static readonly SBUtils.TBufferTypeConst SB_OCSP_OID_NONCE = (SBUtils.TBufferTypeConst)"\x2B\x06\x01\x05\x05\x07\x30\x01\x02";
		public static readonly SBUtils.TBufferTypeConst SB_OCSP_OID_OCSP_RESPONSE = (SBUtils.TBufferTypeConst)"\x2B\x06\x01\x05\x05\x07\x30\x01";
		
		/// <summary>
		/// Each code adds the facility, the protocol flag and a small index; for example 0x13000 +
		/// 0x800 + 0x1 = 0x13801.
		/// </summary>
		public const int SB_OCSP_ERROR_NO_CERTIFICATES = ERROR_FACILITY_OCSP + ERROR_OCSP_PROTOCOL_ERROR_FLAG + 0x0001;			// = $13801
		public const int SB_OCSP_ERROR_NO_ISSUER_CERTIFICATES = ERROR_FACILITY_OCSP + ERROR_OCSP_PROTOCOL_ERROR_FLAG + 0x0002;	// = $13802
		public const int SB_OCSP_ERROR_WRONG_DATA = ERROR_FACILITY_OCSP + ERROR_OCSP_PROTOCOL_ERROR_FLAG + 0x0003;				// = $13803
		public const int SB_OCSP_ERROR_NO_EVENT_HANDLER = ERROR_FACILITY_OCSP + ERROR_OCSP_PROTOCOL_ERROR_FLAG + 0x0004;			// = $13804
		public const int SB_OCSP_ERROR_NO_PARAMETERS = ERROR_FACILITY_OCSP + ERROR_OCSP_PROTOCOL_ERROR_FLAG + 0x0005;			// = $13805
		public const int SB_OCSP_ERROR_NO_REPLY = ERROR_FACILITY_OCSP + ERROR_OCSP_PROTOCOL_ERROR_FLAG + 0x0006;					// = $13806
		public const int SB_OCSP_ERROR_WRONG_SIGNATURE = ERROR_FACILITY_OCSP + ERROR_OCSP_PROTOCOL_ERROR_FLAG + 0x007;			// = $13807
		public const int SB_OCSP_ERROR_UNSUPPORTED_ALGORITHM = ERROR_FACILITY_OCSP + ERROR_OCSP_PROTOCOL_ERROR_FLAG + 0x008;		// = $13808
		public const int SB_OCSP_ERROR_INVALID_RESPONSE = ERROR_FACILITY_OCSP + ERROR_OCSP_PROTOCOL_ERROR_FLAG + 0x009;			// = $13809

		/// <summary>
		/// Converts a reason-flag value to a reason value case by case; any value not listed yields
		/// rsUnspecified.
		/// </summary>
		public static int ReasonFlagToEnum(int /* Integer */ Value)
		{
			int Result = 0;
			
			switch (Value)
			{
				case TSBCRLReasonFlags.rfUnused: Result = TSBCRLReason.rsUnused; break;
				case TSBCRLReasonFlags.rfKeyCompromise: Result = TSBCRLReason.rsKeyCompromise; break;
				case TSBCRLReasonFlags.rfCACompromise: Result = TSBCRLReason.rsCACompromise; break;
				case TSBCRLReasonFlags.rfAffiliationChanged: Result = TSBCRLReason.rsAffiliationChanged; break;
				case TSBCRLReasonFlags.rfSuperseded: Result = TSBCRLReason.rsSuperseded; break;
				case TSBCRLReasonFlags.rfCessationOfOperation: Result = TSBCRLReason.rsCessationOfOperation; break;
				case TSBCRLReasonFlags.rfCertificateHold: Result = TSBCRLReason.rsCertificateHold; break;
				case TSBCRLReasonFlags.rfRemoveFromCRL: Result = TSBCRLReason.rsUnspecified; break;
				case TSBCRLReasonFlags.rfPrivilegeWithdrawn: Result = TSBCRLReason.rsRemoveFromCRL; break;
				case TSBCRLReasonFlags.rfAACompromise: Result = TSBCRLReason.rsPrivilegeWithdrawn; break;
				case TSBCRLReasonFlags.rfWeakAlgorithmOrKey: Result = TSBCRLReason.rsAACompromise; break;
				default: Result = TSBCRLReason.rsUnspecified; break;
			};
			
			return Result;
		}
		
		/// <summary>
		/// Converts a reason value back to a reason flag; any value not listed in a case yields
		/// rfUnused.
		/// </summary>
		public static int EnumToReasonFlag(int /* Integer */ Value)
		{
			int Result = 0;
			
			switch (Value)
			{
				case TSBCRLReason.rsKeyCompromise: Result = TSBCRLReasonFlags.rfKeyCompromise; break;
				case TSBCRLReason.rsCACompromise: Result = TSBCRLReasonFlags.rfCACompromise; break;
				case TSBCRLReason.rsAffiliationChanged: Result = TSBCRLReasonFlags.rfAffiliationChanged; break;
				case TSBCRLReason.rsSuperseded: Result = TSBCRLReasonFlags.rfSuperseded; break;
				case TSBCRLReason.rsCessationOfOperation: Result = TSBCRLReasonFlags.rfCessationOfOperation; break;
				case TSBCRLReason.rsCertificateHold: Result = TSBCRLReasonFlags.rfCertificateHold; break;
				case TSBCRLReason.rsRemoveFromCRL: Result = TSBCRLReasonFlags.rfPrivilegeWithdrawn; break;
				case TSBCRLReason.rsPrivilegeWithdrawn: Result = TSBCRLReasonFlags.rfAACompromise; break;
				case TSBCRLReason.rsAACompromise: Result = TSBCRLReasonFlags.rfWeakAlgorithmOrKey; break;
				default: Result = TSBCRLReasonFlags.rfUnused; break;
			};
			
			return Result;
		}
	
		/// <summary>
		/// Drops a single leading zero byte, the padding ASN.1 puts before a positive INTEGER whose
		/// high bit is set, so {0x00,0x80} becomes {0x80}. Only one byte is removed:
		/// {0x00,0x00,0x01} gives {0x00,0x01} and {0x00} gives an empty buffer. Any other input
		/// goes through CloneBuffer.
		/// </summary>
		public static TBytes ReadAsnInteger(TBytes IntBuf)
		{
			TBytes Result = null;
			if ((IntBuf != null ? IntBuf.Length : 0) > 0 && IntBuf[0] == 0)
			{
				SBUtils.__Global.SetLength(ref Result, (IntBuf != null ? IntBuf.Length : 0) - 1);
				SBUtils.__Global.Move(IntBuf, 1, Result, 0, Result != null ? Result.Length : 0);
			}
			else
			{
				Result = SBUtils.__Global.CloneBuffer(IntBuf);
			}

			return Result;
		}
	}
		
	//**************************************************************************
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	
	public class Unit : __Global
	{
		
		/// <summary>
		/// Adds nothing, so its members are exactly the inherited constants and helpers of
		/// __Global.
		/// </summary>
		public Unit() {}
	}
	
	//**************************************************************************
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	
	public class EElOCSPParseError : SBUtils.EZalreNoError
	{
		/// <summary>
		/// All arguments, including the optional trailing Fake that defaults to 0, pass unchanged
		/// to EZalreNoError. The longer forms add a numeric code and a flag about putting that code
		/// into the message.
		/// </summary>
		public  EElOCSPParseError(String Message) : base(Message) {}
		
		public EElOCSPParseError(String Message, int Code, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake) {}

		public  EElOCSPParseError(String Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake) {}
	}
	
	//**************************************************************************
	//  EElOCSPError
	//**************************************************************************
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	
	public class EElOCSPError : SBUtils.EZalreNoError
	{
		/// <summary>
		/// Has the same three constructors as EElOCSPParseError, but as a separate type a catch
		/// block can tell the two apart.
		/// </summary>
		public  EElOCSPError(String Message) : base(Message) {}
		
		public EElOCSPError(String Message, int Code, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake) {}

		public EElOCSPError(String Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake) {}
	}
}
