/*
 * Runs a periodic callback on a background thread, and parses and checks time-stamp tokens.
 * TTimerThread loops in Execute, waiting on an AutoResetEvent for Interval milliseconds and
 * raising OnTimer whenever the wait times out. TElTimer owns at most one such worker, creates it
 * when first enabled, guards every access to it with a shared reader/writer resource and passes
 * each tick on with itself as sender. TElTSPInfo holds the common time-stamp fields and a random
 * nonce. TElClientTSPInfo fills those fields by verifying a signed token and walking its TSTInfo
 * sequence, and TElTSPClass checks an encoded message imprint against a hash algorithm and digest.
 */
namespace SBTimer
{
	using System.Threading;
	
	using SBUtils;

	/// <summary>
	/// Execute is the thread body. The worker reads Enabled, Interval and TerminateNow only between
	/// waits, so any change takes effect on the next pass of its loop.
	/// </summary>
	public class TTimerThread : System.IDisposable
	{
		internal Thread FThread;
		internal AutoResetEvent FEvent;
		internal TNotifyEvent FOnTimer;
		internal TNotifyEvent FOnFinish;
		internal int FInterval;
		/// <summary>
		/// Set through TerminateNow to make Execute leave its loop. It is checked only between
		/// waits or sleeps.
		/// </summary>
		internal bool FTerminate;
		internal bool FEnabled;

		protected void DoTimer()
		{
			if (FOnTimer != null) FOnTimer(this);
		}

		protected void SetInterval(int Interval)
		{
			FInterval = Interval;
		}
		
		protected void SetEnabled(bool Value)
		{
			// Disabling a timer that is running signals the event. A pending WaitOne then returns
			// true at once, and the worker skips the tick instead of sitting out the interval.
			if ((!Value) && FEnabled) FEvent.Set();
			// Enabling clears any leftover signal, so the first wait after enabling lasts a full
			// interval instead of returning immediately.
			if (Value) FEvent.Reset();
			FEnabled = Value;
		}

		protected bool GetEnabled()
		{
			return FEnabled;
		}

		public TTimerThread() : 
			base()
		{
			// The event starts signalled. If the worker runs while enabled, its first WaitOne
			// succeeds at once, and only the waits after it can produce ticks.
			FEvent = new AutoResetEvent(true);
			// Default period in milliseconds. TElTimer keeps this value when its own FInterval is
			// 0.
			FInterval = 1000;
			FTerminate = false;
			FEnabled = true;
		}

		public virtual void Dispose()
		{
			FEnabled = false;
			// FreeAndNil takes an object by ref, so the event goes through a local, and whatever
			// comes back is cast and stored again.
			object Obj = FEvent;
			SBUtils.Unit.FreeAndNil(ref Obj);
			FEvent = Obj as AutoResetEvent;
		}

		public void Execute()
		{
			while (true)
			{
				if (TerminateNow) break;
				// While disabled, the loop polls every 500 ms instead of blocking, so re-enabling
				// or terminating is noticed within that delay.
				if (FEnabled)
				{
					if (TerminateNow) break;
					// WaitOne returns false only on timeout. A true result means the event was
					// signalled by disabling, and no tick is raised. Example: Interval 1000 with
					// no signal gives a tick about every second.
					if (!FEvent.WaitOne(FInterval)) DoTimer();
				}
				else
					Thread.Sleep(500);
			}

			// Runs on the worker thread once TerminateNow has ended the loop, as the last thing
			// the thread does.
			if (FOnFinish != null) FOnFinish(this);
		}

		public event TNotifyEvent OnTimer
		{
			add
			{
				FOnTimer = (TNotifyEvent)System.Delegate.Combine(FOnTimer, value);
			}
			remove
			{
				FOnTimer = (TNotifyEvent)System.Delegate.Remove(FOnTimer, value);
			}
		}

		public event TNotifyEvent OnFinish
		{
			add
			{
				FOnFinish = (TNotifyEvent)System.Delegate.Combine(FOnFinish, value);
			}
			remove
			{
				FOnFinish = (TNotifyEvent)System.Delegate.Remove(FOnFinish, value);
			}
		}

		public int Interval 
		{
			get
			{
				return FInterval;
			}
			set
			{
				SetInterval(value);
			}
		}

		public bool TerminateNow 
		{
			get
			{
				return FTerminate;
			}
			set
			{
				FTerminate = value;
			}
		}

		public Thread Thread 
		{
			get
			{
				return FThread;
			}
			set
			{
				FThread = value;
			}
		}

		public bool Enabled 
		{
			get
			{
				return GetEnabled();
			}
			set
			{
				SetEnabled(value);
			}
		}
	}

