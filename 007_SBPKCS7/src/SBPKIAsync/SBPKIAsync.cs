/*
 * Runs public-key work on background threads: prime, RSA, DSA and Elgamal key generation, plus
 * Elgamal encryption, Elgamal signing and DSA signing, which the End methods finish on the
 * caller's thread with the caller's data. A Begin method on the calculator builds a token. The
 * token creates its thread, registers itself in the calculator's lock-guarded list, stores the
 * inputs and resumes the thread. The matching End method checks the token type, polls until the
 * thread has ended, then copies or combines the values left in the token's eight shared
 * big-integer slots. A lazily created shared calculator and a set of validation and status code
 * constants are also provided.
 */
using System;
using SBUtils;
using SBConstants;
using SBThreading;
using SBMath;

#pragma warning disable 1573, 1591
namespace SBPKIAsync
{

	/// <summary>
	/// Owns every token it hands out: tokens add themselves to FThreads when constructed and are
	/// removed when released, so disposing the calculator can dispose any that are still
	/// registered.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElPublicKeyAsyncCalculator : TSBControlBase
	{
		/// <summary>
		/// Tokens registered by their constructors; added, removed and cleared only while FCS is
		/// held.
		/// </summary>
		internal ArrayList FThreads;
		/// <summary>
		/// Lock that serializes every change to FThreads.
		/// </summary>
		internal TElCriticalSection FCS;


		/// <summary>
		/// Disposes each registered token, then empties the list. Each token's Dispose calls back
		/// into Release, which removes that token from FThreads, so the loop walks from the last
		/// index down to 0; walking upward would skip entries as the remaining items shift down.
		/// </summary>
		internal void KillThreads()
		{
			FCS.Acquire();
			try
			{
				int i = FThreads.Count - 1;
				int stop1 = 0;
				if (i >= stop1)
					do
					{
						((TElPublicKeyComputationToken)FThreads[i]).Dispose();
						i--;
					}
					while (i != stop1 - 1);
				// Clears anything the Dispose calls left in the list.
				FThreads.Clear();
			}
			finally
			{
				FCS.Release();
			}
		}


		internal void AddTokenToList(TElPublicKeyComputationToken Token)
		{
			FCS.Acquire();
			try
			{
				FThreads.Add(Token);
			}
			finally
			{
				FCS.Release();
			}
		}


		internal void RemoveTokenFromList(TElPublicKeyComputationToken Token)
		{
			FCS.Acquire();
			try
			{
				FThreads.Remove(Token);
			}
			finally
			{
				FCS.Release();
			}
		}


		/// <summary>
		/// Stops a token that is still running and blocks until its thread has ended, then drops
		/// the token from the list. It is called from the token's own Dispose, which has already
		/// waited for the thread, so the terminate branch is normally skipped there.
		/// </summary>
		internal void Release(TElPublicKeyComputationToken Token)
		{
			if (!Token.Finished)
			{
				Token.FThread.Terminate();
				Token.Wait();
			}
			RemoveTokenFromList(Token);
		}
		internal bool FDisposed = false;

		/// <summary>
		/// Disposes all live tokens before freeing the list and the lock, because each token's
		/// Dispose goes through Release and needs both. A second call does nothing, not even the
		/// base Dispose.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						KillThreads();
						// FreeAndNil takes its argument by ref as object, so each field goes
						// through a local and is assigned back from it.
						object Obj = FThreads;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FThreads = Obj as ArrayList;
						Obj = FCS;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FCS = Obj as TElCriticalSection;
					}
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElPublicKeyAsyncCalculator()
		{
			FThreads = new ArrayList();
			FCS = new TElCriticalSection();
		}
	

		/// <summary>
		/// Begins asynchronous El Gamal encryption.
		/// </summary>
		/// <param name="P">P.</param>
		/// <param name="G">G.</param>
		/// <param name="Y">Y.</param>
		/// <returns>Returns token corresponding to current operation.</returns>
		public TElPublicKeyComputationToken BeginElgamalEncryption(TLInt P, TLInt G, TLInt Y)
		{
			// Token construction creates the thread and registers the token; the inputs are stored
			// on the token and its thread before Resume lets the thread run. The caller keeps the
			// token and passes it to EndElgamalEncryption.
			TElPublicKeyComputationToken result = new TElPublicKeyComputationToken(TSBPublicKeyComputationTokenType.ttElgamalEncrypt, this);
			result.BeginElgamalEncryption(P, G, Y);
			result.Resume();
			return result;
		}

