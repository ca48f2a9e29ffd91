/*
 * Builds time-stamp requests, parses the replies and checks them against the request, while
 * subclasses supply the transport. A subclass's Timestamp calls CreateRequest, moves the bytes by
 * its own means, then calls ProcessReply and, only if that returns 0, MatchTSPRequirements. State
 * passes between these steps through FTSPInfo: the request reads its nonce, ProcessReply fills it
 * from the reply token, and MatchTSPRequirements compares the two. TElFileTSPClient is one such
 * subclass, handing the request to an event handler through memory streams.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using SBTSPCommon;
using SBUtils;
using SBX509;
using SBMessages;
using SBCustomCertStorage;

namespace SBTSPClient
{
	/// <summary>
	/// Raised from CreateRequestCMS after the signer's defaults are set, so a handler can change
	/// them before signing.
	/// </summary>
	public delegate void TSBTSPBeforeSignEvent(object Sender, TElMessageSigner Signer);

	/// <summary>
	/// Input holds the encoded request at position 0; the handler writes the reply into Output and
	/// uses Success to report whether it got one.
	/// </summary>
	public delegate void TSBTimestampNeededEvent(object Sender, MemoryStream Input,
        MemoryStream Output, ref SBUtils.TSBBoolean Success);

	[StructLayoutAttribute(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public abstract partial class TElCustomTSPClient : TElTSPClass
	{
		protected TElClientTSPInfo FTSPInfo;
		protected int FHashAlgorithm;
		protected Boolean FIncludeCertificates;
		protected Byte[] FReqPolicy;
		/// <summary>
		/// Read as bit masks: 1 forces a policy OID into the request, 2 sets IgnoreBadSignature
		/// before the token is parsed, and 4 skips the nonce comparison.
		/// </summary>
		protected int FOptions;
		/// <summary>
		/// A value of 1 selects a plain request; any other value wraps that request in a signed CMS
		/// message.
		/// </summary>
		protected int FRequestFormat;
		protected TElCustomCertStorage FCertStorage;
		protected TSBTSPBeforeSignEvent FOnBeforeSign;
		protected TSBCertificateValidationEvent FOnCertificateValidate;

		public abstract int Timestamp(byte[] HashedData, out int ServerResult, out int FailureInfo, out byte[] ReplyCMS);

		protected virtual void TriggerCertificateValidate(
            TElX509Certificate Certificate,
            TElCustomCertStorage AdditionalCertificates, ref TSBCertificateValidity Validity, 
            ref int Reason, ref TSBBoolean DoContinue)
        {
			// DoContinue starts true so that with no handler attached processing continues;
			// Validity and Reason stay as the caller passed them.
			DoContinue = (TSBBoolean)true;
			if (FOnCertificateValidate != null)
				FOnCertificateValidate(this, Certificate, AdditionalCertificates, ref Validity, ref Reason, ref DoContinue);
		}
		protected int CreateRequest(byte[] HashedData, ref byte[] Request)
        {
			if (FRequestFormat == 1)
				return CreateRequestRFC3161(HashedData, ref Request);
			else
				return CreateRequestCMS(HashedData, ref Request);
		}
		protected int CreateRequestRFC3161(byte[] HashedData, ref byte[] Request)
        {
			// Elements are written in a fixed order (version, imprint, optional policy, optional
			// nonce, certificate flag) and then wrapped in one sequence; the method always returns
			// 0.
			ArrayList Elements = new ArrayList();
			Elements.Add(SBASN1.__Global.WriteInteger(1, (byte)2));
			Elements.Add(MessageImprint(HashedData));
			// The policy OID is added when ReqPolicy is non-empty or when Options bit 1 is set,
			// even if ReqPolicy is then empty.
			if ( 
            (ReqPolicy != null && ReqPolicy.Length > 0) 
            ||
			((Options & 1) == 1))
				Elements.Add(SBASN1.__Global.WriteOID(ReqPolicy));
			if (FTSPInfo.Nonce != null && (FTSPInfo.Nonce.Length != 0))
            {
				// A longer nonce is shortened to 8 bytes inside FTSPInfo itself, so the later
				// nonce comparison works on the same shortened value that was sent.
				if (FTSPInfo.FNonce != null && FTSPInfo.FNonce.Length > 8)
					SBUtils.__Global.SetLength(ref FTSPInfo.FNonce, 8);
				Elements.Add(SBASN1.__Global.WritePrimitive(2, FTSPInfo.FNonce));
			}
			Elements.Add(SBASN1.__Global.WriteBoolean(FIncludeCertificates));
			Request = SBASN1.__Global.WriteSequence(Elements);
			return 0;
		}
		protected int CreateRequestCMS(byte[] HashedData, ref byte[] Request)
        {
			byte[] Req = null;
			// The plain request is built first and becomes the signed content; its return code is
			// not checked because it is always 0.
			CreateRequestRFC3161(HashedData, ref Req);
			TElMessageSigner Signer = new TElMessageSigner();
			try
            {
				Signer.HashAlgorithm = 28929;
				Signer.CertStorage = FCertStorage;
				Signer.IncludeCertificates = true;
				Signer.UseUndefSize = false;
				if (FOnBeforeSign != null)
					FOnBeforeSign(this, Signer);
				// Sign runs twice: Result from the first pass sizes Request for the second pass,
				// and the second pass's return code is the method's result.
				int Result = 0;
				Signer.Sign(Req, ref Request, ref Result, false);
				SBUtils.__Global.SetLength(ref Request, Result);
				int RetVal = Signer.Sign(Req, ref Request, ref Result, false);
				SBUtils.__Global.SetLength(ref Request, Result);
				return RetVal;
			}
            finally
            {
				// The signer is freed even when Sign or the event handler throws, while the cert
				// storage is left alone.
				object SignerObj = Signer;
				SBUtils.__Global.FreeAndNil(ref SignerObj);
				Req = null;
			}
		}
		/// <summary>
		/// Encodes SEQUENCE { SEQUENCE { hash OID }, OCTET STRING }; HashedData is written as
		/// given, so it must already be the digest made with FHashAlgorithm.
		/// </summary>
		protected byte[] MessageImprint(byte[] HashedData)
        {
			ArrayList Elements = new ArrayList();
			Elements.Add(SBASN1.__Global.WriteOID(SBUtils.__Global.GetOIDByHashAlgorithm(FHashAlgorithm)));
			byte[] Alg = SBASN1.__Global.WriteSequence(Elements);
			Elements = new ArrayList();
			Elements.Add(Alg);
			Elements.Add(SBASN1.__Global.WriteOctetString(HashedData));
			return SBASN1.__Global.WriteSequence(Elements);
		}
		protected int ProcessReply(byte[] Reply, out int ServerResult, out int FailureInfo, out byte[] ReplyCMS)
        {
			byte[] Data = null;		
			try
            {
				// A Base64 reply is decoded, with the Unicode form checked first, and trimmed to
				// the decoded length; any other reply is parsed as raw bytes.
				if (SBPEM.__Global.IsBase64UnicodeSequence(Reply))
                {
					Data = new byte[Reply.Length];
					int L = Reply.Length;
					SBEncoding.__Global.Base64UnicodeDecode(Reply, ref Data, ref L);
					SBUtils.__Global.SetLength(ref Data, L); 
				}
                else
                {
					if (SBPEM.__Global.IsBase64Sequence(Reply))
                    {
						Data = new byte[Reply.Length];
						int L = Reply.Length;
						SBEncoding.__Global.Base64Decode(Reply, ref Data, ref L);
						SBUtils.__Global.SetLength(ref Data, L); 
					}
                    else
						Data = Reply;
				}
				// Every structural failure below returns SB_TSP_ERROR_WRONG_DATA, and an exception
				// outside the load step also sets ServerResult 2 and tfiSystemFailure.
				int RetVal = SBTSPCommon.__Global.SB_TSP_ERROR_WRONG_DATA;
				ReplyCMS = SBUtils.__Global.EmptyArray;
				ServerResult = 0;
				FailureInfo = 0;
				try
                {
					SBASN1Tree.TElASN1ConstrainedTag Tag = new SBASN1Tree.TElASN1ConstrainedTag();
					try
                    {
						if (Tag.LoadFromBufferSingle(Data) == -1)
							return RetVal;
					}
                    catch
                    {
						return RetVal;
					}
					if ((Tag.Count == 0))
						return RetVal;
					SBASN1Tree.TElASN1ConstrainedTag TempTag;
					// The outer element's first field must be the constructed response, whose
					// first field is the status sequence that starts with an integer (tag 2) read
					// into ServerResult.
					if ((!((TempTag = Tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag) != null && TempTag.IsConstrained)))
						return RetVal;
					SBASN1Tree.TElASN1ConstrainedTag StatusTag;
					if ( 
                    (TempTag.Count < 1)
                    ||
                    (!((StatusTag = TempTag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag) != null && StatusTag.IsConstrained))
                    )
						return RetVal;
					SBASN1Tree.TElASN1SimpleTag PI;
					if ( 
                    (!((PI = StatusTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag) != null && !PI.IsConstrained))
                    ||
                    (PI.TagId != 2))
						return RetVal;
					ServerResult = SBASN1Tree.__Global.ASN1ReadInteger(PI);
					// If the second status field is itself constructed it is skipped and the third
					// is tried; the field found is read as FailureInfo only when it is primitive
					// with tag 3.
					if (((PI = StatusTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag)) != null && PI.IsConstrained)
						PI = StatusTag.GetField(2) as SBASN1Tree.TElASN1SimpleTag;
					if 
                    (
                    (PI != null && !PI.IsConstrained)
                    && 
                    (PI.TagId == 3))
                        FailureInfo = SBASN1Tree.__Global.ASN1ReadInteger(PI);
					SBASN1Tree.TElASN1ConstrainedTag TokenTag;
					// The token is the response's second field; when it is absent the method
					// returns 0 with only the status filled in, so callers must check
					// ServerResult.
					if 
					((TokenTag = TempTag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag) != null && TokenTag.IsConstrained)
                    {
						// SaveToBuffer first runs on a zero-length buffer, then Len from that call
						// sizes the buffer for the second call, and the array is trimmed to the
						// final length.
						int Len = 0;
						SBUtils.__Global.SetLength(ref ReplyCMS, Len);
						TokenTag.SaveToBuffer(ref ReplyCMS, ref Len);
						SBUtils.__Global.SetLength(ref ReplyCMS, Len);
						TokenTag.SaveToBuffer(ref ReplyCMS, ref Len);
						SBUtils.__Global.SetLength(ref ReplyCMS, Len);
						FTSPInfo.IgnoreBadSignature = ((2 & Options) == 2);
						RetVal = FTSPInfo.ParseCMS(ReplyCMS);
						// The certificate handler runs only when the token parsed, certificates
						// were requested and bad signatures are not ignored; its Validity and
						// DoContinue decide whether the result becomes 8204.
						if (((RetVal == 0) && IncludeCertificates) && (!FTSPInfo.IgnoreBadSignature))
                        {
							TSBCertificateValidity Validity = TSBCertificateValidity.cvOk;
							int Reason = 0;
							TSBBoolean DoContinue = (TSBBoolean)true;
							TriggerCertificateValidate(FTSPInfo.GetSignerCertificate(), FTSPInfo.Certificates, 
								ref Validity, ref Reason, ref DoContinue);
							if (Validity != TSBCertificateValidity.cvOk && ~DoContinue)
								RetVal = 8204;
						}
						return RetVal;
					}
				}
                catch
                {
					ServerResult = 2;
					FailureInfo = SBTSPCommon.__Global.tfiSystemFailure;
					ReplyCMS = SBUtils.__Global.EmptyArray;
					return SBTSPCommon.__Global.SB_TSP_ERROR_WRONG_DATA;
				}
				return 0;
			}
            finally
            {
				Data = null;
			}
		}
		protected int MatchTSPRequirements(byte[] HashedData)
        {
			int RetVal = 0;
			// The nonce check comes first, so a nonce mismatch hides any imprint problem; both
			// nonces pass through TrimZeros before the byte comparison.
			if 
			(((4 & Options) == 0) &&
				!SBUtils.__Global.CompareMem(SBUtils.__Global.TrimZeros(FTSPInfo.Nonce), SBUtils.__Global.TrimZeros(FTSPInfo.ResponseNonce)))
				RetVal = SBTSPCommon.__Global.SB_TSP_ERROR_WRONG_NONCE;
			else
            {
				if (ValidateImprint(FHashAlgorithm, HashedData, FTSPInfo.FMessageImprint))
                {                
                    // Certificates in the reply count as an error only when the request did not
                    // ask for them.
                    if 
                    (
                    (!IncludeCertificates)
                    &&
                    (TSPInfo.Certificates.Count > 0))
                        RetVal = SBTSPCommon.__Global.SB_TSP_ERROR_UNEXPECTED_CERTIFICATES;
				}
                else
					RetVal = SBTSPCommon.__Global.SB_TSP_ERROR_WRONG_IMPRINT;
			}
			return RetVal;
		}
		
        protected override void Dispose(bool Disposing)
        {
			if (!FDisposed)
            {
				try
                {
					if (Disposing)
                    {
						object Info = FTSPInfo;
						SBUtils.__Global.FreeAndNil(ref Info);
						FTSPInfo = Info as TElClientTSPInfo;
						FReqPolicy = null;
					}
				}
                finally
                {
					base.Dispose(Disposing);
				}
			}
		}

		protected void SetCertStorage(TElCustomCertStorage Value)
		{
			FCertStorage = Value;
		}
		
        public TElCustomTSPClient(TSBComponentBase Owner) : base(Owner)
        {
			// FTSPInfo belongs to this client until Dispose frees it, and its FOwner points back
			// here.
			FTSPInfo = new TElClientTSPInfo();
			FTSPInfo.FOwner = this;
			IncludeCertificates = true;
			// The defaults give request format 1, certificates requested, an empty policy and no
			// option bits.
			FHashAlgorithm = 28929;
			FReqPolicy = SBUtils.__Global.EmptyBuffer;
			FOptions = 0;
			FRequestFormat = 1;
		}
		
        public event TSBCertificateValidationEvent OnCertificateValidate
        {
			add { FOnCertificateValidate = (TSBCertificateValidationEvent)System.Delegate.Combine(FOnCertificateValidate, value); }
            remove { FOnCertificateValidate = (TSBCertificateValidationEvent)System.Delegate.Remove(FOnCertificateValidate, value); }
		}
		
        public event TSBTSPBeforeSignEvent OnBeforeSign
        {
			add { FOnBeforeSign = (TSBTSPBeforeSignEvent)System.Delegate.Combine(FOnBeforeSign, value); }
            remove { FOnBeforeSign = (TSBTSPBeforeSignEvent)System.Delegate.Remove(FOnBeforeSign, value); }
		}

		public TElClientTSPInfo TSPInfo
		{
			get { return FTSPInfo; }
		} 
		
		public int HashAlgorithm
        {
			get{ return FHashAlgorithm; }
			set{ FHashAlgorithm = value; }
		} 

		public Boolean IncludeCertificates
        {
			get{ return FIncludeCertificates; }
			set{ FIncludeCertificates = value; }
		} 

		public byte[] ReqPolicy
        {
			get { return FReqPolicy; }
			set { FReqPolicy = value; }
		} 
		
		public int Options
        {
			get{ return FOptions; }
			set{ FOptions = value; }
		} 

		public int RequestFormat
        {
			get{ return FRequestFormat; }
			set{ FRequestFormat = value; }
		} 

		public TElCustomCertStorage CertStorage
        {
			get { return FCertStorage; }
			set { SetCertStorage(value); }
		}
	} // class TElCustomTSPClient 
	
	[StructLayoutAttribute(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElFileTSPClient : TElCustomTSPClient
	{
		protected TSBTimestampNeededEvent FOnTimestampNeeded;

		public override int Timestamp(byte[] HashedData, out int ServerResult, out int FailureInfo, out byte[] ReplyCMS)
		{
			byte[] Buffer = null;
			ServerResult = 0;
			FailureInfo = 0;
			ReplyCMS = SBUtils.__Global.EmptyArray;
			// Without a handler, or with hash algorithm 0, nothing is built or sent and
			// SB_TSP_ERROR_NO_PARAMETERS is returned.
			if (FOnTimestampNeeded == null)
				return SBTSPCommon.__Global.SB_TSP_ERROR_NO_PARAMETERS;
			if (FHashAlgorithm == 0)
				return SBTSPCommon.__Global.SB_TSP_ERROR_NO_PARAMETERS;
			MemoryStream Input = new MemoryStream();
			MemoryStream Output = new MemoryStream();
			try
			{
				int RetVal = CreateRequest(HashedData, ref Buffer);
				if (RetVal != 0)
					return RetVal;
				Input.Write(Buffer, 0, (Buffer != null) ? Buffer.Length : 0);
				Input.Position = 0;
				TSBBoolean Success = (TSBBoolean)true;
				FOnTimestampNeeded(this, Input, Output, ref Success);
				if (~Success)
					return SBTSPCommon.__Global.SB_TSP_ERROR_NO_REPLY;
				// An empty Output is rejected before parsing; otherwise the whole stream is copied
				// into Buffer from position 0.
				SBUtils.__Global.SetLength(ref Buffer, (int)Output.Length);
				if (Buffer == null || Buffer.Length == 0)
					return SBTSPCommon.__Global.SB_TSP_ERROR_WRONG_DATA;
				Output.Position = 0;
				Output.Read(Buffer, 0, Buffer.Length);
				RetVal = ProcessReply(Buffer, out ServerResult, out FailureInfo, out ReplyCMS);
				if (RetVal == 0)
					RetVal = MatchTSPRequirements(HashedData);
				return RetVal;
			}
			finally
			{
				// Both streams are freed on every path, including the early returns.
				object Stream = Input;
				SBUtils.__Global.FreeAndNil(ref Stream);
				Stream = Output;
				SBUtils.__Global.FreeAndNil(ref Stream);
			}
		}
		
		public TElFileTSPClient(TSBComponentBase Owner)
            : base(Owner)
        {
		}

		public TElFileTSPClient() : base(null)
        {
		}
		
		public event TSBTimestampNeededEvent OnTimestampNeeded
        {
			add { FOnTimestampNeeded = (TSBTimestampNeededEvent)System.Delegate.Combine(FOnTimestampNeeded, value); }
            remove { FOnTimestampNeeded = (TSBTimestampNeededEvent)System.Delegate.Remove(FOnTimestampNeeded, value); }
		}
	}
}
