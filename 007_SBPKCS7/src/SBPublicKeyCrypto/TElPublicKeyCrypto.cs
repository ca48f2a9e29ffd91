/*
 * Provides the shared front end for public-key encrypt, decrypt, sign and verify operations, in
 * buffer, stream and background-thread forms, while the algorithm work itself is left to virtual
 * Init/Update/Final methods that a subclass overrides. Each public call checks FBusy, operation
 * support and the needed half of FKeyMaterial, then turns its input into FInputSpool,
 * Base64-decoding it when InputEncoding asks. It then runs an Internal* method that drives Init,
 * Update and Final. Results reach FOutput or FOutputStream through WriteToOutput, Base64-encoded
 * when OutputEncoding asks, and buffer callers can pass OutSize 0 to learn the needed size. Begin*
 * methods hand the same work to a worker thread and set FBusy; OnThreadTerminate records the
 * outcome and the matching End* method polls for it, so each Begin* must be closed by its own End*
 * or by CancelAsyncOperation before other calls succeed.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBCryptoProv;
using SBCryptoProvUtils;
using SBCryptoProvManager;
using SBCustomCrypto;
using SBEncoding;
using SBThreading;
using SBAlgorithmIdentifier;
using static SBUtils.__Global;
using static SBConstants.__Global;
using static SBCryptoProv.__Global;
using static SBCryptoProvUtils.__Global;
using static SBCryptoProvManager.__Global;

namespace SBPublicKeyCrypto
{
	public partial class TElPublicKeyCrypto : TElCustomCrypto
	{
		
		/// <summary>
		/// Key used by the operations: public-key operations check its PublicKey flag, private ones
		/// its SecretKey flag, and provider selection reads its FKey and FProvider.
		/// </summary>
		protected internal TElPublicKeyMaterial FKeyMaterial;
		
		/// <summary>
		/// In buffer mode this collects the whole result. In stream mode WriteToOutput sends data
		/// straight to FOutputStream, so this holds at most the Base64 tail before that too is
		/// written out.
		/// </summary>
		protected internal byte[] FOutput;
		
		/// <summary>
		/// Destination used by WriteToOutput and by the Base64 tail writes when FOutputIsStream is
		/// true; the stream Internal* methods set it and Reset clears it.
		/// </summary>
		protected internal Stream FOutputStream;
		
		/// <summary>
		/// Chooses between FOutput and FOutputStream. Buffer entry points set it false and stream
		/// ones true, and the End* methods use it to tell buffer and stream async calls apart.
		/// </summary>
		protected internal bool FOutputIsStream;
		
		/// <summary>
		/// When true, detached sign and verify take their data bytes as given and skip Base64 input
		/// decoding; the flag is also passed to the provider context as a property.
		/// </summary>
		protected internal bool FInputIsHash;
		
		/// <summary>
		/// Binary or Base64; read by DecodeInput and by the streaming loops to decide whether
		/// incoming bytes are decoded first.
		/// </summary>
		protected internal TSBPublicKeyCryptoEncoding FInputEncoding;
		
		/// <summary>
		/// Binary or Base64; when Base64, each pipeline starts a fresh encoder in FOutB64Ctx and
		/// ends by appending the encoder's tail.
		/// </summary>
		protected internal TSBPublicKeyCryptoEncoding FOutputEncoding;
		
		/// <summary>
		/// Decoder state, reinitialized before each decode pass so that one operation's leftover
		/// state does not carry into the next.
		/// </summary>
		protected internal TSBBase64Context FInB64Ctx;
		
		/// <summary>
		/// Encoder state shared between WriteToOutput, which feeds it chunk by chunk, and the
		/// finalization step of the Internal* methods, which flushes its tail.
		/// </summary>
		protected internal TSBBase64Context FOutB64Ctx;
		
		/// <summary>
		/// Holds the decoded input for buffer operations. The streaming Base64 paths reuse it as
		/// scratch for each decoded chunk, and detached verification first places the decoded
		/// signature here before calling VerifyInit.
		/// </summary>
		protected internal byte[] FInputSpool;
		
		/// <summary>
		/// True from a Begin* call until the matching End* consumes the result or
		/// CancelAsyncOperation runs. While it is true, every synchronous and Begin* call throws
		/// and the property setters return without changing anything.
		/// </summary>
		protected internal bool FBusy = false;
		
		/// <summary>
		/// Set by OnThreadTerminate; the End* methods and CancelAsyncOperation poll it every 50 ms.
		/// </summary>
		protected internal bool FAsyncOperationFinished = false;
		
		/// <summary>
		/// Handler run by OnThreadTerminate with the success flag once the worker has finished.
		/// </summary>
		protected internal TSBAsyncOperationFinishedEvent FOnAsyncOperationFinished = null;
		
		/// <summary>
		/// Provider tried first by GetSuitableCryptoProvider, used only if it supports the
		/// requested operation.
		/// </summary>
		protected internal TElCustomCryptoProvider FCryptoProvider;
		
		/// <summary>
		/// Manager consulted by GetSuitableCryptoProvider when the explicit provider cannot do the
		/// operation; without it the default manager is used.
		/// </summary>
		protected internal TElCustomCryptoProviderManager FCryptoProviderManager;
		
		/// <summary>
		/// Provider context; Reset and Dispose release it, and SetInputIsHash and SetHashAlgorithm
		/// update it live when it exists.
		/// </summary>
		protected internal TElCustomCryptoContext FContext;
		
		/// <summary>
		/// Outcome copied from the worker in OnThreadTerminate. When it is false, End* throws with
		/// FAsyncOperationError, or with a generic message if that text is empty.
		/// </summary>
		protected internal bool FAsyncOperationSucceeded = false;
		
		/// <summary>
		/// Error text from the worker; it is reset to empty by each Begin* call.
		/// </summary>
		protected internal string FAsyncOperationError = "";
		
		/// <summary>
		/// Operation started by the last Begin* call; each End* refuses to run unless its own
		/// operation matches this.
		/// </summary>
		protected internal TSBPublicKeyOperation FAsyncOperation;
		
		/// <summary>
		/// Verification outcome copied from the worker and returned by EndVerify and
		/// EndVerifyDetached.
		/// </summary>
		protected internal TSBPublicKeyVerificationResult FVerificationResult;
		
		/// <summary>
		/// Worker for the pending async operation. It is null when idle, because OnThreadTerminate
		/// clears it after copying the results.
		/// </summary>
		protected internal TElThread FWorkingThread = null;
		
		/// <summary>
		/// Hash algorithm id kept locally; GetHashAlgorithm reports it when there is no provider
		/// context.
		/// </summary>
		protected internal int FHashAlg;
		
		public class MetaClass
		{
			/// <summary>
			/// Created once when the class is initialized and exposed through Instance and
			/// GetMetaClass.
			/// </summary>
			internal static readonly MetaClass instance = new MetaClass();
			
			public static MetaClass Instance { 
			  get { 
						return instance; 
			  }
			}
			
			public virtual Type ActualType { 
			  get { 
						return typeof(TElPublicKeyCrypto); 
			  }
			}
			
			public virtual object @new()
			{
				return new TElPublicKeyCrypto();
			}
			
			public virtual object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPublicKeyCrypto(Manager, CryptoProvider);
			}
			
			public virtual object @new(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPublicKeyCrypto(Alg, Manager, CryptoProvider);
			}
			
			public virtual object @new(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPublicKeyCrypto(OID, Manager, CryptoProvider);
			}
			
			public virtual object @new(TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPublicKeyCrypto(CryptoProvider);
			}
			
			public virtual object @new(int Alg, [Optional][DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPublicKeyCrypto(Alg, CryptoProvider);
			}
			
			public virtual object @new(byte[] OID, [Optional][DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPublicKeyCrypto(OID, CryptoProvider);
			}
			
			protected internal virtual string GetDescription()
			{
				return "Base class for public key encryption. Do not instantiate.";
			}
			
			protected internal virtual string GetName()
			{
				return "Empty";
			}
			
			/// <summary>
			/// Both IsAlgorithmSupported overloads answer false here, for OIDs and for numeric ids
			/// alike.
			/// </summary>
			protected internal virtual bool IsAlgorithmSupported(byte[] OID)
			{
				return false;
			}
			
			protected internal virtual bool IsAlgorithmSupported(int Alg)
			{
				return false;
			}
			
			protected internal MetaClass(){}
		}
		/// <summary>
		/// Returns the shared base descriptor. The method is virtual so that a subclass can return
		/// its own descriptor.
		/// </summary>
		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}
		
		/// <summary>
		/// These static helpers read this class's own MetaClass.instance, so they give the base
		/// answers and not those of a subclass descriptor.
		/// </summary>
		protected internal static string GetDescription()
		{
			return MetaClass.instance.GetDescription();
		}
		
		protected internal static string GetName()
		{
			return MetaClass.instance.GetName();
		}
		
		protected internal static bool IsAlgorithmSupported(byte[] OID)
		{
			return MetaClass.instance.IsAlgorithmSupported(OID);
		}
		
		protected internal static bool IsAlgorithmSupported(int Alg)
		{
			return MetaClass.instance.IsAlgorithmSupported(Alg);
		}
		
		/// <summary>
		/// Adds the InputIsHash flag, encoded as a buffer, to the parameters built for a provider
		/// context; overrides can add further properties.
		/// </summary>
		protected internal virtual void AdjustContextProps(TElCPParameters Params)
		{
			 Params.Add(SB_CTXPROP_INPUT_IS_HASH, GetBufferFromBool(FInputIsHash), 0);
		}
		
		/// <summary>
		/// Replaces FInputSpool with the decoded form of InSize bytes of InData starting at
		/// InIndex. Binary input is copied as is. Base64 input goes through a fresh decoder: the
		/// first B64Decode call reports the decoded size in bytesCopied, the spool is resized to
		/// that size and the call is repeated to fill it. Finalization is then done the same way,
		/// appending any tail bytes after bytesCopied. A failed decode or finalization raises
		/// "Invalid Base64 encoding".
		/// </summary>
		protected internal void DecodeInput(byte[] InData, int InIndex, int InSize)
		{
			if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBinary) {
				SetLength(ref FInputSpool, InSize);
				Move(InData, InIndex, FInputSpool, 0, InSize);
			}
			
			else
			 {
				SBEncoding.__Global.B64InitializeDecoding(ref FInB64Ctx);
				int bytesCopied = 0;
				SBEncoding.__Global.B64Decode(ref FInB64Ctx, InData, InIndex, InSize, ref FInputSpool, 0, ref bytesCopied);
				SetLength(ref FInputSpool, bytesCopied);
				if (!SBEncoding.__Global.B64Decode(ref FInB64Ctx, InData, InIndex, InSize, ref FInputSpool, 0, ref bytesCopied))
				 throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
				int sz2 = 0;
				bool finalized = SBEncoding.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, bytesCopied, ref sz2);
				// The spool is grown and finalized a second time only when the first finalize
				// reported tail bytes; with no tail, the result of the first finalize stands.
				if (sz2 > 0)
				 {
					SetLength(ref FInputSpool, bytesCopied + sz2);
					finalized = SBEncoding.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, bytesCopied, ref sz2);
				}
				
				if (!finalized)
				 throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
			}
			
		}
		
		/// <summary>
		/// Called when the worker ends. It copies the worker's success flag, error text and
		/// verification result into this object, then drops the thread reference so FWorkingThread
		/// is null again.
		/// </summary>
		protected internal void OnThreadTerminate(object Sender)
		{
			FAsyncOperationSucceeded = ((TElPublicKeyCryptoWorkingThread) FWorkingThread).Success;
			FAsyncOperationError = ((TElPublicKeyCryptoWorkingThread) FWorkingThread).ErrorMessage;
			FVerificationResult = ((TElPublicKeyCryptoWorkingThread) FWorkingThread).VerificationResult;
			FWorkingThread = null;
			// FAsyncOperationFinished is set before the handler runs, so the handler may call the
			// matching End* method to collect the result.
			FAsyncOperationFinished = true;
			if (FOnAsyncOperationFinished != null)
			 FOnAsyncOperationFinished(this, FAsyncOperationSucceeded);
		}
		
		/// <summary>
		/// Runs the encrypt pipeline over all of FInputSpool. It clears FOutput, starts a fresh
		/// Base64 encoder if needed, and calls EncryptInit, EncryptUpdate and EncryptFinal.
		/// EncryptFinal sits in a finally block, so it runs even when the update throws; the
		/// exception still propagates, and the Base64 tail step is then skipped.
		/// </summary>
		protected internal void InternalEncrypt()
		{
			SetLength(ref FOutput, 0);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 SBEncoding.__Global.B64InitializeEncoding(ref FOutB64Ctx, 0, TSBEOLMarker.emNone, false);
			EncryptInit();
			try {
				EncryptUpdate(FInputSpool, 0, (FInputSpool != null) ?FInputSpool.Length : 0);
			} finally {
				EncryptFinal();
			}
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 {
				int sz2 = 0;
				int sz1 = (FOutput != null) ? FOutput.Length : 0;
				SBEncoding.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, (int) (sz1), ref sz2);
				SetLength(ref FOutput, sz1 + sz2);
				SBEncoding.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, (int) (sz1), ref sz2);
				if (FOutputIsStream)
				 {
					FOutputStream.Write(FOutput, 0, (FOutput != null) ? FOutput.Length : 0);
					SetLength(ref FOutput, 0);
				}
				
			}
			
		}
		
		/// <summary>
		/// Same shape as InternalEncrypt, using DecryptInit, DecryptUpdate and DecryptFinal, with
		/// the same Base64 tail handling for output.
		/// </summary>
		protected internal void InternalDecrypt()
		{
			SetLength(ref FOutput, 0);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 SBEncoding.__Global.B64InitializeEncoding(ref FOutB64Ctx, 0, TSBEOLMarker.emNone, false);
			DecryptInit();
			try {
				DecryptUpdate(FInputSpool, 0, (FInputSpool != null) ?FInputSpool.Length : 0);
			} finally {
				DecryptFinal();
			}
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 {
				int sz2 = 0;
				int sz1 = (FOutput != null) ? FOutput.Length : 0;
				SBEncoding.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, (int) (sz1), ref sz2);
				SetLength(ref FOutput, sz1 + sz2);
				SBEncoding.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, (int) (sz1), ref sz2);
				if (FOutputIsStream)
				 {
					FOutputStream.Write(FOutput, 0, (FOutput != null) ? FOutput.Length : 0);
					SetLength(ref FOutput, 0);
				}
				
			}
			
		}
		
		/// <summary>
		/// Signs the whole of FInputSpool. SignInit(false) requests a signature that is not
		/// detached, and SignFinal runs in finally just as EncryptFinal does.
		/// </summary>
		protected internal void InternalSign()
		{
			SetLength(ref FOutput, 0);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 SBEncoding.__Global.B64InitializeEncoding(ref FOutB64Ctx, 0, TSBEOLMarker.emNone, false);
			SignInit(false);
			try {
				SignUpdate(FInputSpool, 0, (FInputSpool != null) ?FInputSpool.Length : 0);
			} finally {
				SignFinal();
			}
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 {
				int sz2 = 0;
				int sz1 = (FOutput != null) ? FOutput.Length : 0;
				SBEncoding.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, (int) (sz1), ref sz2);
				SetLength(ref FOutput, sz1 + sz2);
				SBEncoding.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, (int) (sz1), ref sz2);
				if (FOutputIsStream)
				 {
					FOutputStream.Write(FOutput, 0, (FOutput != null) ? FOutput.Length : 0);
					SetLength(ref FOutput, 0);
				}
				
			}
			
		}
		
		/// <summary>
		/// Differs from InternalSign only in calling SignInit(true), which asks the subclass for a
		/// detached signature.
		/// </summary>
		protected internal void InternalSignDetached()
		{
			SetLength(ref FOutput, 0);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 SBEncoding.__Global.B64InitializeEncoding(ref FOutB64Ctx, 0, TSBEOLMarker.emNone, false);
			SignInit(true);
			try {
				SignUpdate(FInputSpool, 0, (FInputSpool != null) ?FInputSpool.Length : 0);
			} finally {
				SignFinal();
			}
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 {
				int sz2 = 0;
				int sz1 = (FOutput != null) ? FOutput.Length : 0;
				SBEncoding.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, (int) (sz1), ref sz2);
				SetLength(ref FOutput, sz1 + sz2);
				SBEncoding.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, (int) (sz1), ref sz2);
				if (FOutputIsStream)
				 {
					FOutputStream.Write(FOutput, 0, (FOutput != null) ? FOutput.Length : 0);
					SetLength(ref FOutput, 0);
				}
				
			}
			
		}
		
		/// <summary>
		/// Verification with the signature embedded in the input. VerifyInit gets no separate
		/// signature, and FInputSpool goes through VerifyUpdate. Anything the subclass writes
		/// through WriteToOutput is handled as in the other pipelines, ending up in FOutput or the
		/// stream.
		/// </summary>
		protected internal TSBPublicKeyVerificationResult InternalVerify()
		{
			SetLength(ref FOutput, 0);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 SBEncoding.__Global.B64InitializeEncoding(ref FOutB64Ctx, 0, TSBEOLMarker.emNone, false);
			try {
				VerifyInit(false, null, 0, 0);
			}
			catch (EElCryptoProviderInvalidSignatureError ) {
				return TSBPublicKeyVerificationResult.pkvrInvalidSignature;
				
			}
			catch (Exception ) {
				throw ;
				
			}
			TSBPublicKeyVerificationResult Result;
			try {
				VerifyUpdate(FInputSpool, 0, (FInputSpool != null) ?FInputSpool.Length : 0);
			} finally {
				// The result comes from VerifyFinal in a finally block, so finalization runs even
				// if VerifyUpdate throws. In that case the exception propagates and no result is
				// returned.
				Result = VerifyFinal();
			}
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 {
				int sz2 = 0;
				int sz1 = (FOutput != null) ? FOutput.Length : 0;
				SBEncoding.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, (int) (sz1), ref sz2);
				SetLength(ref FOutput, sz1 + sz2);
				SBEncoding.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, (int) (sz1), ref sz2);
				if (FOutputIsStream)
				 {
					FOutputStream.Write(FOutput, 0, (FOutput != null) ? FOutput.Length : 0);
					SetLength(ref FOutput, 0);
				}
				
			}
			
			return Result;
		}
		
		/// <summary>
		/// Feeds FInputSpool to VerifyUpdate and returns VerifyFinal's result without calling
		/// VerifyInit. The callers in this class call VerifyInit with the decoded signature first
		/// and only then load the data into FInputSpool.
		/// </summary>
		protected internal TSBPublicKeyVerificationResult InternalVerifyDetached()
		{
			TSBPublicKeyVerificationResult Result;
			try {
				VerifyUpdate(FInputSpool, 0, (FInputSpool != null) ?FInputSpool.Length : 0);
			} finally {
				Result = VerifyFinal();
			}
			return Result;
		}
		
		/// <summary>
		/// Stream encryption reads the input in one piece, not in chunks. A Count of 0 means
		/// everything from the current position to the end; for example, Length 1000 at Position
		/// 200 gives 800. The bytes are read with a single Read call, decoded into FInputSpool and
		/// encrypted by the buffer pipeline, which writes to OutStream because FOutputIsStream is
		/// set.
		/// </summary>
		protected internal void InternalEncrypt(Stream InStream, Stream OutStream, [DefaultParameterValue(0)][Optional] int Count)
		{
			FOutputStream = OutStream;
			FOutputIsStream = true;
			if (Count == 0)
			 Count = (int) (InStream.Length - InStream.Position);
			byte[] InBuffer = null;
			int Actual = 0;
			SetLength(ref InBuffer, Count);
			Actual = InStream.Read(InBuffer, 0, Count);
			DecodeInput(InBuffer, 0, Actual);
			InternalEncrypt();
		}
		
		/// <summary>
		/// Handles the stream the same way as InternalEncrypt: one read of Count bytes, decoding,
		/// then the buffer pipeline with output sent to OutStream.
		/// </summary>
		protected internal void InternalDecrypt(Stream InStream, Stream OutStream, [DefaultParameterValue(0)][Optional] int Count)
		{
			FOutputStream = OutStream;
			FOutputIsStream = true;
			if (Count == 0)
			 Count = (int) (InStream.Length - InStream.Position);
			byte[] InBuffer = null;
			int Actual = 0;
			SetLength(ref InBuffer, Count);
			Actual = InStream.Read(InBuffer, 0, Count);
			DecodeInput(InBuffer, 0, Actual);
			InternalDecrypt();
		}
		
		/// <summary>
		/// Signing streams the input in chunks of up to 4096 bytes instead of loading it whole.
		/// When InputEncoding asks for Base64, each chunk is decoded with one decoder kept open
		/// across chunks and then fed to SignUpdate. After the loop the decoder is finalized, and
		/// any remaining bytes are signed too.
		/// </summary>
		protected internal void InternalSign(Stream InStream, Stream OutStream, [DefaultParameterValue(0)][Optional] int Count)
		{
			if (Count == 0)
			 Count = (int) (InStream.Length - InStream.Position);
			int CmpSize = EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoSign);
			FOutputStream = OutStream;
			FOutputIsStream = true;
			int sz = 0;
			if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 SBEncoding.__Global.B64InitializeDecoding(ref FInB64Ctx);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 SBEncoding.__Global.B64InitializeEncoding(ref FOutB64Ctx, 0, TSBEOLMarker.emNone, false);
			byte[] Buf = null;
			SignInit(false);
			SetLength(ref Buf, 4096);
			try {
				// Count falls by the number of bytes actually read on each pass, so the loop ends
				// once Count bytes are consumed; for example, Count 10000 takes reads of 4096,
				// 4096 and 1808.
				while (Count > 0) {
					int Actual = InStream.Read(Buf, 0, (int) (Min(Buf != null ? Buf.Length : 0, Count)));
					if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
					 {
						sz = 0;
						// B64Decode is called twice per chunk: the first call sets sz to the
						// decoded size, the spool is resized, and the second call fills it and
						// reports whether the chunk was valid.
						SBEncoding.__Global.B64Decode(ref FInB64Ctx, Buf, 0, Actual, ref FInputSpool, 0, ref sz);
						SetLength(ref FInputSpool, sz);
						if (!SBEncoding.__Global.B64Decode(ref FInB64Ctx, Buf, 0, Actual, ref FInputSpool, 0, ref sz))
						 throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
						SignUpdate(FInputSpool, 0, sz);
					}
					
					else
					 SignUpdate(Buf, 0, Actual);
					Count = Count - Actual;
				}
				if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
				 {
					sz = 0;
					SBEncoding.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref sz);
					SetLength(ref FInputSpool, sz);
					if (!SBEncoding.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref sz))
					 throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
					if (sz > 0)
					 SignUpdate(FInputSpool, 0, sz);
				}
				
			} finally {
				// SignFinal and the Base64 tail run in finally, so the signature is finalized even
				// if reading or decoding fails. The encoder tail is written directly to OutStream
				// because WriteToOutput has already streamed the body.
				SignFinal();
				if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
				 {
					sz = 0;
					SBEncoding.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, 0, ref sz);
					SetLength(ref FOutput, sz);
					if (sz > 0)
					 {
						SetLength(ref FOutput, sz);
						SBEncoding.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, 0, ref sz);
						FOutputStream.Write(FOutput, 0, sz);
					}
					
				}
				
			}
		}
		
		/// <summary>
		/// Like the stream form of InternalSign, but it calls SignInit(true). When InputIsHash is
		/// set, chunks are passed to SignUpdate as raw bytes, with no Base64 decoding whatever
		/// InputEncoding says.
		/// </summary>
		protected internal void InternalSignDetached(Stream InStream, Stream OutStream, [DefaultParameterValue(0)][Optional] int Count)
		{
			if (Count == 0)
			 Count = (int) (InStream.Length - InStream.Position);
			int CmpSize = EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoSignDetached);
			FOutputStream = OutStream;
			FOutputIsStream = true;
			int sz = 0;
			if (!FInputIsHash)
			 {
				if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
				 SBEncoding.__Global.B64InitializeDecoding(ref FInB64Ctx);
			}
			
			// FOutput is emptied because the Base64 tail in the finally block is assembled in it
			// starting at offset 0.
			SetLength(ref FOutput, 0);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 SBEncoding.__Global.B64InitializeEncoding(ref FOutB64Ctx, 0, TSBEOLMarker.emNone, false);
			byte[] Buf = null;
			SignInit(true);
			SetLength(ref Buf, 4096);
			try {
				while (Count > 0) {
					int Actual = InStream.Read(Buf, 0, (int) (Min(Buf != null ? Buf.Length : 0, Count)));
					if (!FInputIsHash)
					 {
						if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
						 {
							sz = 0;
							SBEncoding.__Global.B64Decode(ref FInB64Ctx, Buf, 0, Actual, ref FInputSpool, 0, ref sz);
							SetLength(ref FInputSpool, sz);
							if (!SBEncoding.__Global.B64Decode(ref FInB64Ctx, Buf, 0, Actual, ref FInputSpool, 0, ref sz))
							 throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
							SignUpdate(FInputSpool, 0, sz);
						}
						
						else
						 SignUpdate(Buf, 0, Actual);
					}
					
					else
					 SignUpdate(Buf, 0, Actual);
					Count = Count - Actual;
				}
				if (!FInputIsHash)
				 {
					if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
					 {
						sz = 0;
						SBEncoding.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref sz);
						SetLength(ref FInputSpool, sz);
						if (!SBEncoding.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref sz))
						 throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
						if (sz > 0)
						 SignUpdate(FInputSpool, 0, sz);
					}
					
				}
				
			} finally {
				SignFinal();
				if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
				 {
					sz = 0;
					SBEncoding.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, 0, ref sz);
					if (sz > 0)
					 {
						SetLength(ref FOutput, sz);
						SBEncoding.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, 0, ref sz);
						FOutputStream.Write(FOutput, 0, sz);
					}
					
				}
				
			}
		}
		
		/// <summary>
		/// Streaming form of InternalVerify. Chunks of up to 4096 bytes are decoded if needed and
		/// passed to VerifyUpdate, and VerifyFinal's result is returned. Unlike the buffer form,
		/// this one does not turn an invalid-signature error from VerifyInit into a result.
		/// </summary>
		protected internal TSBPublicKeyVerificationResult InternalVerify(Stream InStream, Stream OutStream, [DefaultParameterValue(0)][Optional] int Count)
		{
			if (Count == 0)
			 Count = (int) (InStream.Length - InStream.Position);
			FOutputStream = OutStream;
			FOutputIsStream = true;
			int sz = 0;
			if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 SBEncoding.__Global.B64InitializeDecoding(ref FInB64Ctx);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 SBEncoding.__Global.B64InitializeEncoding(ref FOutB64Ctx, 0, TSBEOLMarker.emNone, false);
			byte[] Buf = null;
			VerifyInit(false, null, 0, 0);
			SetLength(ref Buf, 4096);
			TSBPublicKeyVerificationResult Result;
			try {
				while (Count > 0) {
					int Actual = InStream.Read(Buf, 0, (int) (Min(Buf != null ? Buf.Length : 0, Count)));
					if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
					 {
						sz = 0;
						SBEncoding.__Global.B64Decode(ref FInB64Ctx, Buf, 0, Actual, ref FInputSpool, 0, ref sz);
						SetLength(ref FInputSpool, sz);
						if (!SBEncoding.__Global.B64Decode(ref FInB64Ctx, Buf, 0, Actual, ref FInputSpool, 0, ref sz))
						 throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
						VerifyUpdate(FInputSpool, 0, sz);
					}
					
					else
					 VerifyUpdate(Buf, 0, Actual);
					Count = Count - Actual;
				}
				if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
				 {
					sz = 0;
					SBEncoding.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref sz);
					SetLength(ref FInputSpool, sz);
					if (!SBEncoding.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref sz))
					 throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
					if (sz > 0)
					 VerifyUpdate(FInputSpool, 0, sz);
				}
				
			} finally {
				// Result is taken in finally, so VerifyFinal runs even when the loop throws; the
				// encoder's tail is then written straight to OutStream.
				Result = VerifyFinal();
				if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
				 {
					int sz1 = 0;
					SBEncoding.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, 0, ref sz1);
					if (sz1 > 0)
					 {
						SetLength(ref FOutput, sz1);
						SBEncoding.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, 0, ref sz1);
						FOutputStream.Write(FOutput, 0, sz1);
					}
					
				}
				
			}
			return Result;
		}
		
		/// <summary>
		/// Detached verification over two streams. The whole signature is read at once, SigCount
		/// bytes or the rest of SigStream when SigCount is 0, decoded into FInputSpool and passed
		/// to VerifyInit. The data stream is then processed in chunks of up to 4096 bytes, which
		/// are decoded only when InputIsHash is false and InputEncoding is Base64, and the result
		/// comes from VerifyFinal.
		/// </summary>
		protected internal TSBPublicKeyVerificationResult InternalVerifyDetached(Stream InStream, Stream SigStream, [DefaultParameterValue(0)][Optional] int InCount, [DefaultParameterValue(0)][Optional] int SigCount)
		{
			if (InCount == 0)
			 InCount = (int) (InStream.Length - InStream.Position);
			if (SigCount == 0)
			 SigCount = (int) (SigStream.Length - SigStream.Position);
			int sz = 0;
			byte[] Buf = null;
			SetLength(ref Buf, SigCount);
			SigStream.Read(Buf, 0, SigCount);
			DecodeInput(Buf, 0, SigCount);
			// The decoder is started again after the signature is decoded, because DecodeInput
			// finalized it and the data needs a fresh Base64 state.
			if (!FInputIsHash)
			 {
				if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
				 SBEncoding.__Global.B64InitializeDecoding(ref FInB64Ctx);
			}
			
			VerifyInit(true, FInputSpool, 0, (FInputSpool != null) ?FInputSpool.Length : 0);
			// Buf held the whole signature; it is resized here and reused as the chunk buffer for
			// the data.
			SetLength(ref Buf, 4096);
			TSBPublicKeyVerificationResult Result;
			try {
				while (InCount > 0) {
					int Actual = InStream.Read(Buf, 0, (int) (Min(Buf != null ? Buf.Length : 0, InCount)));
					if (!FInputIsHash)
					 {
						if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
						 {
							sz = 0;
							SBEncoding.__Global.B64Decode(ref FInB64Ctx, Buf, 0, Actual, ref FInputSpool, 0, ref sz);
							SetLength(ref FInputSpool, sz);
							if (!SBEncoding.__Global.B64Decode(ref FInB64Ctx, Buf, 0, Actual, ref FInputSpool, 0, ref sz))
							 throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
							VerifyUpdate(FInputSpool, 0, sz);
						}
						
						else
						 VerifyUpdate(Buf, 0, Actual);
					}
					
					else
					 VerifyUpdate(Buf, 0, Actual);
					InCount = InCount - Actual;
				}
				if (!FInputIsHash)
				 {
					if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
					 {
						sz = 0;
						SBEncoding.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref sz);
						SetLength(ref FInputSpool, sz);
						if (!SBEncoding.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref sz))
						 throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
						if (sz > 0)
						 VerifyUpdate(FInputSpool, 0, sz);
					}
					
				}
				
			} finally {
				Result = VerifyFinal();
			}
			return Result;
		}
		
		/// <summary>
		/// Default for each algorithm hook below: it throws "Unsupported operation", so an
		/// operation works only when a subclass overrides its Init, Update and Final methods. The
		/// Detached argument tells the override whether to produce a detached signature.
		/// </summary>
		protected internal virtual void SignInit(bool Detached)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual void SignFinal()
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual void EncryptInit()
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual void EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual void EncryptFinal()
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual void DecryptInit()
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual void DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual void DecryptFinal()
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		/// <summary>
		/// VerifyInit receives the signature only in detached mode; InternalVerify passes null with
		/// size 0.
		/// </summary>
		protected internal virtual void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual TSBPublicKeyVerificationResult VerifyFinal()
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		/// <summary>
		/// Entry points use this size in bytes for the given input and operation to size or check
		/// OutBuffer, and each Begin* that calls it does so before starting work. The base version
		/// throws.
		/// </summary>
		protected internal virtual int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, TSBPublicKeyOperation Operation)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		/// <summary>
		/// Destination for result bytes. With Base64 output, each chunk is encoded through
		/// FOutB64Ctx: a first B64Encode call gives the size and a second fills Tmp. The encoded
		/// bytes, or the raw ones in binary mode, go to FOutputStream in stream mode or are
		/// appended to FOutput. Appending grows FOutput by exactly the new size; for example, 128
		/// existing bytes plus a 64-byte chunk gives 192, with the chunk copied at offset 128.
		/// </summary>
		protected internal virtual void WriteToOutput(byte[] Buffer, int Index, int Size)
		{
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 {
				byte[] Tmp = null;
				int sz = 0;
				SBEncoding.__Global.B64Encode(ref FOutB64Ctx, Buffer, Index, Size, ref Tmp, 0, ref sz);
				SetLength(ref Tmp, sz);
				SBEncoding.__Global.B64Encode(ref FOutB64Ctx, Buffer, Index, Size, ref Tmp, 0, ref sz);
				if (FOutputIsStream)
				 FOutputStream.Write(Tmp, 0, sz);
				
				else
				 {
					int CurSz = (FOutput != null) ? FOutput.Length : 0;
					SetLength(ref FOutput, CurSz + sz);
					Move(Tmp, 0, FOutput, CurSz, sz);
				}
				
			}
			
			else
			 {
				if (FOutputIsStream)
				 FOutputStream.Write(Buffer, Index, Size);
				
				else
				 {
					int CurSz = (FOutput != null) ? FOutput.Length : 0;
					SetLength(ref FOutput, CurSz + Size);
					Move(Buffer, Index, FOutput, CurSz, Size);
				}
				
			}
			
		}
		
		/// <summary>
		/// Returns to buffer mode with no output and releases the provider context if one is held.
		/// Key material, encodings and hash settings are kept.
		/// </summary>
		protected internal void Reset()
		{
			SetLength(ref FOutput, 0);
			FOutputStream = null;
			FOutputIsStream = false;
			if ((FContext != null) && (FContext.CryptoProvider != null))
			 FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		
		/// <summary>
		/// Releases the provider context and drops the buffers once, guarded by FDisposed.
		/// base.Dispose runs in finally, so the base cleanup happens even if the release throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (Disposing)
			 {
				try {
					if (!FDisposed)
					 {
						if ((FContext != null) && (FContext.CryptoProvider != null))
						 FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
						FOutput = null;
						FInputSpool = null;
					}
					
				} finally {
					base.Dispose(Disposing);
				}
			}
			
		}
		
		/// <summary>
		/// Picks a provider in this order. First comes the explicit FCryptoProvider, if it supports
		/// the operation. With a manager set, the key's own provider comes next if the manager
		/// allows it and it supports the operation; otherwise the manager chooses. Without a
		/// manager, the key's provider is used if it supports the operation, and otherwise the
		/// default manager chooses. Support is checked against the numeric operation code, the
		/// algorithm, the key's FKey (null without key material) and the parameters.
		/// </summary>
		protected internal virtual TElCustomCryptoProvider GetSuitableCryptoProvider(TSBPublicKeyOperation Operation, int Algorithm, TElCPParameters Pars)
		{
			int Op = GetSBCryptoOperation(Operation);
			TElCustomCryptoKey Key;
			if (FKeyMaterial != null)
			 Key = FKeyMaterial.FKey;
			
			else
			 Key = null;
			if ((FCryptoProvider != null) && (FCryptoProvider.IsOperationSupported(Op, Algorithm, 0, Key, Pars)))
			 return FCryptoProvider;
			
			else
			 if (FCryptoProviderManager != null)
			 {
				if ((FKeyMaterial != null) && (FKeyMaterial.FProvider != null) && (FCryptoProviderManager.IsProviderAllowed(FKeyMaterial.FProvider)) && (FKeyMaterial.FProvider.IsOperationSupported(Op, Algorithm, 0, Key, Pars)))
				 return FKeyMaterial.FProvider;
				
				else
				 return FCryptoProviderManager.GetSuitableProvider(Op, Algorithm, 0, Key, Pars);
			}
			
			else if ((FKeyMaterial != null) && (FKeyMaterial.FProvider != null) && (FKeyMaterial.FProvider.IsOperationSupported(Op, Algorithm, 0, Key, Pars)))
			return FKeyMaterial.FProvider;
			
			else
			 return DefaultCryptoProviderManager().GetSuitableProvider(Op, Algorithm, 0, Key, Pars);
		}
		
		/// <summary>
		/// Both capability getters throw in the base class, so the public operations, which check
		/// SupportsEncryption or SupportsSigning first, fail until a subclass answers them.
		/// </summary>
		protected internal virtual bool GetSupportsEncryption()
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual bool GetSupportsSigning()
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		/// <summary>
		/// Ignored while an async operation runs, so the worker's key cannot change under it; no
		/// error is raised.
		/// </summary>
		protected internal virtual void SetKeyMaterial(TElPublicKeyMaterial Material)
		{
			if (FBusy)
			 return;
			FKeyMaterial = Material;
		}
		
		/// <summary>
		/// Besides storing the flag, this pushes it into an existing provider context so that the
		/// context sees the change. Like the other setters, it does nothing while busy.
		/// </summary>
		protected internal void SetInputIsHash(bool Value)
		{
			if (FBusy)
			 return;
			FInputIsHash = Value;
			if (FContext != null)
			 FContext.SetContextProp(SB_CTXPROP_INPUT_IS_HASH, GetBufferFromBool(Value));
		}
		
		protected internal void SetInputEncoding(TSBPublicKeyCryptoEncoding Value)
		{
			if (FBusy)
			 return;
			FInputEncoding = Value;
		}
		
		protected internal void SetOutputEncoding(TSBPublicKeyCryptoEncoding Value)
		{
			if (FBusy)
			 return;
			FOutputEncoding = Value;
		}
		
		protected internal void SetOnAsyncOperationFinished(TSBAsyncOperationFinishedEvent Value)
		{
			if (FBusy)
			 return;
			FOnAsyncOperationFinished = Value;
		}
		
		/// <summary>
		/// While busy this returns SB_ALGORITHM_UNKNOWN without touching the context. Otherwise it
		/// prefers the hash OID stored in the provider context, mapped back to an id, and falls
		/// back to FHashAlg when no context exists.
		/// </summary>
		protected internal int GetHashAlgorithm()
		{
			if (FBusy)
			 return SB_ALGORITHM_UNKNOWN;
			if (FContext != null)
			 return GetAlgorithmByOID(FContext.GetContextProp(SB_CTXPROP_HASH_ALGORITHM, null), false);
			
			else
			 return FHashAlg;
		}
		
		/// <summary>
		/// Stores the id and, when a context is present, writes its OID there too, so later reads
		/// through the context give the same algorithm.
		/// </summary>
		protected internal void SetHashAlgorithm(int Value)
		{
			if (FBusy)
			 return;
			FHashAlg = Value;
			if (FContext != null)
			 FContext.SetContextProp(SB_CTXPROP_HASH_ALGORITHM, GetOIDByHashAlgorithm(Value));
		}
		
		/// <summary>
		/// Starts with binary input and output, idle, with no key material and no handler. Only the
		/// provider is stored, so provider selection falls back to the key's provider or the
		/// default manager when that provider cannot do an operation.
		/// </summary>
		public TElPublicKeyCrypto(TElCustomCryptoProvider CryptoProvider) : base()
		{
			FKeyMaterial = null;
			FInputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FOutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FBusy = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FOnAsyncOperationFinished = null;
			FWorkingThread = null;
			FAsyncOperationError = "";
			FCryptoProvider = CryptoProvider;
		}
		
		/// <summary>
		/// Same defaults, and also stores the manager that GetSuitableCryptoProvider consults when
		/// the explicit provider does not support an operation.
		/// </summary>
		public TElPublicKeyCrypto(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base()
		{
			FKeyMaterial = null;
			FInputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FOutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FBusy = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FOnAsyncOperationFinished = null;
			FWorkingThread = null;
			FAsyncOperationError = "";
			FCryptoProvider = CryptoProvider;
			FCryptoProviderManager = Manager;
		}
		
		/// <summary>
		/// Both parameter methods are empty in the base class, so loading or saving parameters has
		/// no effect unless a subclass overrides them.
		/// </summary>
		public virtual void LoadParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
		}
		
		public virtual void SaveParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
		}
		
		/// <summary>
		/// Detached verification from buffers. The signature is decoded into FInputSpool first and
		/// handed to VerifyInit. Only then is FInputSpool overwritten with the data, copied as is
		/// when InputIsHash is set and decoded otherwise, and InternalVerifyDetached finishes the
		/// check. The order matters because signature and data pass through the same spool.
		/// </summary>
		public TSBPublicKeyVerificationResult VerifyDetached(byte[] InBuffer, int InIndex, int InSize, byte[] SigBuffer, int SigIndex, int SigSize)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsSigning)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.PublicKey))
			 throw new EElPublicKeyCryptoError("Public key not found");
			DecodeInput(SigBuffer, SigIndex, SigSize);
			try {
				VerifyInit(true, FInputSpool, 0, (FInputSpool != null) ?FInputSpool.Length : 0);
			}
			catch (EElCryptoProviderInvalidSignatureError ) {
				return TSBPublicKeyVerificationResult.pkvrInvalidSignature;
				
			}
			catch (Exception ) {
				throw ;
				
			}
			if (FInputIsHash)
			 {
				SetLength(ref FInputSpool, InSize);
				Move(InBuffer, InIndex, FInputSpool, 0, InSize);
			}
			
			else
			 DecodeInput(InBuffer, InIndex, InSize);
			return InternalVerifyDetached();
		}
		
		/// <summary>
		/// Synchronous buffer encryption with a size protocol. For Base64 the estimate is scaled to
		/// four characters per three bytes, rounded up; for example, 256 bytes gives (256 + 2) / 3
		/// * 4 = 344. If the estimate exceeds OutSize and OutSize is 0, OutSize is set to the
		/// estimate and nothing is encrypted, so the caller can allocate and call again. A non-zero
		/// OutSize that is too small throws.
		/// </summary>
		public void Encrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsEncryption)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.PublicKey))
			 throw new EElPublicKeyCryptoError("Public key not found");
			DecodeInput(InBuffer, InIndex, InSize);
			int CmpSize = EstimateOutputSize(FInputSpool, 0, (FInputSpool != null) ?FInputSpool.Length : 0, TSBPublicKeyOperation.pkoEncrypt);
			SetLength(ref FOutput, 0);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 CmpSize = (CmpSize + 2) / 3 * 4;
			if (CmpSize > OutSize)
			 {
				if (OutSize == 0)
				 {
					OutSize = CmpSize;
					return;
				}
				
				else
				 throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			
			FOutputIsStream = false;
			InternalEncrypt();
			// The real output length is compared with OutSize; producing more raises "Internal
			// error" before anything is copied.
			if ((FOutput != null ? FOutput.Length : 0) > OutSize)
			 throw new EElPublicKeyCryptoError("Internal error");
			// On success OutSize becomes the actual length, which can be smaller than the
			// estimate.
			OutSize = FOutput != null ? FOutput.Length : 0;
			Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
		}
		
		/// <summary>
		/// Same size protocol as Encrypt, but it needs the secret half of the key material and runs
		/// the decrypt pipeline.
		/// </summary>
		public void Decrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsEncryption)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.SecretKey))
			 throw new EElPublicKeyCryptoError("Secret key not found");
			DecodeInput(InBuffer, InIndex, InSize);
			int CmpSize = EstimateOutputSize(FInputSpool, 0, (FInputSpool != null) ?FInputSpool.Length : 0, TSBPublicKeyOperation.pkoDecrypt);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 CmpSize = (CmpSize + 2) / 3 * 4;
			if (CmpSize > OutSize)
			 {
				if (OutSize == 0)
				 {
					OutSize = CmpSize;
					return;
				}
				
				else
				 throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			
			FOutputIsStream = false;
			InternalDecrypt();
			if ((FOutput != null ? FOutput.Length : 0) > OutSize)
			 throw new EElPublicKeyCryptoError("Internal error");
			OutSize = FOutput != null ? FOutput.Length : 0;
			Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
		}
		
		/// <summary>
		/// Same size protocol as Encrypt. It needs the secret key and copies out the signature
		/// produced by InternalSign, encoded as OutputEncoding asks.
		/// </summary>
		public void Sign(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsSigning)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.SecretKey))
			 throw new EElPublicKeyCryptoError("Secret key not found");
			DecodeInput(InBuffer, InIndex, InSize);
			int CmpSize = EstimateOutputSize(FInputSpool, 0, (FInputSpool != null) ?FInputSpool.Length : 0, TSBPublicKeyOperation.pkoSign);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 CmpSize = (CmpSize + 2) / 3 * 4;
			if (CmpSize > OutSize)
			 {
				if (OutSize == 0)
				 {
					OutSize = CmpSize;
					return;
				}
				
				else
				 throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			
			FOutputIsStream = false;
			InternalSign();
			if ((FOutput != null ? FOutput.Length : 0) > OutSize)
			 throw new EElPublicKeyCryptoError("Internal error");
			OutSize = FOutput != null ? FOutput.Length : 0;
			Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
		}
		
		/// <summary>
		/// With InputIsHash set, the input is copied unchanged into FInputSpool and InputEncoding
		/// is not applied; otherwise it is decoded like other input.
		/// </summary>
		public void SignDetached(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsSigning)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.SecretKey))
			 throw new EElPublicKeyCryptoError("Secret key not found");
			if (FInputIsHash)
			 {
				SetLength(ref FInputSpool, InSize);
				Move(InBuffer, InIndex, FInputSpool, 0, InSize);
			}
			
			else
			 DecodeInput(InBuffer, InIndex, InSize);
			int CmpSize = EstimateOutputSize(FInputSpool, 0, (FInputSpool != null) ?FInputSpool.Length : 0, TSBPublicKeyOperation.pkoSignDetached);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 CmpSize = (CmpSize + 2) / 3 * 4;
			if (CmpSize > OutSize)
			 {
				if (OutSize == 0)
				 {
					OutSize = CmpSize;
					return;
				}
				
				else
				 throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			
			FOutputIsStream = false;
			InternalSignDetached();
			if ((FOutput != null ? FOutput.Length : 0) > OutSize)
			 throw new EElPublicKeyCryptoError("Internal error");
			OutSize = FOutput != null ? FOutput.Length : 0;
			Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
		}
		
		/// <summary>
		/// Verification with the signature carried in the input, following the size protocol of the
		/// other buffer calls. When called with OutSize 0 and a larger estimate, it returns
		/// pkvrFailure along with the needed OutSize. Any output the subclass writes is copied to
		/// OutBuffer along with the result.
		/// </summary>
		public TSBPublicKeyVerificationResult Verify(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsSigning)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.PublicKey))
			 throw new EElPublicKeyCryptoError("Public key not found");
			DecodeInput(InBuffer, InIndex, InSize);
			int CmpSize = EstimateOutputSize(FInputSpool, 0, (FInputSpool != null) ?FInputSpool.Length : 0, TSBPublicKeyOperation.pkoSignDetached);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			 CmpSize = (CmpSize + 2) / 3 * 4;
			if (CmpSize > OutSize)
			 {
				if (OutSize == 0)
				 {
					OutSize = CmpSize;
					return TSBPublicKeyVerificationResult.pkvrFailure;
				}
				
				else
				 throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			
			FOutputIsStream = false;
			TSBPublicKeyVerificationResult Result = InternalVerify();
			if ((FOutput != null ? FOutput.Length : 0) > OutSize)
			 throw new EElPublicKeyCryptoError("Internal error");
			OutSize = FOutput != null ? FOutput.Length : 0;
			Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
			return Result;
		}
		
		/// <summary>
		/// The stream entry points check state, support and key in the same way as the buffer ones,
		/// then delegate to the matching Internal* method, which writes to OutStream.
		/// </summary>
		public void Encrypt(Stream InStream, Stream OutStream, [DefaultParameterValue(0)][Optional] int Count)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsEncryption)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.PublicKey))
			 throw new EElPublicKeyCryptoError("Public key not found");
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoEncrypt);
			InternalEncrypt(InStream, OutStream, Count);
		}
		
		/// <summary>
		/// Needs the secret key; the input stream is read and decrypted in one piece by
		/// InternalDecrypt.
		/// </summary>
		public void Decrypt(Stream InStream, Stream OutStream, [DefaultParameterValue(0)][Optional] int Count)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsEncryption)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.SecretKey))
			 throw new EElPublicKeyCryptoError("Secret key not found");
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoDecrypt);
			InternalDecrypt(InStream, OutStream, Count);
		}
		
		/// <summary>
		/// Needs the secret key; InternalSign reads the stream in chunks.
		/// </summary>
		public void Sign(Stream InStream, Stream OutStream, [DefaultParameterValue(0)][Optional] int Count)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsSigning)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.SecretKey))
			 throw new EElPublicKeyCryptoError("Secret key not found");
			InternalSign(InStream, OutStream, Count);
		}
		
		/// <summary>
		/// Needs the secret key; with InputIsHash set, InternalSignDetached passes the stream bytes
		/// unchanged.
		/// </summary>
		public void SignDetached(Stream InStream, Stream OutStream, [DefaultParameterValue(0)][Optional] int Count)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsSigning)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.SecretKey))
			 throw new EElPublicKeyCryptoError("Secret key not found");
			InternalSignDetached(InStream, OutStream, Count);
		}
		
		/// <summary>
		/// Needs the public key; returns the result from the streaming verify.
		/// </summary>
		public TSBPublicKeyVerificationResult Verify(Stream InStream, Stream OutStream, [DefaultParameterValue(0)][Optional] int Count)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsSigning)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.PublicKey))
			 throw new EElPublicKeyCryptoError("Public key not found");
			return InternalVerify(InStream, OutStream, Count);
		}
		
		/// <summary>
		/// Needs the public key; SigCount and InCount of 0 each mean the rest of their stream.
		/// </summary>
		public TSBPublicKeyVerificationResult VerifyDetached(Stream InStream, Stream SigStream, [DefaultParameterValue(0)][Optional] int InCount, [DefaultParameterValue(0)][Optional] int SigCount)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsSigning)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.PublicKey))
			 throw new EElPublicKeyCryptoError("Public key not found");
			return InternalVerifyDetached(InStream, SigStream, InCount, SigCount);
		}
		
		/// <summary>
		/// Throws in the base class; an override receives the encrypted key bytes with their
		/// algorithm OID and parameters and returns key material.
		/// </summary>
		public virtual TElKeyMaterial DecryptKey(byte[] EncKey, int EncKeyStartIndex, int EncKeySize, byte[] EncKeyAlgOID, byte[] EncKeyAlgParams)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		/// <summary>
		/// Starts buffer encryption on a worker thread. The input is decoded and EstimateOutputSize
		/// runs on the calling thread, so their errors surface here. Only then are FBusy and the
		/// async flags set, the operation recorded for EndEncrypt, and a self-freeing worker
		/// created and resumed.
		/// </summary>
		public void BeginEncrypt(byte[] InBuffer, int InIndex, int InSize)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsEncryption)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.PublicKey))
			 throw new EElPublicKeyCryptoError("Public key not found");
			DecodeInput(InBuffer, InIndex, InSize);
			EstimateOutputSize(FInputSpool, 0, (FInputSpool != null) ?FInputSpool.Length : 0, TSBPublicKeyOperation.pkoEncrypt);
			// FBusy is set only after all checks pass, so a failed Begin* leaves the object idle.
			FBusy = true;
			FOutputIsStream = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoEncrypt;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).StreamInput = false;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Operation = TSBPublicKeyOperation.pkoEncrypt;
			FWorkingThread.FreeOnTerminate = true;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Resume();
		}
		
		/// <summary>
		/// Blocks until the worker is done, then hands over the result. If OutSize is 0 and the
		/// output is larger, OutSize gets the needed length, false is returned and FBusy stays
		/// true, so EndEncrypt can be called again with a buffer. A non-zero but short OutSize
		/// throws and also leaves FBusy set. If the worker failed, FBusy is cleared and the stored
		/// error is raised.
		/// </summary>
		public bool EndEncrypt(ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (!FBusy)
			 throw new EElPublicKeyCryptoError("No async operation pending");
			// Rejects an End* that does not match the pending operation or whose operation was
			// started in stream mode.
			if ((FOutputIsStream) || (FAsyncOperation != TSBPublicKeyOperation.pkoEncrypt))
			 throw new EElPublicKeyCryptoError("Incorrect function call");
			// waiting for operation to terminate
			while (!FAsyncOperationFinished) {
				// Sleeping 50 ms between checks means End* returns within roughly that long after
				// the worker finishes.
				TimeSpan WaitInterval = TimeSpan.FromMilliseconds((50));
				System.Threading.Thread.Sleep(WaitInterval);
			}
			bool Result = false;
			if (FAsyncOperationSucceeded)
			 {
				if (OutSize < (FOutput != null ? FOutput.Length : 0))
				 {
					if (OutSize == 0)
					 {
						OutSize = (FOutput != null) ? FOutput.Length : 0;
						return Result;
					}
					
					else
					 throw new EElPublicKeyCryptoError("Output buffer is too small");
				}
				
				Move(FOutput, 0, OutBuffer, OutIndex, (FOutput != null) ? FOutput.Length : 0);
				OutSize = (FOutput != null) ? FOutput.Length : 0;
				// FBusy is cleared only after the output has been copied, which ends the async
				// operation.
				FBusy = false;
				Result = true;
			}
			
			else
			 {
				FBusy = false;
				if ((FAsyncOperationError != null) && (FAsyncOperationError.Length > 0))
				 throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				
				else
				 throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
			return Result;
		}
		
		/// <summary>
		/// Same flow as BeginEncrypt, but it needs the secret key and records pkoDecrypt for
		/// EndDecrypt.
		/// </summary>
		public void BeginDecrypt(byte[] InBuffer, int InIndex, int InSize)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsEncryption)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.SecretKey))
			 throw new EElPublicKeyCryptoError("Secret key not found");
			DecodeInput(InBuffer, InIndex, InSize);
			EstimateOutputSize(FInputSpool, 0, (FInputSpool != null) ?FInputSpool.Length : 0, TSBPublicKeyOperation.pkoDecrypt);
			FBusy = true;
			FOutputIsStream = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoDecrypt;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).StreamInput = false;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Operation = TSBPublicKeyOperation.pkoDecrypt;
			FWorkingThread.FreeOnTerminate = true;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Resume();
		}
		
		/// <summary>
		/// Same result protocol as EndEncrypt, including the size query that keeps FBusy set.
		/// </summary>
		public bool EndDecrypt(ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (!FBusy)
			 throw new EElPublicKeyCryptoError("No async operation pending");
			if ((FOutputIsStream) || (FAsyncOperation != TSBPublicKeyOperation.pkoDecrypt))
			 throw new EElPublicKeyCryptoError("Incorrect function call");
			// waiting for operation to terminate
			while (!FAsyncOperationFinished) {
				TimeSpan WaitInterval = TimeSpan.FromMilliseconds((50));
				System.Threading.Thread.Sleep(WaitInterval);
			}
			bool Result = false;
			if (FAsyncOperationSucceeded)
			 {
				if (OutSize < (FOutput != null ? FOutput.Length : 0))
				 {
					if (OutSize == 0)
					 {
						OutSize = (FOutput != null) ? FOutput.Length : 0;
						return Result;
					}
					
					else
					 throw new EElPublicKeyCryptoError("Output buffer is too small");
				}
				
				Move(FOutput, 0, OutBuffer, OutIndex, (FOutput != null) ? FOutput.Length : 0);
				OutSize = (FOutput != null) ? FOutput.Length : 0;
				FBusy = false;
				Result = true;
			}
			
			else
			 {
				FBusy = false;
				if ((FAsyncOperationError != null) && (FAsyncOperationError.Length > 0))
				 throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				
				else
				 throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
			return Result;
		}
		
		/// <summary>
		/// Same flow as BeginEncrypt, but it needs the secret key and records pkoSign for EndSign.
		/// </summary>
		public void BeginSign(byte[] InBuffer, int InIndex, int InSize)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsSigning)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.SecretKey))
			 throw new EElPublicKeyCryptoError("Secret key not found");
			DecodeInput(InBuffer, InIndex, InSize);
			EstimateOutputSize(FInputSpool, 0, (FInputSpool != null) ?FInputSpool.Length : 0, TSBPublicKeyOperation.pkoSign);
			FBusy = true;
			FOutputIsStream = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoSign;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).StreamInput = false;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Operation = TSBPublicKeyOperation.pkoSign;
			FWorkingThread.FreeOnTerminate = true;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Resume();
		}
		
		/// <summary>
		/// Same result protocol as EndEncrypt, for a pending buffer sign.
		/// </summary>
		public bool EndSign(ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (!FBusy)
			 throw new EElPublicKeyCryptoError("No async operation pending");
			if ((FOutputIsStream) || (FAsyncOperation != TSBPublicKeyOperation.pkoSign))
			 throw new EElPublicKeyCryptoError("Incorrect function call");
			// waiting for operation to terminate
			while (!FAsyncOperationFinished) {
				TimeSpan WaitInterval = TimeSpan.FromMilliseconds((50));
				System.Threading.Thread.Sleep(WaitInterval);
			}
			bool Result = false;
			if (FAsyncOperationSucceeded)
			 {
				if (OutSize < (FOutput != null ? FOutput.Length : 0))
				 {
					if (OutSize == 0)
					 {
						OutSize = (FOutput != null) ? FOutput.Length : 0;
						return Result;
					}
					
					else
					 throw new EElPublicKeyCryptoError("Output buffer is too small");
				}
				
				Move(FOutput, 0, OutBuffer, OutIndex, (FOutput != null) ? FOutput.Length : 0);
				OutSize = (FOutput != null) ? FOutput.Length : 0;
				FBusy = false;
				Result = true;
			}
			
			else
			 {
				FBusy = false;
				if ((FAsyncOperationError != null) && (FAsyncOperationError.Length > 0))
				 throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				
				else
				 throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
			return Result;
		}
		
		/// <summary>
		/// Same hash rule as SignDetached: a hash input skips Base64 decoding before the worker
		/// starts.
		/// </summary>
		public void BeginSignDetached(byte[] InBuffer, int InIndex, int InSize)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsSigning)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.SecretKey))
			 throw new EElPublicKeyCryptoError("Secret key not found");
			if (FInputIsHash)
			 {
				SetLength(ref FInputSpool, InSize);
				Move(InBuffer, InIndex, FInputSpool, 0, InSize);
			}
			
			else
			 DecodeInput(InBuffer, InIndex, InSize);
			EstimateOutputSize(FInputSpool, 0, (FInputSpool != null) ?FInputSpool.Length : 0, TSBPublicKeyOperation.pkoSignDetached);
			FBusy = true;
			FOutputIsStream = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoSignDetached;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).StreamInput = false;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Operation = TSBPublicKeyOperation.pkoSignDetached;
			FWorkingThread.FreeOnTerminate = true;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Resume();
		}
		
		/// <summary>
		/// Same result protocol as EndEncrypt, for a pending buffer detached sign.
		/// </summary>
		public bool EndSignDetached(ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (!FBusy)
			 throw new EElPublicKeyCryptoError("No async operation pending");
			if ((FOutputIsStream) || (FAsyncOperation != TSBPublicKeyOperation.pkoSignDetached))
			 throw new EElPublicKeyCryptoError("Incorrect function call");
			// waiting for operation to terminate
			while (!FAsyncOperationFinished) {
				TimeSpan WaitInterval = TimeSpan.FromMilliseconds((50));
				System.Threading.Thread.Sleep(WaitInterval);
			}
			bool Result = false;
			if (FAsyncOperationSucceeded)
			 {
				if (OutSize < (FOutput != null ? FOutput.Length : 0))
				 {
					if (OutSize == 0)
					 {
						OutSize = (FOutput != null) ? FOutput.Length : 0;
						return Result;
					}
					
					else
					 throw new EElPublicKeyCryptoError("Output buffer is too small");
				}
				
				Move(FOutput, 0, OutBuffer, OutIndex, (FOutput != null) ? FOutput.Length : 0);
				OutSize = (FOutput != null) ? FOutput.Length : 0;
				FBusy = false;
				Result = true;
			}
			
			else
			 {
				FBusy = false;
				if ((FAsyncOperationError != null) && (FAsyncOperationError.Length > 0))
				 throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				
				else
				 throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
			return Result;
		}
		
		/// <summary>
		/// Needs the public key; the worker verifies the decoded input, which carries its
		/// signature.
		/// </summary>
		public void BeginVerify(byte[] InBuffer, int InIndex, int InSize)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsSigning)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.PublicKey))
			 throw new EElPublicKeyCryptoError("Public key not found");
			DecodeInput(InBuffer, InIndex, InSize);
			EstimateOutputSize(FInputSpool, 0, (FInputSpool != null) ?FInputSpool.Length : 0, TSBPublicKeyOperation.pkoVerify);
			FBusy = true;
			FOutputIsStream = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoVerify;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).StreamInput = false;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Operation = TSBPublicKeyOperation.pkoVerify;
			FWorkingThread.FreeOnTerminate = true;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Resume();
		}
		
		/// <summary>
		/// Besides the output bytes, this copies the worker's verification result into
		/// VerificationResult, but only on the success path; a size query returns false without
		/// setting it.
		/// </summary>
		public bool EndVerify(ref byte[] OutBuffer, int OutIndex, ref int OutSize, ref TSBPublicKeyVerificationResult VerificationResult)
		{
			if (!FBusy)
			 throw new EElPublicKeyCryptoError("No async operation pending");
			if ((FOutputIsStream) || (FAsyncOperation != TSBPublicKeyOperation.pkoVerify))
			 throw new EElPublicKeyCryptoError("Incorrect function call");
			// waiting for operation to terminate
			while (!FAsyncOperationFinished) {
				TimeSpan WaitInterval = TimeSpan.FromMilliseconds((50));
				System.Threading.Thread.Sleep(WaitInterval);
			}
			bool Result = false;
			if (FAsyncOperationSucceeded)
			 {
				if (OutSize < (FOutput != null ? FOutput.Length : 0))
				 {
					if (OutSize == 0)
					 {
						OutSize = (FOutput != null) ? FOutput.Length : 0;
						return Result;
					}
					
					else
					 throw new EElPublicKeyCryptoError("Output buffer is too small");
				}
				
				Move(FOutput, 0, OutBuffer, OutIndex, (FOutput != null) ? FOutput.Length : 0);
				OutSize = (FOutput != null) ? FOutput.Length : 0;
				VerificationResult = FVerificationResult;
				FBusy = false;
				Result = true;
			}
			
			else
			 {
				FBusy = false;
				if ((FAsyncOperationError != null) && (FAsyncOperationError.Length > 0))
				 throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				
				else
				 throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
			return Result;
		}
		
		/// <summary>
		/// VerifyInit runs here on the calling thread with the decoded signature, before the data
		/// replaces it in FInputSpool. An invalid-signature error from it reaches the caller as an
		/// exception instead of a result. No EstimateOutputSize call is made.
		/// </summary>
		public void BeginVerifyDetached(byte[] InBuffer, int InIndex, int InSize, byte[] SigBuffer, int SigIndex, int SigSize)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsSigning)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.PublicKey))
			 throw new EElPublicKeyCryptoError("Public key not found");
			DecodeInput(SigBuffer, SigIndex, SigSize);
			VerifyInit(true, FInputSpool, 0, (FInputSpool != null) ?FInputSpool.Length : 0);
			if (FInputIsHash)
			 {
				SetLength(ref FInputSpool, InSize);
				Move(InBuffer, InIndex, FInputSpool, 0, InSize);
			}
			
			else
			 DecodeInput(InBuffer, InIndex, InSize);
			FBusy = true;
			FOutputIsStream = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoVerifyDetached;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).StreamInput = false;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Operation = TSBPublicKeyOperation.pkoVerifyDetached;
			FWorkingThread.FreeOnTerminate = true;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Resume();
		}
		
		/// <summary>
		/// Stream variant: the worker receives the streams and Count and reads the input itself, so
		/// nothing is decoded here. FOutputIsStream is set, so only the parameterless EndEncrypt is
		/// accepted.
		/// </summary>
		public void BeginEncrypt(Stream InStream, Stream OutStream, [DefaultParameterValue(0)][Optional] int Count)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsEncryption)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.PublicKey))
			 throw new EElPublicKeyCryptoError("Public key not found");
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoEncrypt);
			FBusy = true;
			FOutputIsStream = true;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoEncrypt;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).StreamInput = true;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).InStream = InStream;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).OutStream = OutStream;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Count = Count;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Operation = TSBPublicKeyOperation.pkoEncrypt;
			FWorkingThread.FreeOnTerminate = true;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Resume();
		}
		
		/// <summary>
		/// Waits for the stream worker and clears FBusy. The output has already gone to OutStream,
		/// so success returns nothing and failure raises the stored error.
		/// </summary>
		public void EndEncrypt()
		{
			if (!FBusy)
			 throw new EElPublicKeyCryptoError("No async operation pending");
			if ((!FOutputIsStream) || (FAsyncOperation != TSBPublicKeyOperation.pkoEncrypt))
			 throw new EElPublicKeyCryptoError("Incorrect function call");
			// waiting for operation to terminate
			while (!FAsyncOperationFinished) {
				TimeSpan WaitInterval = TimeSpan.FromMilliseconds((50));
				System.Threading.Thread.Sleep(WaitInterval);
			}
			if (FAsyncOperationSucceeded)
			 {
				FBusy = false;
			}
			
			else
			 {
				FBusy = false;
				if ((FAsyncOperationError != null) && (FAsyncOperationError.Length > 0))
				 throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				
				else
				 throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
		}
		
		/// <summary>
		/// Stream decryption on the worker; it needs the secret key and is closed by the
		/// parameterless EndDecrypt.
		/// </summary>
		public void BeginDecrypt(Stream InStream, Stream OutStream, [DefaultParameterValue(0)][Optional] int Count)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsEncryption)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.SecretKey))
			 throw new EElPublicKeyCryptoError("Secret key not found");
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoDecrypt);
			FBusy = true;
			FOutputIsStream = true;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoDecrypt;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).StreamInput = true;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).InStream = InStream;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).OutStream = OutStream;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Count = Count;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Operation = TSBPublicKeyOperation.pkoDecrypt;
			FWorkingThread.FreeOnTerminate = true;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Resume();
		}
		
		/// <summary>
		/// Waits and clears FBusy; on failure raises the worker's error.
		/// </summary>
		public void EndDecrypt()
		{
			if (!FBusy)
			 throw new EElPublicKeyCryptoError("No async operation pending");
			if ((!FOutputIsStream) || (FAsyncOperation != TSBPublicKeyOperation.pkoDecrypt))
			 throw new EElPublicKeyCryptoError("Incorrect function call");
			// waiting for operation to terminate
			while (!FAsyncOperationFinished) {
				TimeSpan WaitInterval = TimeSpan.FromMilliseconds((50));
				System.Threading.Thread.Sleep(WaitInterval);
			}
			if (FAsyncOperationSucceeded)
			 {
				FBusy = false;
			}
			
			else
			 {
				FBusy = false;
				if ((FAsyncOperationError != null) && (FAsyncOperationError.Length > 0))
				 throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				
				else
				 throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
		}
		
		/// <summary>
		/// Stream signing on the worker; it needs the secret key and is closed by the parameterless
		/// EndSign.
		/// </summary>
		public void BeginSign(Stream InStream, Stream OutStream, [DefaultParameterValue(0)][Optional] int Count)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsSigning)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.SecretKey))
			 throw new EElPublicKeyCryptoError("Secret key not found");
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoSign);
			FBusy = true;
			FOutputIsStream = true;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoSign;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).StreamInput = true;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).InStream = InStream;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).OutStream = OutStream;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Count = Count;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Operation = TSBPublicKeyOperation.pkoSign;
			FWorkingThread.FreeOnTerminate = true;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Resume();
		}
		
		public void EndSign()
		{
			if (!FBusy)
			 throw new EElPublicKeyCryptoError("No async operation pending");
			if ((!FOutputIsStream) || (FAsyncOperation != TSBPublicKeyOperation.pkoSign))
			 throw new EElPublicKeyCryptoError("Incorrect function call");
			// waiting for operation to terminate
			while (!FAsyncOperationFinished) {
				TimeSpan WaitInterval = TimeSpan.FromMilliseconds((50));
				System.Threading.Thread.Sleep(WaitInterval);
			}
			if (FAsyncOperationSucceeded)
			 {
				FBusy = false;
			}
			
			else
			 {
				FBusy = false;
				if ((FAsyncOperationError != null) && (FAsyncOperationError.Length > 0))
				 throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				
				else
				 throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
		}
		
		/// <summary>
		/// Stream detached signing on the worker; it needs the secret key and is closed by the
		/// parameterless EndSignDetached.
		/// </summary>
		public void BeginSignDetached(Stream InStream, Stream OutStream, [DefaultParameterValue(0)][Optional] int Count)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsSigning)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.SecretKey))
			 throw new EElPublicKeyCryptoError("Secret key not found");
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoSignDetached);
			FBusy = true;
			FOutputIsStream = true;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoSignDetached;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).StreamInput = true;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).InStream = InStream;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).OutStream = OutStream;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Count = Count;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Operation = TSBPublicKeyOperation.pkoSignDetached;
			FWorkingThread.FreeOnTerminate = true;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Resume();
		}
		
		public void EndSignDetached()
		{
			if (!FBusy)
			 throw new EElPublicKeyCryptoError("No async operation pending");
			if ((!FOutputIsStream) || (FAsyncOperation != TSBPublicKeyOperation.pkoSignDetached))
			 throw new EElPublicKeyCryptoError("Incorrect function call");
			// waiting for operation to terminate
			while (!FAsyncOperationFinished) {
				TimeSpan WaitInterval = TimeSpan.FromMilliseconds((50));
				System.Threading.Thread.Sleep(WaitInterval);
			}
			if (FAsyncOperationSucceeded)
			 {
				FBusy = false;
			}
			
			else
			 {
				FBusy = false;
				if ((FAsyncOperationError != null) && (FAsyncOperationError.Length > 0))
				 throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				
				else
				 throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
		}
		
		/// <summary>
		/// Stream verification on the worker; any output goes to OutStream and the result is read
		/// by the parameterless EndVerify.
		/// </summary>
		public void BeginVerify(Stream InStream, Stream OutStream, [DefaultParameterValue(0)][Optional] int Count)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsSigning)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.PublicKey))
			 throw new EElPublicKeyCryptoError("Public key not found");
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoVerify);
			FBusy = true;
			FOutputIsStream = true;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoVerify;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).StreamInput = true;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).InStream = InStream;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).OutStream = OutStream;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Count = Count;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Operation = TSBPublicKeyOperation.pkoVerify;
			FWorkingThread.FreeOnTerminate = true;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Resume();
		}
		
		/// <summary>
		/// Returns the worker's verification result after waiting; any output is already in
		/// OutStream.
		/// </summary>
		public TSBPublicKeyVerificationResult EndVerify()
		{
			if (!FBusy)
			 throw new EElPublicKeyCryptoError("No async operation pending");
			if ((!FOutputIsStream) || (FAsyncOperation != TSBPublicKeyOperation.pkoVerify))
			 throw new EElPublicKeyCryptoError("Incorrect function call");
			// waiting for operation to terminate
			while (!FAsyncOperationFinished) {
				TimeSpan WaitInterval = TimeSpan.FromMilliseconds((50));
				System.Threading.Thread.Sleep(WaitInterval);
			}
			if (FAsyncOperationSucceeded)
			 {
				FBusy = false;
				return FVerificationResult;
			}
			
			else
			 {
				FBusy = false;
				if ((FAsyncOperationError != null) && (FAsyncOperationError.Length > 0))
				 throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				
				else
				 throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
		}
		
		/// <summary>
		/// Unlike the other stream Begin* methods, this makes no estimate. The worker receives both
		/// streams and both counts.
		/// </summary>
		public void BeginVerifyDetached(Stream InStream, Stream SigStream, [DefaultParameterValue(0)][Optional] int InCount, [DefaultParameterValue(0)][Optional] int SigCount)
		{
			if (FBusy)
			 throw new EElPublicKeyCryptoError("Async operation pending");
			if (!this.SupportsSigning)
			 throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null) || (!FKeyMaterial.PublicKey))
			 throw new EElPublicKeyCryptoError("Public key not found");
			FBusy = true;
			FOutputIsStream = true;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoVerifyDetached;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).StreamInput = true;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).InStream = InStream;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).SigStream = SigStream;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Count = InCount;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).SigCount = SigCount;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Operation = TSBPublicKeyOperation.pkoVerifyDetached;
			FWorkingThread.FreeOnTerminate = true;
			((TElPublicKeyCryptoWorkingThread) FWorkingThread).Resume();
		}
		
		/// <summary>
		/// Does not test FOutputIsStream, so it completes both the buffer and the stream forms of
		/// BeginVerifyDetached.
		/// </summary>
		public TSBPublicKeyVerificationResult EndVerifyDetached()
		{
			if (!FBusy)
			 throw new EElPublicKeyCryptoError("No async operation pending");
			if (FAsyncOperation != TSBPublicKeyOperation.pkoVerifyDetached)
			 throw new EElPublicKeyCryptoError("Incorrect function call");
			// waiting for operation to terminate
			while (!FAsyncOperationFinished) {
				TimeSpan WaitInterval = TimeSpan.FromMilliseconds((50));
				System.Threading.Thread.Sleep(WaitInterval);
			}
			TSBPublicKeyVerificationResult Result;
			if (FAsyncOperationSucceeded)
			 {
				Result = FVerificationResult;
				FBusy = false;
			}
			
			else
			 {
				FBusy = false;
				if ((FAsyncOperationError != null) && (FAsyncOperationError.Length > 0))
				 throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				
				else
				 throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
			return Result;
		}
		
		/// <summary>
		/// Asks a running worker to terminate and waits until OnThreadTerminate marks it finished,
		/// then clears FBusy. If the worker has already ended, FWorkingThread is null and only
		/// FBusy is cleared, which discards any result that no End* has collected. While idle it
		/// only sets FBusy to false.
		/// </summary>
		public void CancelAsyncOperation()
		{
			if (FBusy && (FWorkingThread != null))
			 {
				FWorkingThread.Terminate();
				// waiting for operation to terminate
				while (!FAsyncOperationFinished) {
					TimeSpan WaitInterval = TimeSpan.FromMilliseconds((50));
					System.Threading.Thread.Sleep(WaitInterval);
				}
			}
			
			FBusy = false;
		}
		
		/// <summary>
		/// Adds and removes handlers by combining delegates on FOnAsyncOperationFinished. Unlike
		/// SetOnAsyncOperationFinished, these accessors do not check FBusy.
		/// </summary>
		public event TSBAsyncOperationFinishedEvent OnAsyncOperationFinished
		{
			add
			{
				FOnAsyncOperationFinished = (TSBAsyncOperationFinishedEvent) Delegate.Combine(FOnAsyncOperationFinished, value);
			}
			remove
			{
				FOnAsyncOperationFinished = (TSBAsyncOperationFinishedEvent) Delegate.Remove(FOnAsyncOperationFinished, value);
			}
		}
		/// <summary>
		/// Setting goes through SetKeyMaterial, so an assignment made while busy is ignored.
		/// </summary>
		public TElPublicKeyMaterial KeyMaterial
		{
			get
			{
				return FKeyMaterial;
			}
			set
			{
				SetKeyMaterial(value);
			}
		}
		
		/// <summary>
		/// Answered by the virtual getter; the base class throws, so reading it on a base instance
		/// raises an error.
		/// </summary>
		public bool SupportsEncryption
		{
			get
			{
				return GetSupportsEncryption();
			}
		}
		
		public bool SupportsSigning
		{
			get
			{
				return GetSupportsSigning();
			}
		}
		
		public bool InputIsHash
		{
			get
			{
				return FInputIsHash;
			}
			set
			{
				this.SetInputIsHash(value);
			}
		}
		
		public TSBPublicKeyCryptoEncoding InputEncoding
		{
			get
			{
				return FInputEncoding;
			}
			set
			{
				this.SetInputEncoding(value);
			}
		}
		
		public TSBPublicKeyCryptoEncoding OutputEncoding
		{
			get
			{
				return FOutputEncoding;
			}
			set
			{
				this.SetOutputEncoding(value);
			}
		}
		
		/// <summary>
		/// True while an async operation is pending, including after a size-query End* call that
		/// left the result uncollected.
		/// </summary>
		public bool Busy
		{
			get
			{
				return FBusy;
			}
		}
		
		/// <summary>
		/// Reads from the provider context when one exists; while busy, reading returns
		/// SB_ALGORITHM_UNKNOWN and setting is ignored.
		/// </summary>
		public int HashAlgorithm
		{
			get
			{
				return GetHashAlgorithm();
			}
			set
			{
				this.SetHashAlgorithm(value);
			}
		}
		
		/// <summary>
		/// Can be polled instead of blocking in an End* method; it becomes true just before the
		/// finish handler is called.
		/// </summary>
		public bool AsyncOperationFinished
		{
			get
			{
				return FAsyncOperationFinished;
			}
		}
		
		/// <summary>
		/// Maps the operation kind to the integer code used in provider support queries; any
		/// unlisted kind yields 0.
		/// </summary>
		private int GetSBCryptoOperation(TSBPublicKeyOperation OpType)
		{
			switch (OpType) {
				case TSBPublicKeyOperation.pkoEncrypt:
					return  1;
				
				case TSBPublicKeyOperation.pkoDecrypt:
					return  2;
				
				case TSBPublicKeyOperation.pkoSign:
					return  3;
				
				case TSBPublicKeyOperation.pkoSignDetached:
					return  4;
				
				case TSBPublicKeyOperation.pkoVerify:
					return  5;
				
				case TSBPublicKeyOperation.pkoVerifyDetached:
					return  6;
				
				case TSBPublicKeyOperation.pkoDecryptKey:
					return  9;
				
			}
			return 0;
		}
	}
}