		/// <summary>
		/// Ends asynchronous El Gamal encryption.
		/// </summary>
		/// <param name="Token">A token, corresponding to operation.</param>
		/// <param name="Src">SRC.</param>
		/// <param name="A">A.</param>
		/// <param name="B">B.</param>
		public void EndElgamalEncryption(TElPublicKeyComputationToken Token, TLInt Src, TLInt A, TLInt B)
		{
			if (Token.TokenType != TSBPublicKeyComputationTokenType.ttElgamalEncrypt)
				throw new EElPublicKeyAsyncCalculatorError("Not an Elgamal encryption token");
			// Blocks, polling every 50 ms, until OnThreadTerminate clears FThread; there is no
			// timeout.
			while (Token.FThread != null)
				System.Threading.Thread.Sleep(50);
			// FThreadFinished is the thread's own flag, copied when it terminated, so a thread
			// that ended without setting it is reported as canceled.
			if (!Token.FThreadFinished)
				throw new EElPublicKeyAsyncCalculatorError("Public key computation canceled");
			SBMath.__Global.LCopy(ref A /* A */, Token.FElgA);
			TLInt T;
			SBMath.__Global.LCreate(out T);
			try
			{
				// A is the token's FElgA unchanged, and B is FElgT1 times Src reduced mod P. For
				// example, FElgT1 = 3, Src = 5 and P = 7 give T = 15 and B = 1.
				SBMath.__Global.LMult(Token.FElgT1, Src, ref T);
				SBMath.__Global.LModEx(T, Token.FElgP, ref B /* B */);
			}
			finally
			{
				// T is a scratch value owned here and destroyed even if the arithmetic throws.
				SBMath.__Global.LDestroy(ref T);
			}
		}

		/// <summary>
		/// Begins El Gamal signing operation.
		/// </summary>
		/// <param name="P">P.</param>
		/// <param name="G">G.</param>
		/// <returns>Token corresponding to this operation.</returns>
		public TElPublicKeyComputationToken BeginElgamalSigning(TLInt P, TLInt G)
		{
			TElPublicKeyComputationToken result = new TElPublicKeyComputationToken(TSBPublicKeyComputationTokenType.ttElgamalSign, this);
			result.BeginElgamalSigning(P, G);
			result.Resume();
			return result;
		}

		/// <summary>
		/// Ends El Gamal signing operation.
		/// </summary>
		/// <param name="Token">A token, corresponding to operation.</param>
		/// <param name="X">X.</param>
		/// <param name="Src">SRC.</param>
		/// <param name="A">A.</param>
		/// <param name="B">B.</param>
		public void EndElgamalSigning(TElPublicKeyComputationToken Token, TLInt X, TLInt Src, TLInt A, TLInt B)
		{
			if (Token.TokenType != TSBPublicKeyComputationTokenType.ttElgamalSign)
				throw new EElPublicKeyAsyncCalculatorError("Not an Elgamal signing token");
			while (Token.FThread != null)
				System.Threading.Thread.Sleep(50);
			if (!Token.FThreadFinished)
				throw new EElPublicKeyAsyncCalculatorError("Public key computation canceled");
			TLInt T;
			SBMath.__Global.LCreate(out T);
			try
			{
				// Stores FElgT3 = FElgA * X mod FElgT2 on the token, then builds B = (Src -
				// FElgT3) * FElgKInv mod FElgT2.
				SBMath.__Global.LMult(Token.FElgA, X, ref T);
				SBMath.__Global.LModEx(T, Token.FElgT2, ref Token.FElgT3);
				SBMath.__Global.LCopy(ref A /* A */, Token.FElgA);
				// When Src is not greater than FElgT3, FElgT2 is added first so the subtraction is
				// not negative. Example: FElgA = 4, X = 3 and FElgT2 = 10 give FElgT3 = 2. Src = 7
				// is greater, so T = 7 and B = 5 * FElgKInv mod 10, which is 5 when FElgKInv = 3.
				// With Src = 2, T = 12, the difference is 10 and B is 0.
				if (SBMath.__Global.LGreater(Src, Token.FElgT3))
					SBMath.__Global.LCopy(ref T, Src);
				else
					SBMath.__Global.LAdd(Src, Token.FElgT2, ref T);
				SBMath.__Global.LSub(T, Token.FElgT3, ref B /* B */);
				SBMath.__Global.LMult(B, Token.FElgKInv, ref T);
				SBMath.__Global.LModEx(T, Token.FElgT2, ref B /* B */);
			}
			finally
			{
				SBMath.__Global.LDestroy(ref T);
			}
		}

