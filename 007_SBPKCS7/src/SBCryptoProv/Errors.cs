/*
 * Defines the exception hierarchy for cryptographic provider failures, rooted at
 * EElCryptoProviderError, which derives from EZalreNoError. Three subclasses separate key errors,
 * provider-manager errors and invalid-signature errors, so callers can catch one kind or catch the
 * root to get all four. Each class has the same three constructors, and each constructor passes
 * its arguments unchanged to the matching base constructor. None of the classes adds state or
 * behaviour of its own.
 */
using System.Runtime.InteropServices;
using SBUtils;

namespace SBCryptoProv
{
	/*
	* Provider exception classes.
	*/

	
	[global::System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)] 
	public class EElCryptoProviderError : EZalreNoError
	{
		/// <summary>
		/// Message only, or Message with a numeric Code and trailing Fake argument, optionally with
		/// InsertCodeToErrorMessage; all are handed straight to EZalreNoError.
		/// </summary>
		public EElCryptoProviderError(string Message) : base(Message) {}
		public EElCryptoProviderError(string Message, int Code, [global::System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake) {}
		public EElCryptoProviderError(string Message, int Code, bool InsertCodeToErrorMessage, [global::System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake) {}
	}
	
	/// <summary>
	/// Key errors share the root type, so handlers that catch EElCryptoProviderError also see
	/// these.
	/// </summary>
	[global::System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)] 
	public class EElCryptoKeyError : EElCryptoProviderError
	{
		public EElCryptoKeyError(string Message) : base(Message) {}
		public EElCryptoKeyError(string Message, int Code, [global::System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake) {}
		public EElCryptoKeyError(string Message, int Code, bool InsertCodeToErrorMessage, [global::System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake) {}
	}
	
	/// <summary>
	/// Raised for provider-manager failures; it adds no state of its own, only a distinct type to
	/// catch.
	/// </summary>
	[global::System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)] 
	public class EElCryptoProviderManagerError : EElCryptoProviderError
	{
		public EElCryptoProviderManagerError(string Message) : base(Message) {}
		public EElCryptoProviderManagerError(string Message, int Code, [global::System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake) {}
		public EElCryptoProviderManagerError(string Message, int Code, bool InsertCodeToErrorMessage, [global::System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake) {}
	}
	
	/// <summary>
	/// Lets callers tell a failed signature check apart from other provider failures by its type.
	/// </summary>
	[global::System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)] 
	public class EElCryptoProviderInvalidSignatureError : EElCryptoProviderError
	{
		public EElCryptoProviderInvalidSignatureError(string Message) : base(Message) {}
		public EElCryptoProviderInvalidSignatureError(string Message, int Code, [global::System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake) {}
		public EElCryptoProviderInvalidSignatureError(string Message, int Code, bool InsertCodeToErrorMessage, [global::System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake) {}
	}

}
