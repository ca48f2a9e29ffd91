/*
 * Defines the error type for the message classes; each of its three constructors passes its
 * message, code and flags unchanged to the EZalreNoError base.
 */
using System.Runtime.InteropServices;

using SBUtils;

namespace SBMessages
{
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  internal class EElMessageError : EZalreNoError
	{
		public EElMessageError(string Message) : base(Message)
		{
		}

		public EElMessageError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}

		public EElMessageError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}
}