	/// <summary>
	/// Timer component that starts its worker thread on the first enable. FTimerThreadCS guards
	/// FTimerThread: reads go under WaitToRead, while creation, changes and teardown go under
	/// WaitToWrite, each paired with Done in a finally.
	/// </summary>
	public class TElTimer : SBUtils.TSBControlBase
	{
		protected internal TNotifyEvent FOnTimer;
		protected internal int FInterval;
		protected internal TTimerThread FTimerThread;
		/// <summary>
		/// When true, disabling kills the worker and the next enable creates a fresh one. When
		/// false, the disabled thread stays alive and polls.
		/// </summary>
		protected internal bool FRecreateThreads;
		protected internal SBSharedResource.TElSharedResource FTimerThreadCS;
		protected internal bool FDisposed;

		protected internal void SetInterval(int Value)
		{
			// An unchanged value returns without taking the lock. A new period reaches a running
			// worker at its next wait.
			if (Value != FInterval)
			{
				FInterval = Value;
				FTimerThreadCS.WaitToWrite();
				try
				{
					if (FTimerThread != null) 
						FTimerThread.Interval = Value;
				}
				finally
				{
					FTimerThreadCS.Done();
				}
			}
		}

		protected internal bool GetEnabled()
		{
			FTimerThreadCS.WaitToRead();
			try
			{
				// Reports false when no worker exists, as after KillTimer.
				if (FTimerThread != null) return FTimerThread.Enabled;
				else return false;
			}
			finally
			{
				FTimerThreadCS.Done();
			}
		}

		protected internal void SetEnabled(bool Value)
		{
			if (Value)
			{
				// Creation takes and releases the write lock itself, so it runs before this method
				// takes the lock again to switch the worker on.
				CreateTimerIfNeeded();
				FTimerThreadCS.WaitToWrite();
				try
				{
					FTimerThread.Enabled = true;
				}
				finally
				{
					FTimerThreadCS.Done();
				}
			}
			else
			{
				FTimerThreadCS.WaitToWrite();
				try
				{
					if (FTimerThread != null)
					{
						FTimerThread.Enabled = false;
						// With RecreateThreads, the worker is told to terminate and is dropped
						// while the lock is still held.
						if (FRecreateThreads)
							KillTimer();
					}
				}
				finally
				{
					FTimerThreadCS.Done();
				}
			}
		}

		protected internal void HandleTimerEvent(object Sender)
		{
			// Called on the worker thread, so OnTimer handlers run there and receive this TElTimer
			// as sender instead of the TTimerThread.
			if (FOnTimer != null) 
				FOnTimer(this);
		}
		
		protected internal void CreateTimerIfNeeded()
		{
			FTimerThreadCS.WaitToWrite();
			try
			{
				if (FTimerThread == null)
				{
					FTimerThread = new TTimerThread();
					// The new worker starts disabled, so it only polls until SetEnabled(true)
					// switches it on.
					FTimerThread.Enabled = false;
					FTimerThread.FThread = new Thread(FTimerThread.Execute);
					// An FInterval of 0 keeps the worker's default of 1000 ms.
					if (FInterval != 0) 
						FTimerThread.Interval = FInterval;
					FTimerThread.OnTimer += new TNotifyEvent(HandleTimerEvent);
					// Everything is configured before Start, so the worker's first pass already
					// sees the chosen interval and handler.
					FTimerThread.FThread.Start();
				}
			}
			finally
			{
				FTimerThreadCS.Done();
			}
		}

		protected internal void KillTimer()
		{
			FTimerThreadCS.WaitToWrite();
			try
			{
				if (FTimerThread != null)
				{
					// Termination is requested before disabling, so when the disable signal wakes
					// the worker, its next loop check exits. The thread is not waited for; it ends
					// on its own after the reference is dropped.
					FTimerThread.TerminateNow = true;
					FTimerThread.Enabled = false;
					FTimerThread = null;
				}
			}
			finally
			{
				FTimerThreadCS.Done();
			}
		}

		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						if (FTimerThread != null) 
							KillTimer();
						object Obj = FTimerThreadCS;
						SBUtils.Unit.FreeAndNil(ref Obj);
						FTimerThreadCS = Obj as SBSharedResource.TElSharedResource;
						// FDisposed is set only when Disposing is true. The base Dispose runs in
						// either case.
						FDisposed = true;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElTimer(): 
			base()
		{
			FInterval = 1000;
			FRecreateThreads = true;
			FTimerThread = null;
			// The lock object is created here and freed in Dispose after the worker is killed, so
			// every method that uses it must run before disposal.
			FTimerThreadCS = new SBSharedResource.TElSharedResource();
		}

