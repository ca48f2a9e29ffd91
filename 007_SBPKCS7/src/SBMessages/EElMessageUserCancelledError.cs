/*
 * Defines the error raised for a cancelled message operation as a subclass of EElMessageError, so
 * a handler catching the general message error also catches it; each constructor forwards its
 * arguments unchanged.
 */
using System.Runtime.InteropServices;

using SBUtils;

namespace SBMessages
{
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  internal class EElMessageUserCancelledError : EElMessageError
	{
		public EElMessageUserCancelledError(string Message) : base(Message)
		{
		}

		public EElMessageUserCancelledError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}

		public EElMessageUserCancelledError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}
}