		/// <summary>
		/// Begins prime generation.
		/// </summary>
		/// <param name="Bits">Bits.</param>
		/// <returns>A token, corresponding to operation.</returns>
		public TElPublicKeyComputationToken BeginPrimeGeneration(int Bits)
		{
			TElPublicKeyComputationToken result = new TElPublicKeyComputationToken(TSBPublicKeyComputationTokenType.ttPrimeGeneration, this);
			result.BeginPrimeGeneration(Bits);
			result.Resume();
			return result;
		}

		/// <summary>
		/// Ends prime generation.
		/// </summary>
		/// <param name="Token">A token, corresponding to operation.</param>
		/// <param name="Prime">Prime.</param>
		public void EndPrimeGeneration(TElPublicKeyComputationToken Token, TLInt Prime)
		{
			if (Token.TokenType != TSBPublicKeyComputationTokenType.ttPrimeGeneration)
				throw new EElPublicKeyAsyncCalculatorError("Not a prime generation token");
			while (Token.FThread != null)
				System.Threading.Thread.Sleep(50);
			if (!Token.FThreadFinished)
				throw new EElPublicKeyAsyncCalculatorError("Public key computation canceled");
			// FPrime is slot 0 of the token's shared integer array.
			SBMath.__Global.LCopy(ref Prime /* Prime */, Token.FPrime);
		}

		/// <summary>
		/// Begins asynchronous DSA signing.
		/// </summary>
		/// <param name="P">P.</param>
		/// <param name="Q">Q.</param>
		/// <param name="G">G.</param>
		/// <returns>A token corresponding to current operation.</returns>
		public TElPublicKeyComputationToken BeginDSASigning(TLInt P, TLInt Q, TLInt G)
		{
			TElPublicKeyComputationToken result = new TElPublicKeyComputationToken(TSBPublicKeyComputationTokenType.ttDSASign, this);
			result.BeginDSASigning(P, Q, G);
			result.Resume();
			return result;
		}

		/// <summary>
		/// Ends asynchronous DSA signing.
		/// </summary>
		/// <param name="Token">A token, corresponding to operation.</param>
		/// <param name="X">X.</param>
		/// <param name="Hash">The hash.</param>
		/// <param name="StartIndex">Position in Hash where hash starts.</param>
		/// <param name="Size">Current hash size.</param>
		/// <param name="R">R.</param>
		/// <param name="S">S.</param>
		public void EndDSASigning(TElPublicKeyComputationToken Token, TLInt X, byte[] Hash, int StartIndex, int Size, TLInt R, TLInt S)
		{
			if (Token.TokenType != TSBPublicKeyComputationTokenType.ttDSASign)
				throw new EElPublicKeyAsyncCalculatorError("Not a DSA signing token");
			while (Token.FThread != null)
				System.Threading.Thread.Sleep(50);
			if (!Token.FThreadFinished)
				throw new EElPublicKeyAsyncCalculatorError("Public key computation canceled");
			TLInt K;
			SBMath.__Global.LCreate(out K);
			TLInt T;
			SBMath.__Global.LCreate(out T);
			try
			{
				// FDSAT1 takes X times FDSAR. The Size hash bytes starting at StartIndex are then
				// read into K as an integer and added, giving T = X * FDSAR + hash.
				SBMath.__Global.LMult(X, Token.FDSAR, ref Token.FDSAT1);
				SBUtils.__Global.PointerToLInt(ref K, Hash, StartIndex, Size);
				SBMath.__Global.LAdd(Token.FDSAT1, K, ref T);
				// LGCD of FDSAK and FDSAQ overwrites FDSAT1 and K. That K times T, reduced mod
				// FDSAQ, becomes S, and R is FDSAR unchanged. K and FDSAT1 are reused as scratch,
				// so the hash value held in K is gone after this call.
				SBMath.__Global.LGCD(Token.FDSAK, Token.FDSAQ, ref Token.FDSAT1, ref K);
				SBMath.__Global.LMult(K, T, ref Token.FDSAT1);
				SBMath.__Global.LModEx(Token.FDSAT1, Token.FDSAQ, ref S /* S */);
				SBMath.__Global.LCopy(ref R /* R */, Token.FDSAR);
			}
			finally
			{
				SBMath.__Global.LDestroy(ref K);
				SBMath.__Global.LDestroy(ref T);
			}
		}