		public event TNotifyEvent OnTimer
		{
			add
			{
				FOnTimer = (TNotifyEvent)System.Delegate.Combine(FOnTimer, value);
			}
			remove
			{
				FOnTimer = (TNotifyEvent)System.Delegate.Remove(FOnTimer, value);
			}
		}

		public int Interval 
		{
			get
			{
				return FInterval;
			}
			set
			{
				SetInterval(value);
			}
		}

		public bool Enabled 
		{
			get
			{
				return GetEnabled();
			}
			set
			{
				SetEnabled(value);
			}
		}

		public bool RecreateThreads 
		{
			get
			{
				return FRecreateThreads;
			}
			set
			{
				FRecreateThreads = value;
			}
		}
	}
}
namespace SBTSPClient
{
	using SBUtils;
	using SBTSPCommon;
	using SBMessages;
	using SBCustomCertStorage;
	using SBPKCS7;
	using SBASN1Tree;

	/// <summary>
	/// The tso values are distinct powers of two, meant to be combined with OR. The tsf values name
	/// one of two token formats and are not bits.
	/// </summary>
	public class __Global
	{
		public const int tsoIncludeReqPolicy = 1;

		public const int tsoIgnoreBadSignature = 2;

		public const int tsoIgnoreBadNonce = 4;

		public const int tsfRFC3161 = 1;

		public const int tsfCMS = 2;

		public __Global()
		{
		}
	}

	public class Unit : __Global
	{
		public Unit()
		{
		}
	}
}
namespace SBTSPClient
{
	using System;

	using SBUtils;
	using SBTSPCommon;
	using SBMessages;
	using SBCustomCertStorage;
	using SBPKCS7;
	using SBASN1Tree;
	using SBX509Ext;

	/// <summary>
	/// Client-side time-stamp info. ParseCMS fills the inherited fields from a token, and FVerifier
	/// keeps the certificates and signer IDs of the last verification for Certificates and
	/// GetSignerCertificate.
	/// </summary>
	public class TElClientTSPInfo : SBTSPCommon.TElTSPInfo
	{
		private const byte SB_ASN1_BOOLEAN = 0x01;
		private const byte SB_ASN1_INTEGER = 0x02;
		private const byte SB_ASN1_OCTETSTRING = 0x04;
		private const byte SB_ASN1_OBJECT = 0x06;
		private const byte SB_ASN1_GENERALIZEDTIME = 0x18;
		private const byte SB_ASN1_SEQUENCE = 0x30;

		/// <summary>
		/// Index layout of the required leading TSTInfo fields: version, policy, message imprint,
		/// serial number and time. Optional fields start right after them, at index 5.
		/// </summary>
		private const int TIMEINFO_NUM_FIELDS = 5;
		private const int TIMEINFO_VERSION_INDEX = 0;
		private const int TIMEINFO_POLICY_INDEX = 1;
		private const int TIMEINFO_IMPRINT_INDEX = 2;
		private const int TIMEINFO_SN_INDEX = 3;
		private const int TIMEINFO_TIME_INDEX = 4;
		private const int TIMEINFO_FIRST_OPTIONAL_FIELD = 5;

		private const int SB_ALGORITHM_UNKNOWN = 32767;
		private const int SBMESSAGE_E_BUFFER_IS_TOO_SMALL = 8196;
		private const int SBMESSAGE_E_CERTIFICATE_NOT_FOUND = 8194;
		private const int SB_TSP_E_INVALID_ASN = 81921;

		/// <summary>
		/// When set, ParseCMS casts it to TElCustomTSPClient to read IncludeCertificates.
		/// </summary>
		protected internal object FOwner;
		protected internal object FVerifier;
		protected internal byte[] FMessageImprint;
		protected internal byte[] FResponseNonce;
		protected internal byte[] FCMS;
		protected internal bool FIgnoreBadSignature;
		/// <summary>
		/// Holds 0 after a successful parse; otherwise it holds the verifier's error code or
		/// SB_TSP_E_INVALID_ASN.
		/// </summary>
		protected internal int FLastValidationResult;
		protected internal int FHashAlgorithm;
		protected internal byte[] FHashedData;

