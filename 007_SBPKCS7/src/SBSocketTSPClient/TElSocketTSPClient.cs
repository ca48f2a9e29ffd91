/*
 * Sends a time-stamp request to a server over a TCP socket and reads back its reply. Timestamp
 * closes any earlier connection and connects to Address and Port. It builds the request through
 * the base class, frames it with a four-byte big-endian length and a zero flag byte, and sends
 * until every byte is written. It then reads a four-byte length and the framed body, and branches
 * on the body's first byte: kind 5 goes through the base class's reply parsing and checks, and
 * kind 6 is kept as ErrorMessage text.
 */
using System;
using System.Runtime.InteropServices;

using SBTSPCommon;
using SBTSPClient;
using SBSocket;
using SBUtils;
using SBConstants;

namespace SBSocketTSPClient
{
	[StructLayoutAttribute(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElSocketTSPClient : TElCustomTSPClient
	{
		protected internal String FAddress;
		protected internal int FPort;
		protected internal int FSocketTimeout;
		/// <summary>
		/// Created in the constructor and released only in Dispose; every Timestamp call reuses it
		/// after PrepareSocket has closed it.
		/// </summary>
		protected internal TElSocket FSocket;
		/// <summary>
		/// Cleared at the start of every Timestamp call and filled only when the server answers
		/// with kind 6.
		/// </summary>
		protected internal String FErrorMessage;
		
        /// <summary>
        /// Closes the socket before a new connect and swallows any exception, so a socket that was
        /// never opened or is already closed does not abort Timestamp.
        /// </summary>
        protected internal void PrepareSocket()
        {
			try
            {
				FSocket.Close(true);
			}
            catch
            {
			}
		}
		
        protected override void Dispose(bool Disposing)
        {
			// The FDisposed guard makes repeated Dispose calls do nothing, and base.Dispose runs
			// in finally so the base class is released even if freeing the socket throws.
			if (!FDisposed)
            {
				try
                {
					if (Disposing)
					{
						// FreeAndNil takes a ref object, so the socket goes through a temporary
						// that is then written back to keep the field in step.
						object SocketObj = FSocket;
						SBUtils.__Global.FreeAndNil(ref SocketObj);
						FSocket = SocketObj as TElSocket;
					}
				}
                finally
                {
					base.Dispose(Disposing);
				}
			}
		}
		
        public TElSocketTSPClient(TSBComponentBase Owner) : base(Owner)
        {
			FAddress = "";
			FPort = 318;
			FSocket = new TElSocket();
			FSocket.SocketType = 0;
			FSocketTimeout = 0;
			FErrorMessage = "";
		}

		public override int Timestamp(byte[] HashedData, out int ServerResult, out int FailureInfo, out byte[] ReplyCMS)
        {
			byte[] pbData = null;
			byte[] Request = null;
			byte[] Reply = null;
			
            ServerResult = 0;
			FailureInfo = 0;
			ReplyCMS = SBUtils.__Global.EmptyArray;
			try
            {
				FErrorMessage = "";
				PrepareSocket();
				FSocket.Address = FAddress;
				FSocket.Port = FPort;
				int RetCode = FSocket.Connect(FSocketTimeout);
				if (RetCode != 0)
					return RetCode;
				RetCode = CreateRequest(HashedData, ref Request);
				if (RetCode != 0)
					return RetCode;
				// M counts the flag byte plus the request; for a 100-byte request M is 101, the
				// buffer is 105 bytes and it starts 00 00 00 65 00.
				int M = ((Request != null) ? Request.Length : 0) + 1;
				SBUtils.__Global.SetLength(ref pbData, M + 4);
				pbData[0] = (byte)(M >> 24);
				pbData[1] = (byte)((M >> 16) & 255);
				pbData[2] = (byte)((M >> 8) & 255);
				pbData[3] = (byte)(M & 255);
				pbData[4] = 0;
				SBUtils.__Global.Move(Request, 0, pbData, 5, M - 1);
				M += 4;
				int I = 0;
				int tmp = 0;
				while(M > 0)
                {
					RetCode = FSocket.Send(pbData, I, M, SocketTimeout, ref tmp);
					if (RetCode != 0)
						return RetCode;
					I += tmp;
					M -= tmp;
				}
				I = 0;
				// Reads exactly four length bytes, possibly over several Receive calls; a receive
				// of zero bytes is reported as no reply.
				for (M = 4; M > 0; )
                {
					SBUtils.__Global.SetLength(ref Request, 4);
					RetCode = FSocket.Receive(ref Request, M, SocketTimeout, ref tmp);
					if (RetCode != 0)
						return RetCode;
					if (tmp == 0)
						return SBTSPCommon.__Global.SB_TSP_ERROR_NO_REPLY;
					SBUtils.__Global.Move(Request, 0, pbData, I, tmp);
					I += tmp;
					M -= tmp;
				}
				M = pbData[0] << 24 | pbData[1] << 16 | pbData[2] << 8 | pbData[3];
				// Lengths above 65535 or below 1 are rejected before any buffer is sized from
				// them, so the kind byte is always present when it is read.
				if (M > 65535)
					return SBTSPCommon.__Global.SB_TSP_ERROR_DATA_TOO_LONG;
				if (M < 1)
					return SBTSPCommon.__Global.SB_TSP_ERROR_UNRECOGNIZED_FORMAT;
				SBUtils.__Global.SetLength(ref pbData, M);
				I = 0;
				for (int Left = M; Left > 0; )
                {
					SBUtils.__Global.SetLength(ref Request, M);
					RetCode = FSocket.Receive(ref Request, Left, SocketTimeout, ref tmp);
					if (RetCode != 0)
						return RetCode;
					if (tmp == 0)
						return SBTSPCommon.__Global.SB_TSP_ERROR_NO_REPLY;
					SBUtils.__Global.Move(Request, 0, pbData, I, tmp);
					I += tmp;
					Left -= tmp;
				}
				// The first body byte is the reply kind, and the remaining M - 1 bytes are the
				// payload.
				int Kind = pbData[0];
				Reply = SBUtils.__Global.CloneBuffer(pbData, 1, M - 1);
				switch (Kind)
                {
					case 5:
						RetCode = ProcessReply(Reply, out ServerResult, out FailureInfo, out ReplyCMS);
						// The nonce, imprint and certificate checks run only after the reply
						// parsed without error.
						if (RetCode == 0)
							RetCode = MatchTSPRequirements(HashedData);
						break;
					case 6:
						FErrorMessage = SBUtils.__Global.StringOfBytes(Reply);
						RetCode = SBTSPCommon.__Global.SB_TSP_ERROR_GENERAL_ERROR;
						break;
					default:
						RetCode = SBTSPCommon.__Global.SB_TSP_ERROR_UNSUPPORTED_REPLY;
						break;
				}
				return RetCode;
			}
            finally
            {
				Reply = null;
				Request = null;
				pbData = null;
			}
		}
		
		public TElSocket Socket
		{
			get { return FSocket; }
		}

		public String ErrorMessage
		{
			get { return FErrorMessage; }
		}
		
		public String Address
		{
			get{ return FAddress; }
			set{ FAddress = value; }
		}

		public int Port
		{
			get{ return FPort; }
			set{ FPort = value; }
		}

		public int SocketTimeout
		{
			get{ return FSocketTimeout; }
			set{ FSocketTimeout = value; }
		}
	} // class TElSocketTSPClient 
} // namespace SBSocketTSPClient