		/// <summary>
		/// Begins asynchronous RSA generation.
		/// </summary>
		/// <param name="Bits">Bits.</param>
		/// <returns>A token corresponding to current operation.</returns>
		public TElPublicKeyComputationToken BeginRSAGeneration(int Bits)
		{
			TElPublicKeyComputationToken result = new TElPublicKeyComputationToken(TSBPublicKeyComputationTokenType.ttRSAGeneration, this);
			result.BeginRSAGeneration(Bits);
			result.Resume();
			return result;
		}

		/// <summary>
		/// Ends asynchronous RSA generation.
		/// </summary>
		/// <param name="Token">A token, corresponding to operation.</param>
		/// <param name="M">M.</param>
		/// <param name="PrivE">Private exponent.</param>
		/// <param name="PubE">Public exponent.</param>
		/// <param name="Prime1">Prime1.</param>
		/// <param name="Prime2">Prime2.</param>
		/// <param name="Exp1">Exp1.</param>
		/// <param name="Exp2">Exp2.</param>
		/// <param name="Coeff">Coefficient.</param>
		public void EndRSAGeneration(TElPublicKeyComputationToken Token, TLInt M, TLInt PrivE, TLInt PubE, TLInt Prime1, TLInt Prime2, TLInt Exp1, TLInt Exp2, TLInt Coeff)
		{
			if (Token.TokenType != TSBPublicKeyComputationTokenType.ttRSAGeneration)
				throw new EElPublicKeyAsyncCalculatorError("Not an RSA generation token");
			while (Token.FThread != null)
				System.Threading.Thread.Sleep(50);
			if (!Token.FThreadFinished)
				throw new EElPublicKeyAsyncCalculatorError("Public key computation canceled");
			// Each output is copied out of the token, whose eight slots hold the generated key
			// parts under their RSA names.
			SBMath.__Global.LCopy(ref M /* M */, Token.FRSAM);
			SBMath.__Global.LCopy(ref PrivE /* PrivExp */, Token.FRSAPrivExp);
			SBMath.__Global.LCopy(ref PubE /* PubExp */, Token.FRSAPubExp);
			SBMath.__Global.LCopy(ref Prime1 /* Prime1 */, Token.FRSAPrime1);
			SBMath.__Global.LCopy(ref Prime2 /* Prime2 */, Token.FRSAPrime2);
			SBMath.__Global.LCopy(ref Exp1 /* Exp1 */, Token.FRSAExp1);
			SBMath.__Global.LCopy(ref Exp2 /* Exp2 */, Token.FRSAExp2);
			SBMath.__Global.LCopy(ref Coeff /* Coeff */, Token.FRSACoeff);
		}

		/// <summary>
		/// Ends asynchronous RSA generation.
		/// </summary>
		/// <param name="Token">A token, corresponding to operation.</param>
		/// <param name="Blob">Resulting blob.</param>
		/// <param name="StartIndex">Start index.</param>
		/// <param name="BlobSize">Blob size, determines the number of bytes to be copied.</param>
		public bool EndRSAGeneration(TElPublicKeyComputationToken Token, byte[] Blob, int StartIndex, ref int BlobSize)
		{
			if (Token.TokenType != TSBPublicKeyComputationTokenType.ttRSAGeneration)
				throw new EElPublicKeyAsyncCalculatorError("Not an RSA generation token");
			while (Token.FThread != null)
				System.Threading.Thread.Sleep(50);
			if (!Token.FThreadFinished)
				throw new EElPublicKeyAsyncCalculatorError("Public key computation canceled");
			bool result = false;
			// Two-call size rule: when BlobSize is smaller than the stored blob, nothing is
			// copied, false is returned and BlobSize is set to the needed length. Otherwise the
			// blob is copied to Blob at StartIndex and BlobSize is set to the bytes written. A
			// 300-byte blob with BlobSize 100 gives false and 300; a second call with 300 copies
			// it and returns true. A null FKeyBlob counts as length 0.
			if (BlobSize < (Token.FKeyBlob != null ? Token.FKeyBlob.Length : 0))
			{
				result = false;
				BlobSize = (Token.FKeyBlob != null ? Token.FKeyBlob.Length : 0);
			}
			else
			{
				result = true;
				BlobSize = (Token.FKeyBlob != null ? Token.FKeyBlob.Length : 0);
				SBUtils.__Global.Move(Token.FKeyBlob, 0, Blob, StartIndex, BlobSize);
			}
			return result;
		}