		protected internal void ProcessMessageImprint(TElASN1ConstrainedTag Tag)
		{
			TElASN1ConstrainedTag hashAlg;
			TElASN1SimpleTag Temp;

			// The results are reset first, so an imprint that fails a check leaves an unknown
			// algorithm and an empty digest. The one exception is a valid OID followed by
			// something other than an octet string, which keeps the algorithm with an empty
			// digest.
			FHashAlgorithm = SB_ALGORITHM_UNKNOWN;
			FHashedData = SBUtils.Unit.EmptyArray;
			if (Tag.Count < 2) return;

			if (!Tag.GetField(0).CheckType((byte)(SB_ASN1_SEQUENCE), true)) return;
			
			hashAlg = (TElASN1ConstrainedTag)Tag.GetField(0);
			// The algorithm identifier holds the OID and optionally parameters, so it may have 1
			// or 2 children.
			if ((hashAlg.Count != 1) && (hashAlg.Count != 2)) return;
			
			if (!hashAlg.GetField(0).CheckType((byte)(SB_ASN1_OBJECT), false)) return;
			
			Temp = (TElASN1SimpleTag)hashAlg.GetField(0);
			FHashAlgorithm = (int)(SBUtils.Unit.GetAlgorithmByOID(Temp.Content, false));

			if (!Tag.GetField(1).CheckType((byte)(SB_ASN1_OCTETSTRING), false)) return;

			Temp = (TElASN1SimpleTag)Tag.GetField(1);
			FHashedData = SBUtils.Unit.CloneBuffer(Temp.Content);
		}

