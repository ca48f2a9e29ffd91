/*
 * Defines the exception type raised for key blob errors, whose constructors only forward message,
 * code and flags to the base error class, plus an empty Unit class that derives from __Global.
 */
using System.Runtime.InteropServices;
using SBConstants;

namespace SBMSKeyBlob
{
	/// <summary>The base class for MSKeyBlob exceptions.</summary>
	[ StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto) ]
	public class EElMSKeyBlobError : SBUtils.EZalreNoError
	{
		public EElMSKeyBlobError(string Message) : base(Message)
		{
		}

		public EElMSKeyBlobError(string Message, int Code, [DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
		{
		}

		public EElMSKeyBlobError(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}

	}

	[ StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto) ]
	public class Unit : __Global
	{
	}

}