		/// <summary>
		/// Begins asynchronous DSA generation.
		/// </summary>
		/// <param name="Bits">Bits.</param>
		/// <returns>A token corresponding to current operation.</returns>
		public TElPublicKeyComputationToken BeginDSAGeneration(int Bits)
		{
			TElPublicKeyComputationToken result = new TElPublicKeyComputationToken(TSBPublicKeyComputationTokenType.ttDSAGeneration, this);
			result.BeginDSAGeneration(Bits);
			result.Resume();
			return result;
		}

		/// <summary>
		/// Ends asynchronous DSA generation.
		/// </summary>
		/// <param name="Token">A token, corresponding to operation.</param>
		/// <param name="P">P.</param>
		/// <param name="Q">Q.</param>
		/// <param name="G">G.</param>
		/// <param name="X">X.</param>
		/// <param name="Y">Y.</param>
		public void EndDSAGeneration(TElPublicKeyComputationToken Token, TLInt P, TLInt Q, TLInt G, TLInt X, TLInt Y)
		{
			if (Token.TokenType != TSBPublicKeyComputationTokenType.ttDSAGeneration)
				throw new EElPublicKeyAsyncCalculatorError("Not a DSA generation token");
			while (Token.FThread != null)
				System.Threading.Thread.Sleep(50);
			if (!Token.FThreadFinished)
				throw new EElPublicKeyAsyncCalculatorError("Public key computation canceled");
			// DSA generation leaves P, Q, G, Y and X in slots 0 to 4, read here under their DSA
			// names.
			SBMath.__Global.LCopy(ref P /* P */, Token.FDSAP);
			SBMath.__Global.LCopy(ref Q /* Q */, Token.FDSAQ);
			SBMath.__Global.LCopy(ref G /* G */, Token.FDSAG);
			SBMath.__Global.LCopy(ref Y /* Y */, Token.FDSAY);
			SBMath.__Global.LCopy(ref X /* X */, Token.FDSAX);
		}

		/// <summary>
		/// Ends asynchronous DSA generation.
		/// </summary>
		/// <param name="Token">A token, corresponding to operation.</param>
		/// <param name="Blob">Resulting blob.</param>
		/// <param name="StartIndex">Start index.</param>
		/// <param name="BlobSize">Blob size, determines the number of bytes to be copied.</param>
		public bool EndDSAGeneration(TElPublicKeyComputationToken Token, byte[] Blob, int StartIndex, ref int BlobSize)
		{
			if (Token.TokenType != TSBPublicKeyComputationTokenType.ttDSAGeneration)
				throw new EElPublicKeyAsyncCalculatorError("Not a DSA generation token");
			while (Token.FThread != null)
				System.Threading.Thread.Sleep(50);
			if (!Token.FThreadFinished)
				throw new EElPublicKeyAsyncCalculatorError("Public key computation canceled");
			bool result = false;
			// Same size check and copy as the blob overload of EndRSAGeneration.
			if (BlobSize < (Token.FKeyBlob != null ? Token.FKeyBlob.Length : 0))
			{
				result = false;
				BlobSize = (Token.FKeyBlob != null ? Token.FKeyBlob.Length : 0);
			}
			else
			{
				result = true;
				BlobSize = (Token.FKeyBlob != null ? Token.FKeyBlob.Length : 0);
				SBUtils.__Global.Move(Token.FKeyBlob, 0, Blob, StartIndex, BlobSize);
			}
			return result;
		}