		protected internal override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				 {
					if (Disposing)
					{
						// The verifier is freed here, so Certificates and GetSignerCertificate
						// must not be used after disposal.
						SBUtils.Unit.FreeAndNil(ref FVerifier);
						object Obj = FTSAName;
						SBUtils.Unit.FreeAndNil(ref Obj);
						FTSAName = Obj as SBX509Ext.TElGeneralName;
						FMessageImprint = null;
						FResponseNonce = null;
						FCMS = null;
						FHashedData = null;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		protected internal TElCustomCertStorage GetCertificates()
		{
			// Returns the verifier's store, which holds what the last Verify call in ParseCMS
			// collected.
			return ((TElMessageVerifier)(FVerifier)).Certificates;
		}

		public TElClientTSPInfo() : 
			base()
		{
			// One verifier lives as long as the object and is reused by every ParseCMS call.
			FVerifier = new TElMessageVerifier(null);
			FIgnoreBadSignature = false;
			FLastValidationResult = 0;
		}

		public int ParseCMS(byte[] CMSData)
		{
			return ParseCMS(CMSData, false);
		}

		/// <summary>
		/// Returns 0 on success, the verifier's code when signature checking stops the parse, and
		/// -1 when the content is not a valid token. With NoOuterInfo, verification is skipped and
		/// CMSData is read as the bare encoded content. The input is cloned into FCMS first, even
		/// when parsing later fails.
		/// </summary>
		public int ParseCMS(byte[] CMSData, bool NoOuterInfo)
		{
			byte[] Buffer = null;
			TElASN1ConstrainedTag TST;
			TElASN1ConstrainedTag MessageImprint;
			TElASN1ConstrainedTag Accuracy;
			TElASN1ConstrainedTag TSAName;
			TElASN1SimpleTag Temp;
			int Pos;
			int i;
			int i1;
			int Result = -1;

			try
			{
				FCMS = SBUtils.Unit.CloneBuffer(CMSData);

				FLastValidationResult = 0;
				if (NoOuterInfo) Buffer = CMSData;
				else
				{
					Pos = 0;
					SBUtils.Unit.SetLength(ref Buffer, 0);
					// The first Verify runs with an empty buffer to learn the content size in Pos,
					// and a second call with a buffer of that length fills it. Any other result
					// from the first call, including success, is stored and returned without
					// parsing.
					i = ((TElMessageVerifier)(FVerifier)).Verify(CMSData, ref Buffer, ref Pos);
					if (i == SBMESSAGE_E_BUFFER_IS_TOO_SMALL)
					{
						SBUtils.Unit.SetLength(ref Buffer, Pos);
						i = ((TElMessageVerifier)(FVerifier)).Verify(CMSData, ref Buffer, ref Pos);
						FLastValidationResult = i;
						// Errors stop the parse unless IgnoreBadSignature is set. A missing
						// certificate is also tolerated when there is no owner or the owner does
						// not include certificates. Example: Owner null and i =
						// SBMESSAGE_E_CERTIFICATE_NOT_FOUND lets parsing go on.
						if ((!FIgnoreBadSignature) && (i != 0) &&
							!(((FOwner == null) || !((TElCustomTSPClient)FOwner).IncludeCertificates) && (i == SBMESSAGE_E_CERTIFICATE_NOT_FOUND)))
							return i;
						// Trims the buffer to the length the second call reported.
						SBUtils.Unit.SetLength(ref Buffer, Pos);
					}
					else
					{
						FLastValidationResult = i;
						return i;
					}
				}
				
				Result = -1;
				// From here, any failed check returns -1 and leaves this code. The verifier's
				// earlier code is overwritten, and success sets it to 0.
				FLastValidationResult = SB_TSP_E_INVALID_ASN;
				try
				{
					TST = new SBASN1Tree.TElASN1ConstrainedTag();
					try
					{
						if (!TST.LoadFromBuffer(Buffer)) return Result;
					}
					catch
					{
						return Result;
					}
					
					if (TST.Count == 0) return Result;
					if (!TST.GetField(0).CheckType((byte)(SB_ASN1_SEQUENCE), true)) return Result;

					TST = (SBASN1Tree.TElASN1ConstrainedTag)(TST.GetField(0));
					// A sequence with fewer than the five required fields is rejected.
					if (TST.Count < TIMEINFO_NUM_FIELDS) return Result;

					if (!TST.GetField(TIMEINFO_VERSION_INDEX).CheckType((byte)(SB_ASN1_INTEGER), false)) return Result;
					Temp = (TElASN1SimpleTag)TST.GetField(TIMEINFO_VERSION_INDEX);
					// Only version 1 is accepted.
					if (SBASN1Tree.Unit.ASN1ReadInteger(Temp) != 1) return Result;

					// The policy OID is type-checked but not kept.
					if (!TST.GetField(TIMEINFO_POLICY_INDEX).CheckType((byte)(SB_ASN1_OBJECT), false)) return Result;
					if (!TST.GetField(TIMEINFO_IMPRINT_INDEX).CheckType((byte)(SB_ASN1_SEQUENCE), true)) return Result;

					MessageImprint = (TElASN1ConstrainedTag)TST.GetField(TIMEINFO_IMPRINT_INDEX);

					// Two-pass encode. The first SaveToBuffer into an empty array reports the
					// needed size in i1, the second writes into an array of that size, and the
					// last SetLength trims it to the length written.
					i1 = 0;
					SBUtils.Unit.SetLength(ref FMessageImprint, i1);
					MessageImprint.SaveToBuffer(ref FMessageImprint, ref i1);
					SBUtils.Unit.SetLength(ref FMessageImprint, i1);
					MessageImprint.SaveToBuffer(ref FMessageImprint, ref i1);
					SBUtils.Unit.SetLength(ref FMessageImprint, i1);

					ProcessMessageImprint(MessageImprint);

					if (!TST.GetField(TIMEINFO_SN_INDEX).CheckType((byte)(SB_ASN1_INTEGER), false)) return Result;
					
					Temp = (TElASN1SimpleTag)TST.GetField(TIMEINFO_SN_INDEX);
					// The raw INTEGER content bytes are kept as the serial number, without
					// decoding.
					FSerialNumber = Temp.Content;

					if (!TST.GetField(TIMEINFO_TIME_INDEX).CheckType((byte)(SB_ASN1_GENERALIZEDTIME), false)) return Result;
					Temp = (TElASN1SimpleTag)TST.GetField(TIMEINFO_TIME_INDEX);
					// GeneralizedTime content is text, so it is turned into a string before
					// conversion.
					FTime = SBUtils.Unit.GeneralizedTimeToDateTime(SBUtils.Unit.StringOfBytes(Temp.Content));

					i = TIMEINFO_FIRST_OPTIONAL_FIELD;
					
					// nonce
					FResponseNonce = SBUtils.Unit.EmptyBuffer;
					// Accuracy is cleared before the optional fields are read, so a token without
					// one reports AccuracySet false and zeros.
					FAccuracySet = false;
					FAccuracySec = 0;
					FAccuracyMilli = 0;
					FAccuracyMicro = 0;
					// Optional fields are tried in a fixed order, and i advances only past a field
					// that is present. An absent field is skipped without upsetting the matches
					// that follow.
					if ((i < TST.Count) && TST.GetField(i).CheckType((byte)(SB_ASN1_SEQUENCE), true))
					{
						Accuracy = (TElASN1ConstrainedTag)TST.GetField(i);
						FAccuracySet = true;
						i1 = 0;

						// seconds
						if ((i1 < Accuracy.Count) && Accuracy.GetField(i1).CheckType((byte)(SB_ASN1_INTEGER), false))
						{
							// The accuracy parts are optional but ordered, and i1 moves past a
							// part only when it matches. Example: a sequence of INTEGER 1 and [1]
							// 500 gives Sec 1, Milli 0 and Micro 500, because the milliseconds
							// test fails at index 1 and the microseconds test then matches it.
							Temp = (TElASN1SimpleTag)Accuracy.GetField(i1);
							FAccuracySec = SBASN1Tree.Unit.ASN1ReadInteger(Temp);
							i1++;
						}

						// milliseconds
						if ((i1 < Accuracy.Count) && Accuracy.GetField(i1).CheckType((byte)(0x80), false))
						{
							Temp = (TElASN1SimpleTag)Accuracy.GetField(i1);
							FAccuracyMilli = SBASN1Tree.Unit.ASN1ReadInteger(Temp);
							i1++;
						}
						
						// microseconds
						if ((i1 < Accuracy.Count) && Accuracy.GetField(i1).CheckType((byte)(0x81), false))
						{
							Temp = (TElASN1SimpleTag)Accuracy.GetField(i1);
							FAccuracyMicro = SBASN1Tree.Unit.ASN1ReadInteger(Temp);
						}
						// done with accuracy

						i++;
					}

					// ordering
					if ((i < TST.Count) && TST.GetField(i).CheckType((byte)(SB_ASN1_BOOLEAN), false)) i++;

					// nonce
					if ((i < TST.Count) && TST.GetField(i).CheckType((byte)(SB_ASN1_INTEGER), false))
					{
						Temp = (TElASN1SimpleTag)TST.GetField(i);
						// ResponseNonce stays empty when the token carries no nonce.
						FResponseNonce = Temp.Content;
						i++;
					}

					// TSA field
					if ((i < TST.Count) && TST.GetField(i).CheckType((byte)(0xA0), true))
					{
						TSAName = (TElASN1ConstrainedTag)TST.GetField(i);
						// Any previous name is freed before a new one is loaded from the first
						// child of the [0] wrapper.
						if (FTSAName != null)
						{
							object Obj = FTSAName;
							SBUtils.Unit.FreeAndNil(ref Obj);
							FTSAName = Obj as SBX509Ext.TElGeneralName;
						}
						FTSAName = new SBX509Ext.TElGeneralName();
						FTSAName.LoadFromTag(TSAName.GetField(0));
						FTSANameSet = true;
					}
					
					// extensions
					if ((i < TST.Count) && TST.GetField(i).CheckType((byte)(0xA1), true))
					{

					}
				}
				catch
				{
					return Result;
				}

				// Reached only after every required check has passed.
				Result = 0;
				FLastValidationResult = 0;
			}
			finally
			{
				Buffer = null;
			}
			return Result;
		}

		public override void Reset()
		{
			base.Reset();
			// After the base fields, this clears the parsed buffers and IgnoreBadSignature. The
			// verifier and its certificates are left as they are.
			FMessageImprint = SBUtils.Unit.EmptyArray;
			FResponseNonce = SBUtils.Unit.EmptyBuffer;
			FCMS = SBUtils.Unit.EmptyArray;
			FIgnoreBadSignature = false;
			FLastValidationResult = 0;
		}

		public SBX509.TElX509Certificate GetSignerCertificate()
		{
			TElMessageVerifier verifier;
			TElPKCS7Issuer iss;
			TElCertificateLookup prototype;
			int Idx;
			SBX509.TElX509Certificate Result = null;

			verifier = (TElMessageVerifier)FVerifier;
			// Returns null when the last verification produced no certificates or no signer
			// identifiers. Only the first signer is looked up.
			if ((verifier.Certificates.Count == 0) || (verifier.CertIDCount == 0)) return Result;

			iss = verifier[0];
			prototype = new TElCertificateLookup(null);
			prototype.Criteria = 0;
			prototype.Options = 0;
			// A subject key identifier is matched on its own; otherwise the issuer name and serial
			// number must both match exactly.
			if (iss.IssuerType == TSBPKCS7IssuerType.itSubjectKeyIdentifier)
			{
				prototype.SubjectKeyIdentifier = iss.SubjectKeyIdentifier;
				prototype.Criteria |= SBCustomCertStorage.__Global.lcSubjectKeyIdentifier;
			}
			else
			{
				prototype.IssuerRDN.Assign(iss.Issuer);
				prototype.SerialNumber = iss.SerialNumber;
				prototype.Criteria |= SBCustomCertStorage.__Global.lcSerialNumber | SBCustomCertStorage.__Global.lcIssuer;
				prototype.Options = SBCustomCertStorage.__Global.loExactMatch | SBCustomCertStorage.__Global.loMatchAll;
			}

			Idx = verifier.Certificates.FindFirst(prototype);
			// FindFirst gives -1 when nothing matches, leaving the result null.
			if (Idx != -1) Result = verifier.Certificates[Idx];

			return Result;
		}

		public override SBTSPCommon.TElTSPInfo.MetaClass GetMetaClass()
		{
			// Returns the subclass's metaclass, so code holding a TElTSPInfo can create another
			// TElClientTSPInfo.
			return TElClientTSPInfo.MetaClass.Instance;
		}

		public override byte[] Nonce 
		{
			get
			{
				return FNonce;
			}
			set
			{
				FNonce = value;
			}
		}

		public SBCustomCertStorage.TElCustomCertStorage Certificates 
		{
			get
			{
				return GetCertificates();
			}
		}

		public byte[] MessageImprint 
		{
			get
			{
				return FMessageImprint;
			}
		}

		public byte[] ResponseNonce 
		{
			get
			{
				return FResponseNonce;
			}
		}

		public byte[] CMS 
		{
			get
			{
				return FCMS;
			}
		}

		public bool IgnoreBadSignature 
		{
			get
			{
				return FIgnoreBadSignature;
			}
			set
			{
				FIgnoreBadSignature = value;
			}
		}

		public int LastValidationResult 
		{
			get
			{
				return FLastValidationResult;
			}
		}

		public int HashAlgorithm 
		{
			get
			{
				return FHashAlgorithm;
			}
		}

		public byte[] HashedData 
		{
			get
			{
				return FHashedData;
			}
		}

		public new class MetaClass : SBTSPCommon.TElTSPInfo.MetaClass
		{
			internal readonly static MetaClass instance = new MetaClass();

			public static new MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			protected internal MetaClass() : 
				base()
			{
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElClientTSPInfo);
				}
			}

			public override object @new()
			{
				return new TElClientTSPInfo();
			}
		}
	}
}
namespace SBTSPCommon
{
	using SBUtils;
	using SBX509Ext;
	using SBASN1Tree;