		/// <summary>
		/// Begins El Gamal key generation.
		/// </summary>
		/// <param name="Bits">Bits.</param>
		/// <returns>A token corresponding to current operation.</returns>
		public TElPublicKeyComputationToken BeginElgamalGeneration(int Bits)
		{
			TElPublicKeyComputationToken result = new TElPublicKeyComputationToken(TSBPublicKeyComputationTokenType.ttElgamalGeneration, this);
			result.BeginElgamalGeneration(Bits);
			result.Resume();
			return result;
		}

		/// <summary>
		/// Ends El Gamal key generation.
		/// </summary>
		/// <param name="Token">A token, corresponding to operation.</param>
		/// <param name="P">P.</param>
		/// <param name="G">G.</param>
		/// <param name="X">X.</param>
		/// <param name="Y">Y.</param>
		public void EndElgamalGeneration(TElPublicKeyComputationToken Token, TLInt P, TLInt G, TLInt X, TLInt Y)
		{
			if (Token.TokenType != TSBPublicKeyComputationTokenType.ttElgamalGeneration)
				throw new EElPublicKeyAsyncCalculatorError("Not an Elgamal generation token");
			while (Token.FThread != null)
				System.Threading.Thread.Sleep(50);
			if (!Token.FThreadFinished)
				throw new EElPublicKeyAsyncCalculatorError("Public key computation canceled");
			// Elgamal generation leaves G, X and Y in the slots named FElgT1, FElgT2 and FElgT3,
			// so they are read under those names.
			SBMath.__Global.LCopy(ref P /* P */, Token.FElgP);
			SBMath.__Global.LCopy(ref G /* G */, Token.FElgT1);
			SBMath.__Global.LCopy(ref X /* X */, Token.FElgT2);
			SBMath.__Global.LCopy(ref Y /* Y */, Token.FElgT3);
		}
}


	/// <summary>
	/// Tracks one asynchronous operation: its thread, its kind, whether the thread completed, and
	/// the big integers it reads and produces. Every TLInt field is an alias into FLIntArray, so
	/// names for different operations share storage; only the names that match TokenType carry
	/// meaning for a given token.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElPublicKeyComputationToken : IDisposable
	{
		/// <summary>
		/// Set while the thread runs; OnThreadTerminate sets it to null, and Finished, Wait and
		/// every End method wait for that.
		/// </summary>
		internal TElThread FThread;
		/// <summary>
		/// Completion flag copied from the thread on termination; the End methods throw when it is
		/// false.
		/// </summary>
		internal bool FThreadFinished;
		internal TElPublicKeyAsyncCalculator FOwner;
		internal TSBPublicKeyComputationTokenType FTokenType;
		/// <summary>
		/// Storage that every TLInt field points into; the values are created in the constructor
		/// and destroyed in Dispose.
		/// </summary>
		internal TLInt[] FLIntArray = new TLInt[8];
		internal TLInt FElgA;
		internal TLInt FElgP;
		internal TLInt FElgQ;
		internal TLInt FElgR;
		internal TLInt FElgT1;
		internal TLInt FElgT2;
		internal TLInt FElgT3;
		internal TLInt FElgKInv;
		internal TLInt FPrime;
		internal TLInt FRSAM;
		internal TLInt FRSAPrivExp;
		internal TLInt FRSAPubExp;
		internal TLInt FRSAPrime1;
		internal TLInt FRSAPrime2;
		internal TLInt FRSAExp1;
		internal TLInt FRSAExp2;
		internal TLInt FRSACoeff;
		internal TLInt FDSAP;
		internal TLInt FDSAQ;
		internal TLInt FDSAG;
		internal TLInt FDSAY;
		internal TLInt FDSAX;
		internal TLInt FDSAT1;
		internal TLInt FDSAR;
		internal TLInt FDSAK;
		internal byte[] FKeyBlob;
		/// <summary>
		/// Caller-owned value kept with the token and exposed through Data; the token itself never
		/// reads it.
		/// </summary>
		internal object FData;


		/// <summary>
		/// Termination handler for the thread. It records whether the thread completed before
		/// clearing FThread, so a poller that sees null reads FThreadFinished already set.
		/// </summary>
		internal void OnThreadTerminate(System.Object Sender)
		{
			FThreadFinished = ((TElPublicKeyComputationThread)Sender).FFinished;
			FThread = null;
		}


		internal bool GetFinished()
		{
			return FThread == null;
		}


		/// <summary>
		/// P goes into the token, while G and Y go onto the thread object. These Begin methods
		/// therefore rely on FThread not yet being null.
		/// </summary>
		protected internal void BeginElgamalEncryption(TLInt P, TLInt G, TLInt Y)
		{
			SBMath.__Global.LCopy(ref FElgP, P);
			SBMath.__Global.LCopy2(((TElPublicKeyComputationThread)FThread).FElgG, G);
			SBMath.__Global.LCopy2(((TElPublicKeyComputationThread)FThread).FElgY, Y);
		}


		protected internal void BeginElgamalSigning(TLInt P, TLInt G)
		{
			SBMath.__Global.LCopy(ref FElgP, P);
			SBMath.__Global.LCopy2(((TElPublicKeyComputationThread)FThread).FElgG, G);
		}


		protected internal void BeginPrimeGeneration(int Bits)
		{
			((TElPublicKeyComputationThread)FThread).FBits = Bits;
		}


		protected internal void BeginDSASigning(TLInt P, TLInt Q, TLInt G)
		{
			SBMath.__Global.LCopy(ref FDSAP, P);
			SBMath.__Global.LCopy(ref FDSAQ, Q);
			SBMath.__Global.LCopy2(((TElPublicKeyComputationThread)FThread).FElgG, G);
		}


		protected internal void BeginRSAGeneration(int Bits)
		{
			((TElPublicKeyComputationThread)FThread).FBits = Bits;
		}


		protected internal void BeginDSAGeneration(int Bits)
		{
			((TElPublicKeyComputationThread)FThread).FBits = Bits;
		}


		protected internal void BeginElgamalGeneration(int Bits)
		{
			((TElPublicKeyComputationThread)FThread).FBits = Bits;
		}


		/// <summary>
		/// Start and Resume do the same thing, and both do nothing once the thread has ended.
		/// </summary>
		protected internal void Start()
		{
			if (FThread != null)
				FThread.Resume();
		}


		protected internal void Resume()
		{
			if (FThread != null)
				FThread.Resume();
		}


		/// <summary>
		/// Asks the thread to terminate without waiting for it.
		/// </summary>
		protected internal void Stop()
		{
			if (FThread != null)
				FThread.Terminate();
		}


		/// <summary>
		/// Blocks until the thread has ended, polling every 50 ms.
		/// </summary>
		protected internal void Wait()
		{
			while (FThread != null)
				System.Threading.Thread.Sleep(50);
		}
		internal bool FDisposed;


		/// <summary>
		/// Stops a running thread and waits for it, polling every 100 ms. It then has the owner
		/// drop the token and destroys the eight integer slots. Results must be read through an End
		/// method before disposing, since every alias field points into these slots. A second call
		/// does nothing.
		/// </summary>
		protected internal void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						if (FThread != null)
							{
								Stop();
								while (FThread != null)
									System.Threading.Thread.Sleep(100);
							}
						FOwner.Release(this);
						int i = 0;
						int stop1 = FLIntArray.Length - 1;
						if (i <= stop1)
							do
							{
								SBMath.__Global.LDestroy(ref FLIntArray[i]);
								i++;
							}
							while (i != stop1 + 1);
						System.GC.SuppressFinalize(this);
					}
					FDisposed = true;
				}
				finally
				{
				}
			}
		}

		public TElPublicKeyComputationToken(TSBPublicKeyComputationTokenType TokenType, TElPublicKeyAsyncCalculator Owner)
		{
			// The thread is created first because the Begin methods write their inputs into it;
			// FreeOnTerminate lets the thread free itself when it ends.
			FThread = new TElPublicKeyComputationThread(this);
			FThread.FreeOnTerminate = true;
			FTokenType = TokenType;
			FOwner = Owner;
			FOwner.AddTokenToList(this);
			int i = 0;
			int stop1 = FLIntArray.Length - 1;
			if (i <= stop1)
				do
				{
					SBMath.__Global.LCreate(out FLIntArray[i]);
					i++;
				}
				while (i != stop1 + 1);
			// Slot map: slot 0 is FElgA, FPrime, FRSAM and FDSAP; slot 1 is FElgP, FRSAPrivExp and
			// FDSAQ; and so on up to slot 7, shared by FElgKInv, FRSACoeff and FDSAK. Writing
			// through one name changes every other name on the same slot.
			FElgA = FLIntArray[0];
			FElgP = FLIntArray[1];
			FElgQ = FLIntArray[2];
			FElgR = FLIntArray[3];
			FElgT1 = FLIntArray[4];
			FElgT2 = FLIntArray[5];
			FElgT3 = FLIntArray[6];
			FElgKInv = FLIntArray[7];
			FPrime = FLIntArray[0];
			FRSAM = FLIntArray[0];
			FRSAPrivExp = FLIntArray[1];
			FRSAPubExp = FLIntArray[2];
			FRSAPrime1 = FLIntArray[3];
			FRSAPrime2 = FLIntArray[4];
			FRSAExp1 = FLIntArray[5];
			FRSAExp2 = FLIntArray[6];
			FRSACoeff = FLIntArray[7];
			FDSAP = FLIntArray[0];
			FDSAQ = FLIntArray[1];
			FDSAG = FLIntArray[2];
			FDSAY = FLIntArray[3];
			FDSAX = FLIntArray[4];
			FDSAT1 = FLIntArray[5];
			FDSAR = FLIntArray[6];
			FDSAK = FLIntArray[7];
			FDisposed = false;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Terminates the thread and blocks until it has ended. An End call then throws unless the
		/// thread reported completion.
		/// </summary>
		public void Cancel()
		{
			if (FThread != null)
				{
					FThread.Terminate();
					Wait();
				}
		}

		public TSBPublicKeyComputationTokenType TokenType
		{
			get
			{
				return FTokenType;
			}
		}

		/// <summary>
		/// True once the thread has ended, whether it completed or was stopped.
		/// </summary>
		public bool Finished
		{
			get
			{
				return GetFinished();
			}
		}

		public object Data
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
	}


	/// <summary>
	/// Thrown by the End methods for a token of the wrong type or a thread that did not complete;
	/// every constructor passes its arguments to the base class.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	internal class EElPublicKeyAsyncCalculatorError : EZalreNoError
	{
		public EElPublicKeyAsyncCalculatorError(string Message) : base(Message)
		{
		}

		public EElPublicKeyAsyncCalculatorError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}

		public EElPublicKeyAsyncCalculatorError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}
}