	/// <summary>
	/// Base holder of time-stamp fields. It owns FTSAName and frees it in Dispose.
	/// </summary>
	public class TElTSPInfo : System.IDisposable
	{
		protected internal bool FDisposed;
		protected internal byte[] FNonce;
		protected internal byte[] FSerialNumber;
		protected internal System.DateTime FTime;
		protected internal bool FAccuracySet;
		protected internal int FAccuracySec;
		protected internal int FAccuracyMilli;
		protected internal int FAccuracyMicro;
		protected internal SBX509Ext.TElGeneralName FTSAName;
		protected internal bool FTSANameSet;

		protected internal virtual void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						object Obj = FTSAName;
						SBUtils.Unit.FreeAndNil(ref Obj);
						FTSAName = Obj as SBX509Ext.TElGeneralName;

						FNonce = null;
						FSerialNumber = null;
						// Finalization is suppressed only on an explicit dispose. FDisposed is set
						// in both cases, so later calls do nothing.
						System.GC.SuppressFinalize(this);
					}

					FDisposed = true;
				}
				finally
				{
				}
			}
		}

		public TElTSPInfo()
		{
			FTSAName = new SBX509Ext.TElGeneralName();
			// Every instance starts with a random 8-byte nonce.
			SBUtils.Unit.SetLength(ref FNonce, 8);
			SBUtils.Unit.SBRndGenerate(FNonce, 0, FNonce.Length);
			// Setting bit 0 and clearing bit 7 of the first byte keeps the nonce non-zero and,
			// read as a big-endian ASN.1 INTEGER, positive. Example: 0xF4 becomes 0xF5, then 0x75.
			FNonce[0] = (byte)((FNonce[0] | 0x01) & 0x7F);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		public virtual void Assign(TElTSPInfo Source)
		{
			// A null Source fails the is test and raises EConvertError.
			if (!(Source is TElTSPInfo)) throw new EConvertError("Invalid object type");

			// The arrays are shared by reference, not copied, while the TSA name is copied into
			// this object's own instance.
			FNonce = Source.FNonce;
			FSerialNumber = Source.FSerialNumber;
			FTime = Source.FTime;
			FAccuracySet = Source.FAccuracySet;
			FAccuracySec = Source.FAccuracySec;
			FAccuracyMilli = Source.FAccuracyMilli;
			FAccuracyMicro = Source.FAccuracyMicro;
			FTSAName.Assign(Source.FTSAName);
			FTSANameSet = Source.FTSANameSet;
		}

		public virtual void Reset()
		{
			FNonce = SBUtils.Unit.EmptyBuffer;
			FSerialNumber = SBUtils.Unit.EmptyArray;
			// Time resets to the OLE Automation zero date, not DateTime.MinValue.
			FTime = System.DateTime.FromOADate(0);
			FAccuracySet = false;
			FAccuracySec = 0;
			FAccuracyMilli = 0;
			FAccuracyMicro = 0;
			// The TSA name object is kept and only marked unknown.
			FTSAName.NameType = TSBGeneralName.gnUnknown;
			FTSANameSet = false;
		}

		public virtual TElTSPInfo.MetaClass GetMetaClass()
		{
			return TElTSPInfo.MetaClass.Instance;
		}

		public byte[] SerialNumber
		{
			get
			{
				return FSerialNumber;
			}
			set
			{
				FSerialNumber = value;
			}
		}

		public virtual byte[] Nonce
		{
			get
			{
				return FNonce;
			}
			set
			{
				FNonce = value;
			}
		}

		public virtual System.DateTime Time
		{
			get
			{
				return FTime;
			}
			set
			{
				FTime = value;
			}
		}

		public virtual int AccuracySec 
		{
			get
			{
				return FAccuracySec;
			}
			set
			{
				FAccuracySec = value;
			}
		}

		public virtual int AccuracyMilli 
		{
			get
			{
				return FAccuracyMilli;
			}
			set
			{
				FAccuracyMilli = value;
			}
		}

		public virtual int AccuracyMicro 
		{
			get
			{
				return FAccuracyMicro;
			}
			set
			{
				FAccuracyMicro = value;
			}
		}

		public virtual bool AccuracySet 
		{
			get
			{
				return FAccuracySet;
			}
			set
			{
				FAccuracySet = value;
			}
		}

		public virtual SBX509Ext.TElGeneralName TSAName 
		{
			get
			{
				return FTSAName;
			}
		}

		public virtual bool TSANameSet 
		{
			get
			{
				return FTSANameSet;
			}
			set
			{
				FTSANameSet = value;
			}
		}

		public class MetaClass
		{
			internal readonly static MetaClass instance = new MetaClass();

			public static MetaClass Instance
			{
				get
				{
					return instance;
				}	
			}

			protected internal MetaClass()
			{
			}

			public virtual System.Type ActualType
			{
				get
				{
					return typeof(TElTSPInfo);
				}
			}

			public virtual object @new()
			{
				return new TElTSPInfo();
			}
		}
	}

	public class TElTSPClass : SBUtils.TSBControlBase
	{
		private const byte SB_ASN1_OCTETSTRING = 0x04;
		private const byte SB_ASN1_OBJECT = 0x06;

		protected bool FDisposed;

		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing) System.GC.SuppressFinalize(this);
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElTSPClass(SBUtils.TSBComponentBase Owner) : 
			base()
		{
		}

		/// <summary>
		/// Returns true only when Imprint decodes to one element holding an algorithm identifier
		/// and an octet string whose content equals HashedData, with the OID equal to Algorithm's.
		/// When GetOIDByHashAlgorithm gives null or an empty array, the OID check is skipped and
		/// only the digest is compared.
		/// </summary>
		public bool ValidateImprint(int Algorithm, byte[] HashedData, byte[] Imprint)
		{
			TElASN1ConstrainedTag TST, MessageImprint, HashingAlgorithm;
			TElASN1SimpleTag Temp;
			byte[] HashAlgOID;
			bool Result = false;

			TST = new TElASN1ConstrainedTag();

			try
			{
				// Input that cannot be decoded yields false, whether the failure comes back as
				// false or as an exception.
				if (!TST.LoadFromBuffer(Imprint)) return Result;
			}
			catch
			{
				return Result;
			}

			if (TST.Count != 1) return Result;

			MessageImprint = TST.GetField(0) as TElASN1ConstrainedTag;
			if ((MessageImprint == null) || !MessageImprint.IsConstrained) return Result;
			if (MessageImprint.Count != 2) return Result;

			HashingAlgorithm = MessageImprint.GetField(0) as TElASN1ConstrainedTag;
			if ((HashingAlgorithm == null) || !HashingAlgorithm.IsConstrained) return Result;
			if ((HashingAlgorithm.Count != 1) && (HashingAlgorithm.Count != 2)) return Result;

			Temp = (TElASN1SimpleTag)(HashingAlgorithm.GetField(0));
			if (Temp.TagId != SB_ASN1_OBJECT) return Result;

			HashAlgOID = SBUtils.Unit.GetOIDByHashAlgorithm(Algorithm);
			if ((HashAlgOID != null) && (HashAlgOID.Length != 0) &&
				(!SBUtils.Unit.CompareMem(Temp.Content, HashAlgOID))) return Result;

			Temp = (TElASN1SimpleTag)(MessageImprint.GetField(1));
			if (Temp.TagId != SB_ASN1_OCTETSTRING) return Result;

			// Null counts as length 0 on both sides, and lengths are compared before bytes.
			if (((Temp.Content == null ? 0 : Temp.Content.Length) != (HashedData == null ? 0 : HashedData.Length)) ||
				(!SBUtils.Unit.CompareMem(HashedData, Temp.Content))) return Result;

			return true;
		}
	}
}