namespace SBPKIAsync
{


	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public sealed class __Global
	{
		/// <summary>
		/// Shared calculator, created on the first call to GetGlobalAsyncCalculator and returned by
		/// every later call.
		/// </summary>
		internal static TElPublicKeyAsyncCalculator GlobalAsyncCalc = null;
    

		private __Global()
		{
		}
    

		public static TElPublicKeyAsyncCalculator GetGlobalAsyncCalculator()
		{
			if (GlobalAsyncCalc == null)
				GlobalAsyncCalc = new TElPublicKeyAsyncCalculator();
			return GlobalAsyncCalc;
		}
}

}

namespace SBPKICommon
{
	/// <summary>
	/// Holds constant codes only.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class __Global
	{
    
    
		/// <summary>
		/// The cvo values are distinct powers of two, so they can be combined with OR:
		/// cvoValidateChains | cvoValidateTimes = 2 | 4 = 6.
		/// </summary>
		public const short cvoRecursiveValidation = 1;
		public const short cvoValidateChains = 2;
		public const short cvoValidateTimes = 4;
		public const short cvoCheckRevocationStatus = 8;
		public const short cvoRequireTimestamps = 16;
		public const short cvoIgnoreLocalTimestamps = 32;
		public const short cvoValidateTrusts = 64;
		
		/// <summary>
		/// The ps and pfi values are consecutive codes starting at 0, so each stands for one state
		/// and is compared rather than combined.
		/// </summary>
		public const short psGranted = 0;
		public const short psGrantedWithMods = 1;
		public const short psRejection = 2;
		public const short psWaiting = 3;
		public const short psRevocationWarning = 4;
		public const short psRevocationNotification = 5;
		public const short psKeyUpdateWarning = 6;
		public const short pfiBadAlg = 0;
		public const short pfiBadMessageCheck = 1;
		public const short pfiBadRequest = 2;
		public const short pfiBadTime = 3;
		public const short pfiBadCertId = 4;
		public const short pfiBadDataFormat = 5;
		public const short pfiWrongAuthority = 6;
		public const short pfiIncorrectData = 7;
		public const short pfiMissingTimeStamp = 8;
		public const short pfiBadPOP = 9;
	}

	/// <summary>
	/// Exposes the same constants through inheritance.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
