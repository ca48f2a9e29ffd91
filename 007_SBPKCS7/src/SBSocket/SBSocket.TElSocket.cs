/*
 * Wraps a .NET TCP socket in a blocking API with explicit states, built on SocketAsyncEventArgs:
 * each connect, send or receive starts an async operation and then waits on a ManualResetEvent
 * that the shared static completion handler sets, with errors passed back through FLastSocketError
 * and rethrown as SocketException. Connect picks a direct connection, a SOCKS 4 or 5 handshake, or
 * an HTTP CONNECT tunnel. The proxy paths briefly point FRemoteAddress and FRemotePort at the
 * proxy, call AsyncConnect, restore the target, and then run their handshake through
 * SocksSendReceive. Bytes read past the end of a handshake reply are pushed into FBuffer with
 * ReturnData so the next Receive returns them first, and CanReceive can also fill FBuffer ahead of
 * Receive. Send and Receive can cap throughput per one-second window, sleeping in 100 ms steps
 * when the quota is used up.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using SBStringList;
using SBUtils;

namespace SBSocket
{
    /// <summary>
    /// FState tracks the life cycle: 0 when new or closed, 1 while Init is creating the socket, 2
    /// once Init succeeds and 4 after a successful connect. Send and Receive demand 4, while
    /// SetAddress, SetPort and AsyncConnect accept 0, 2 or 3.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElSocket : TSBControlBase
    {
        /// <summary>
        /// Null until Init creates it and null again after Close; AsyncConnect, CanReceive and the
        /// SL methods use it directly.
        /// </summary>
        protected System.Net.Sockets.Socket FSocket;
        protected int FLastAsyncError;
        /// <summary>
        /// Only 0 makes Init create an IPv4 TCP stream socket; SetSocketType lets it change only
        /// while FState is 0.
        /// </summary>
        protected int FSktType;
        protected bool FDisposed;
        protected int FState;
        /// <summary>
        /// Target host in the ASCII form stored by SetAddress; HTTPConnect and SocksConnect swap in
        /// the proxy host around AsyncConnect and then put it back.
        /// </summary>
        protected string FRemoteAddress;
        protected int FRemotePort;
        /// <summary>
        /// Bytes allowed per one-second window; 0 or less turns throttling off in Receive, Send,
        /// CanReceive and CanSend.
        /// </summary>
        protected int FIncomingSpeedLimit;
        protected int FOutgoingSpeedLimit;
        /// <summary>
        /// Throttling applies only when this is 1, the constructor's value; with any other value
        /// Send and Receive ignore the limits.
        /// </summary>
        protected int FBandwidthPolicy;
        /// <summary>
        /// Tick count at which the current one-second send window began; DoAfterConnect and Send
        /// restart it.
        /// </summary>
        protected int FblLastSentTime;
        protected int FblLastRecvTime;
        /// <summary>
        /// Bytes sent in the current window; Send adds each Sent count and clears it when a new
        /// window starts.
        /// </summary>
        protected int FblLastSentSize;
        protected int FblLastRecvSize;

        /// <summary>
        /// Carries connects as well as sends, so AsyncConnect puts the remote endpoint here;
        /// completions of both kinds signal FSendDoneFlag.
        /// </summary>
        protected System.Net.Sockets.SocketAsyncEventArgs FSocketSendArgs;
        protected System.Net.Sockets.SocketAsyncEventArgs FSocketRecvArgs;
        /// <summary>
        /// These flags are cleared by the completion callbacks or by the synchronous-completion
        /// branches; CanSend reports false while a connect or send is running, and a pending
        /// receive is awaited by SLPendingReceiveCleared and Close.
        /// </summary>
        protected bool FConnectInProgress;
        protected bool FSendInProgress;
        protected bool FRecvInProgress;
        /// <summary>
        /// Shared by connect and send completions; each waiter resets it after its wait.
        /// </summary>
        protected System.Threading.ManualResetEvent FSendDoneFlag;
        protected System.Threading.ManualResetEvent FRecvDoneFlag;
        /// <summary>
        /// Written by the completion callbacks on the completing thread, then read and zeroed by
        /// the waiting method, which rethrows it as a SocketException.
        /// </summary>
        protected int FLastSocketError;

        /// <summary>
        /// Read-ahead store: bytes FBufStart to FBufLen - 1 are unread, and Receive serves them
        /// before touching the socket. It starts at 16384 bytes, ReturnData resizes it to fit
        /// exactly, and CanReceive grows it back to 16384 when it is smaller.
        /// </summary>
        protected byte[] FBuffer;
        protected int FBufStart;
        protected int FBufLen;

        /// <summary>
        /// Set by Close when it runs in state 1 with no socket yet.
        /// </summary>
        protected bool CloseRequest;

        /// <summary>
        /// Values 1 and 0 pick the two greeting forms that SocksConnect sends in the SOCKS 5 path.
        /// </summary>
        protected int FSocksAuthentication;
        protected string FSocksPassword;
        protected int FSocksPort;
        protected string FSocksServer;
        protected string FSocksUserCode;
        /// <summary>
        /// 1 makes SocksConnect send SOCKS 5 requests (first byte 0x05); any other value sends the
        /// SOCKS 4 form (0x04).
        /// </summary>
        protected int FSocksVersion;
        /// <summary>
        /// UseSocks and UseWebTunneling exclude each other through their setters, and Connect
        /// checks SOCKS first.
        /// </summary>
        protected bool FUseSocks;
        protected bool FUseWebTunneling;
        protected string FWebTunnelAddress;
        protected int FWebTunnelAuthentication;
        protected string FWebTunnelPassword;
        protected int FWebTunnelPort;
        protected string FWebTunnelUserId;
        /// <summary>
        /// Each entry is sent as its own line in the CONNECT request.
        /// </summary>
        protected TElStringList FWebTunnelRequestHeaders;
        /// <summary>
        /// Filled by ParseProxyResponse from the first proxy reply that has a status code;
        /// HTTPConnect clears both at its start.
        /// </summary>
        protected TElStringList FWebTunnelResponseHeaders;
        protected string FWebTunnelResponseBody;

        /// <summary>
        /// First HTTP status code seen from the tunnel proxy during the current connect, or 0;
        /// Connect and AsyncConnect reset it.
        /// </summary>
        protected int FProxyResult;

        /// <summary>
        /// Joins the headers, each followed by CRLF. An empty list yields an empty string, so the
        /// CONNECT text then goes straight from the Host line to the closing blank line.
        /// </summary>
        protected string GetRequestHeaders()
        {
            string result = "";
            int I;
            for (I = 0; I <= (FWebTunnelRequestHeaders.Count - 1); I++)
                result = result + FWebTunnelRequestHeaders[I] + "\r\n";
            return result;
        }

        /// <summary>
        /// Starts fresh one-second bandwidth windows for both directions at connect time, so
        /// throttling counts only traffic on this connection.
        /// </summary>
        protected virtual void DoAfterConnect()
        {
            FblLastSentTime = SBUtils.__Global.GetTickCount();
            FblLastRecvTime = FblLastSentTime;
            FblLastSentSize = 0;
            FblLastRecvSize = 0;
        }

        /// <summary>
        /// Connects to the web-tunnel proxy, sends an HTTP CONNECT for the target
        /// FRemoteAddress:FRemotePort and checks the status line. It returns 0 when the tunnel is
        /// up, the AsyncConnect code when the proxy can't be reached, or 96269 when the exchange or
        /// reply fails; in that last case the socket is closed forcibly.
        /// </summary>
        protected int HTTPConnect(int Timeout, ref string NextHeader)
        {
            byte[] Buf = null, Out1 = null, Out2 = null;
            TElSocket _this = this;
            FWebTunnelResponseHeaders.Clear();
            FWebTunnelResponseBody = "";
            int Len;
            // The target is saved before the fields are pointed at the proxy, because AsyncConnect
            // always connects to FRemoteAddress and Port.
            string FinalAddress = FRemoteAddress;
            ushort FinalPort = (ushort)FRemotePort;
            FRemoteAddress = FWebTunnelAddress;
            FRemotePort = FWebTunnelPort;
            int ConnectResult = 0;
            int R;
            try
            {
                Len = 2048;
                R = _this.AsyncConnect(Timeout);
            }
            finally
            {
                // Restored even when AsyncConnect throws, so Address and Port keep showing the
                // final target.
                FRemoteAddress = FinalAddress;
                FRemotePort = FinalPort;
            }
            // Buf serves as both the request and the reply buffer, sized to the 2048-byte read
            // limit given to SocksSendReceive.
            SBUtils.__Global.SetLength(ref Buf, Len);
            try
            {
                if (FState == 4)
                    do
                    {
                        string ConnectText;
                        // Basic credentials are added only when authentication is on and both the
                        // user id and the password are non-empty; otherwise the request goes
                        // without Proxy-Authorization.
                        if ((FWebTunnelAuthentication != 0) && (!string.IsNullOrEmpty(FWebTunnelUserId)) && (!string.IsNullOrEmpty(FWebTunnelPassword)))
                        {
                            string Credentials = $"{FWebTunnelUserId}:{FWebTunnelPassword}";
                            // Base64Encode is first called with Len 0, and Out1 is sized to the
                            // Len it leaves; when that is positive, the call repeats to fill the
                            // resized array.
                            Len = 0;
                            SBEncoding.__Global.Base64Encode(Encoding.UTF8.GetBytes(Credentials), ref Out1, ref Len, false);
                            SBUtils.__Global.SetLength(ref Out1, Len);
                            if (Len > 0)
                            {
                                SBEncoding.__Global.Base64Encode(Encoding.UTF8.GetBytes(Credentials), ref Out1, ref Len, false);
                                SBUtils.__Global.SetLength(ref Out1, Len);
                            }
                            // Example: host h and port 443 give the lines CONNECT h:443 HTTP/1.1
                            // and Host: h:443, then the request headers, the Proxy-Authorization
                            // line and a blank line.
                            ConnectText = $"CONNECT {FinalAddress}:{FinalPort.ToString()} HTTP/1.1\r\nHost: {FinalAddress}:{FinalPort.ToString()}\r\n{_this.GetRequestHeaders()}Proxy-Authorization: Basic {Encoding.UTF8.GetString(Out1, 0, Out1.Length)}\r\n\r\n";
                        }
                        else
                            ConnectText = $"CONNECT {FinalAddress}:{FinalPort.ToString()} HTTP/1.1\r\nHost: {FinalAddress}:{FinalPort.ToString()}\r\n{_this.GetRequestHeaders()}\r\n";
                        var ConnectBytes = Encoding.UTF8.GetBytes(ConnectText);
                        int ConnectLength = (ConnectBytes != null) ? ConnectBytes.Length : 0;
                        SBUtils.__Global.Move(ConnectBytes, 0, Buf, 0, ConnectLength);
                        int ResLen1, ResLen2;
                        // NeedDoubleCRLF true keeps reading until the header block ends. The same
                        // Buf receives the reply, and SocksSendReceive zeroes it only after
                        // sending.
                        if (!_this.SocksSendReceive(Timeout, ref Buf, ConnectLength, out ResLen1, ref Buf, 2048, out ResLen2, true))
                            R = 96269;

                        // ResLen1 is the count of bytes sent. This test and the exchange result
                        // both lead to 96269, which leaves the loop before the status line is
                        // parsed.
                        if (ResLen1 < 12)
                            R = 96269;
                        if (R == 96269)
                            break;
                        int Version, Method, StatusCode;
                        Version = 0;
                        Method = 0;
                        StatusCode = 0;
                        try
                        {
                            // Fixed offsets read the status line. For HTTP/1.1 200 Connection
                            // established, byte 5 is 1, byte 7 is 1 and bytes 9 to 11 are 200,
                            // giving Version 1, Method 1 and StatusCode 200. A parse failure
                            // leaves that value and the later ones at 0 through the empty catch.
                            Version = int.Parse(Encoding.UTF8.GetString(Buf, 5, 1));
                            Method = int.Parse(Encoding.UTF8.GetString(Buf, 7, 1));
                            StatusCode = int.Parse(Encoding.UTF8.GetString(Buf, 9, 3));
                        }
                        catch
                        {
                        }

                        string Challenge = GetProxyChallenge(Buf);

                        // Only replies whose version reads 1.0 or 1.1 pass; any other version
                        // string fails the connect.
                        if ((Version == 1) && ((Method == 0) || (Method == 1)))
                            R = 0;
                        else
                            R = 96269;

                        if ((StatusCode / 100) == 2)
                            ConnectResult = 0;

                        // Only the first status code of a connect is kept, and only then are the
                        // headers and body parsed, with ResLen2 bounding the copy.
                        if ((FProxyResult == 0) && (StatusCode > 0))
                        {
                            FProxyResult = StatusCode;
                            ParseProxyResponse(Buf, ResLen2);
                        }
                        // A status outside 2xx fails the tunnel, and the read-ahead indices are
                        // cleared so no reply bytes remain for Receive.
                        if ((StatusCode / 100 != 2) && (ConnectResult == 0))
                        {
                            R = 96269;
                            FBufLen = 0;
                            FBufStart = 0;
                        }
                        if (R == 0)
                        {
                            Challenge = GetProxyChallenge(Buf);
                            SBUtils.__Global.SetLength(ref Out2, ResLen2);
                            SBUtils.__Global.Move(Buf, 0, Out2, 0, ResLen2);
                            // Anything the proxy sent after the blank line already belongs to the
                            // tunnelled stream, so it is pushed into FBuffer for the next Receive.
                            // Example: ResLen2 60 with CRLFCRLF at 40 hands bytes 44 to 59, 16
                            // bytes, to ReturnData. Both length tests require at least two bytes
                            // after the separator.
                            Len = SBUtils.__Global.SBPos(SBUtils.__Global.CRLFCRLFByteArray, Out2, 0);
                            if ((Len >= 0) && (Len < (ResLen2 - 5)))
                                _this.ReturnData(Buf, Len + 4, ResLen2 - (Len + 4));
                            else
                            {
                                // Falls back to a bare LFLF separator when no CRLFCRLF is found.
                                Len = SBUtils.__Global.SBPos(SBUtils.__Global.LFLFByteArray, Out2, 0);
                                if ((Len >= 0) && (Len < (ResLen2 - 3)))
                                    _this.ReturnData(Buf, Len + 2, ResLen2 - (Len + 2));
                            };
                        };
                    } while (ConnectResult != 0);
                return R;
            }
            finally
            {
                // Any failure after the proxy accepted the TCP connection closes it without a
                // shutdown, leaving FState 0.
                if ((FState == 4) && (R != 0))
                    _this.Close(true);
            }
        }

        /// <summary>
        /// Puts Data[Start .. Start + DataLen - 1] in front of the unread bytes of FBuffer, then
        /// sets FBufStart to 0 and FBufLen to the new length, so Receive and CanReceive treat it as
        /// buffered input. Example: with nothing unread and DataLen 16, FBuffer is set to length 16
        /// with those bytes, and FBufLen becomes 16.
        /// </summary>
        protected void ReturnData(byte[] Data, int Start, int DataLen)
        {
            SBUtils.__Global.SetLength(ref FBuffer, DataLen + (FBufLen - FBufStart));
            // The unread block moves up by DataLen before the new bytes are copied in at offset 0.
            SBUtils.__Global.Move(FBuffer, FBufStart, FBuffer, DataLen, FBufLen - FBufStart);
            SBUtils.__Global.Move(Data, Start, FBuffer, 0, DataLen);
            FBufStart = 0;
            TElSocket _this = this;
            byte[] b = FBuffer;
            _this.FBufLen = (b != null) ? b.Length : 0;
        }

        /// <summary>
        /// Connects to the SOCKS server, then negotiates a connection to the target in
        /// FRemoteAddress and FRemotePort, using the SOCKS 5 or SOCKS 4 message form according to
        /// FSocksVersion. It returns 0 on success, the AsyncConnect code when the server can't be
        /// reached, 96264 when an exchange fails, or the SOCKS 5 reply code. A non-zero result with
        /// a live connection closes the socket with a graceful shutdown.
        /// </summary>
        protected int SocksConnect(int Timeout)
        {
            TElSocket _this = this;
            byte[] SocketBuffer = { };
            int Res;

            try
            {
                // The host name bytes are taken before the fields are swapped, for the domain-name
                // form of the request.
                byte[] RemoteVector = Encoding.UTF8.GetBytes(FRemoteAddress);
                string RemoteAddr = FRemoteAddress;
                ushort RemotePortI = (ushort)FRemotePort;
                FRemoteAddress = FSocksServer;
                FRemotePort = FSocksPort;
                try
                {
                    Res = _this.AsyncConnect(Timeout);
                }
                finally
                {
                    FRemoteAddress = RemoteAddr;
                    FRemotePort = RemotePortI;
                }
                IPAddress RemoteIP = null;
                // State 4 means AsyncConnect reached the SOCKS server. Res then starts as 96264,
                // so every early return reports a failed exchange.
                if (_this.State == 4)
                {
                    Res = 96264;
                    int Sz = 1024;
                    SBUtils.__Global.SetLength(ref SocketBuffer, Sz);
                    try
                    {
                        int Received, DataLen, Len, ReplyLen;
                        if (FSocksVersion == 1)
                        {
                            DataLen = 4;
                            // The greeting uses a 4-byte form when FSocksAuthentication is 1 and a
                            // 3-byte form when it is 0. Any other value sends the first four bytes
                            // of the buffer as they stand.
                            if (FSocksAuthentication == 1)
                                SBUtils.__Global.PlaceIntToByteArray(ref SocketBuffer, 0, 0x2000205u);
                            else if (FSocksAuthentication == 0)
                            {
                                SBUtils.__Global.PlaceIntToByteArray(ref SocketBuffer, 0, 0x105u);
                                DataLen = 3;
                            };
                            if (!_this.SocksSendReceive(Timeout, ref SocketBuffer, DataLen, out Received, ref SocketBuffer, 1024, out Received, false))
                                return Res;
                            // A reply of 0x05 0xFF means the server accepted none of the offered
                            // methods.
                            if ((SocketBuffer[0] == 0x05) && (SocketBuffer[1] == 0xFF))
                                return Res;
                            // Method 0x02 asks for a user name and password. The sub-request is
                            // 0x01, the name length and bytes, then the password length and bytes.
                            // Example: user ab and password xyz give 01 02 a b 03 x y z, with
                            // DataLen 3 + 2 + 3 = 8.
                            if ((SocketBuffer[0] == 0x05) && (SocketBuffer[1] == 0x02))
                            {
                                // Lengths are counted in characters, and Move copies that many of
                                // the UTF-8 bytes.
                                Len = string.IsNullOrEmpty(FSocksUserCode) ? 0 : FSocksUserCode.Length;
                                SocketBuffer[0] = 0x01;
                                SocketBuffer[1] = (byte)Len;
                                if (Len > 0)
                                    SBUtils.__Global.Move((Encoding.UTF8.GetBytes(FSocksUserCode)), 0, SocketBuffer, 2, Len);
                                if (string.IsNullOrEmpty(FSocksPassword))
                                    DataLen = 0;
                                else
                                    DataLen = FSocksPassword.Length;
                                SocketBuffer[0 + Len + 2] = (byte)DataLen;
                                if (DataLen > 0)
                                    SBUtils.__Global.Move((Encoding.UTF8.GetBytes(FSocksPassword)), 0, SocketBuffer, 0 + Len + 3, DataLen);
                                DataLen = DataLen + Len + 3;
                                if (!_this.SocksSendReceive(Timeout, ref SocketBuffer, DataLen, out Received, ref SocketBuffer, 1024, out Received, false))
                                    return Res;
                                // A non-zero status byte in the sub-negotiation reply fails the
                                // connect.
                                if (SocketBuffer[1] != 0x00)
                                    return Res;
                            };
                            // The CONNECT request is 05 01 00, an address type, the address and a
                            // two-byte port; DataLen counts the bytes before the port.
                            DataLen = 8;
                            RemoteIP = null;
                            try
                            {
                                // An address that parses goes as type 0x01 with four bytes;
                                // anything else goes as type 0x03 with a length byte and the name.
                                RemoteIP = IPAddress.Parse(RemoteAddr);
                            }
                            catch (FormatException)
                            {
                            };
                            if (RemoteIP == null)
                            {
                                Len = (RemoteVector != null) ? RemoteVector.Length : 0;
                                SBUtils.__Global.Move(RemoteVector, 0, SocketBuffer, 5, Len);
                                SocketBuffer[4] = (byte)Len;
                                SocketBuffer[2] = 0x00;
                                SocketBuffer[3] = 0x03;
                                // Example: an 11-byte name gives DataLen 16, and the port brings
                                // it to 18.
                                DataLen = 5 + Len;
                            }
                            else
                            {
                                // DataLen stays 8: four header bytes and four address bytes.
                                SBUtils.__Global.PlaceIntToByteArray(ref SocketBuffer, 4, (uint)RemoteIP.Address);
                                SocketBuffer[2] = 0x00;
                                SocketBuffer[3] = 0x01;
                            };
                            SocketBuffer[0] = 0x05;
                            SocketBuffer[1] = 0x01;

                            // The port is written high byte first; for example, 443 gives 0x01
                            // 0xBB.
                            SocketBuffer[0 + DataLen] = (byte)((RemotePortI >> 8) & 0xff);
                            SocketBuffer[0 + DataLen + 1] = (byte)(RemotePortI & 0xff);
                            DataLen += 2;

                            if (!_this.SocksSendReceive(Timeout, ref SocketBuffer, DataLen, out Received, ref SocketBuffer, 1024, out Received, false))
                                return Res;

                            // The second reply byte becomes the result, so only a status of 0
                            // counts as success.
                            Res = SocketBuffer[1];
                            // The reply length depends on its address type: 10 for IPv4, 4 + 1 +
                            // name length + 2 for a name, and 22 for IPv6. Example: a 9-byte name
                            // gives 16; if 20 bytes were received, the 4 extra bytes go to FBuffer
                            // through ReturnData.
                            switch (SocketBuffer[3])
                            {
                                case 0x01:
                                    {
                                        ReplyLen = 10;
                                    }
                                    break;
                                case 0x03:
                                    {
                                        ReplyLen = 4 + (1 + SocketBuffer[4]) + 2;
                                    }
                                    break;
                                case 0x04:
                                    {
                                        ReplyLen = 22;
                                    }
                                    break;
                                default:
                                    ReplyLen = -1;
                                    break;
                            };
                            // An unknown address type returns the status byte without pushing back
                            // any data.
                            if (ReplyLen == -1)
                                return Res;
                            if (ReplyLen < Received)
                                _this.ReturnData(SocketBuffer, ReplyLen, Received - ReplyLen);
                        }
                        else
                        {
                            // SOCKS 4 request: 04 01, the port high byte first, four address bytes
                            // at 4 to 7, then the user id and a terminating zero. Example: user ab
                            // gives DataLen 2 + 8 + 1 = 11, with byte 10 set to 0.
                            SocketBuffer[0] = 0x04;
                            SocketBuffer[1] = 0x01;
                            SocketBuffer[2] = (byte)(RemotePortI >> 8 & 0xFF);
                            SocketBuffer[3] = (byte)(RemotePortI & 0xFF);

                            Len = string.IsNullOrEmpty(FSocksUserCode) ? 0 : FSocksUserCode.Length;
                            if (Len > 0)
                                SBUtils.__Global.Move(Encoding.UTF8.GetBytes(FSocksUserCode), 0, SocketBuffer, 8, Len);
                            DataLen = Len + 8 + 1;
                            SocketBuffer[0 + DataLen - 1] = 0x00;

                            RemoteIP = null;
                            try
                            {
                                RemoteIP = IPAddress.Parse(RemoteAddr);
                            }
                            catch (FormatException)
                            {
                            };
                            // For a name that doesn't parse, a fixed value goes into bytes 4 to 7,
                            // and the name follows the user id with its own terminating zero. A
                            // 9-byte name after an 11-byte prefix gives DataLen 21.
                            if (RemoteIP == null)
                            {
                                Len = (RemoteVector != null) ? RemoteVector.Length : 0;
                                SBUtils.__Global.PlaceIntToByteArray(ref SocketBuffer, 4, 0xff000000);
                                SBUtils.__Global.Move(RemoteVector, 0, SocketBuffer, 0 + DataLen, Len);
                                DataLen += Len + 1;
                                SocketBuffer[0 + DataLen - 1] = 0x00;
                            }
                            else
                            {
                                SBUtils.__Global.PlaceIntToByteArray(ref SocketBuffer, 4, (uint)RemoteIP.Address);
                            };

                            if (!_this.SocksSendReceive(Timeout, ref SocketBuffer, DataLen, out Received, ref SocketBuffer, 1024, out Received, false))
                                return Res;

                            // Only reply code 90 counts as granted, and this is the only place Res
                            // becomes 0 in this path.
                            if (SocketBuffer[1] == 90)
                                Res = 0;
                            else
                                return Res;

                            // The SOCKS 4 reply is 8 bytes; anything past that is pushed back for
                            // Receive.
                            if ((Res == 0) && (Received > 8))
                                _this.ReturnData(SocketBuffer, 8, Received - 8);
                        };
                    }
                    finally
                    {
                        // Failures after the server connection was made close it with a graceful
                        // shutdown.
                        if ((Res != 0) && (_this.State == 4))
                            _this.Close(false);
                    }
                };
            }
            finally
            {
                try
                {
                    SocketBuffer = null;
                }
                catch
                {
                }
            }
            return Res;
        }

        /// <summary>
        /// Creates the socket, the two SocketAsyncEventArgs and the two events when in state 0
        /// without a socket. FState is 1 during creation and 2 on success, and a call in state 2
        /// only clears the read-ahead indices. Creation failures are stored in LastNetError and
        /// returned with FState back at 0; any state other than 0 or 2 throws.
        /// </summary>
        protected int Init()
        {
            TElSocket _this = this;
            int Result;
            if ((FState != 0) &&
                (FState != 2))
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", 
                                                         new object[] { _this.State, "Init" }), 
                                        96258, 0);
            }
            FBufStart = 0;
            FBufLen = 0;
            if (FState == 0)
            {
                FState = 1;
                if (FSocket == null)
                {
                    Result = 0;
                    try
                    {
                        // For other socket types nothing is created, and Result stays 0.
                        if (FSktType == 0)
                        {
                            FSocket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, ProtocolType.Tcp);
                            FSocketSendArgs = new System.Net.Sockets.SocketAsyncEventArgs();
                            FSocketRecvArgs = new System.Net.Sockets.SocketAsyncEventArgs();
                            FSendDoneFlag = new System.Threading.ManualResetEvent(false);
                            FRecvDoneFlag = new System.Threading.ManualResetEvent(false);
                        }
                    }
                    catch (SocketException Err)
                    {
                        __Global.LastNetError = Err.ErrorCode;
                        Result = __Global.LastNetError;
                        FState = 0;
                    }
                    catch (Exception)
                    {
                        __Global.LastNetError = -1;
                        Result = -1;
                        FState = 0;
                    }
                }
                else
                    Result = 0;
            }
            else
                Result = 0;
            if (Result == 0)
                FState = 2;
            return Result;
        }


        /// <summary>
        /// Sends sendBuf once, then reads into readBuf until data arrives or, with NeedDoubleCRLF,
        /// until a blank line ends the HTTP headers. Returns false on timeout, on an error code from
        /// Send or Receive, or when the peer closes. The whole exchange shares one Timeout budget
        /// measured from StartTime.
        /// </summary>
        protected bool SocksSendReceive(int Timeout,
                                        ref byte[] sendBuf,
                                        int sendBufSize,
                                        out int wasSent,
                                        ref byte[] readBuf,
                                        int readBufSize,
                                        out int wasRead,
                                        [System.Runtime.InteropServices.OptionalAttribute, 
                                         System.Runtime.InteropServices.DefaultParameterValue(false)]
                                        bool NeedDoubleCRLF)
        {
            int i = 0;
            byte[] Pack = null;
            TElSocket _this = this;
            int op, rp;
            uint StartTime = (uint)SBUtils.__Global.GetTickCount();
            wasSent = 0;
            wasRead = 0;

            try
            {
                uint C;
                C = SBUtils.__Global.TickDiff(StartTime, (uint)SBUtils.__Global.GetTickCount());
                if ((Timeout > 0) && (C >= Timeout))
                    return false;
                // Timeout 0 means no limit: rp and op are then 0, which SLSend and SLReceive treat
                // as an unlimited wait. Otherwise each step gets what remains; for example,
                // Timeout 5000 with 1200 ms gone gives 3800.
                if (Timeout == 0)
                    rp = 0;
                else
                    rp = (int)(Timeout - C);
                // A non-zero return from Send is an error code. A short send is not retried; only
                // wasSent reports it.
                if (0 != _this.Send(sendBuf, 0, sendBufSize, rp, ref wasSent))
                    return false;

                int q = 0;
                // readBuf is zeroed after the send because callers pass the same array as sendBuf;
                // clearing it earlier would erase the request.
                SBUtils.__Global.FillChar(readBuf, readBufSize, (byte)0, 0);
                wasRead = 0;

                while (true)
                {
                    uint Elapsed;
                    Elapsed = (uint)SBUtils.__Global.GetTickCount() - StartTime;
                    if ((Timeout > 0) && (Elapsed >= Timeout))
                        return false;
                    if (Timeout == 0)
                        op = 0;
                    else
                        op = (int)(Timeout - Elapsed);
                    // Pack is sized to the space still left in readBuf, so the total read never
                    // exceeds the original readBufSize.
                    SBUtils.__Global.SetLength(ref Pack, readBufSize);
                    if (0 != _this.Receive(ref Pack, readBufSize, op, ref i))
                        return false;
                    // Zero bytes means the peer closed before a complete reply arrived.
                    if (i == 0)
                        return false;
                    SBUtils.__Global.Move(Pack, 0, readBuf, q, i);
                    q = q + i;
                    wasRead = wasRead + i;
                    readBufSize = readBufSize - i;
                    // Without NeedDoubleCRLF, the first chunk of data is enough. With it, the
                    // whole buffer is rescanned after each chunk for CRLFCRLF and then LFLF; for
                    // example, wasRead 20 tests CRLFCRLF at offsets 0 to 16 and LFLF at 0 to 18.
                    if (NeedDoubleCRLF)
                    {
                        int LastCRLF = wasRead - 4;
                        int PosCRLF = 0;
                        if (PosCRLF <= LastCRLF)
                        {
                            LastCRLF = LastCRLF + 1;
                            do
                            {
                                if (SBUtils.__Global.CompareMem(readBuf, PosCRLF, 
                                                            DoubleCRLFBytes, 0, 
                                                            (DoubleCRLFBytes == null) ? 0 : DoubleCRLFBytes.Length))
                                    return true;
                                PosCRLF++;
                            } while (PosCRLF != LastCRLF);
                        }

                        int LastLF = wasRead - 2;
                        int PosLF = 0;
                        if (PosLF <= LastLF)
                        {
                            LastLF = LastLF + 1;
                            do
                            {
                                if (SBUtils.__Global.CompareMem(readBuf, PosLF, 
                                                            DoubleLFBytes, 0, 
                                                            (DoubleLFBytes == null) ? 0 : DoubleLFBytes.Length))
                                    return true;
                                PosLF++;
                            } while (PosLF != LastLF);
                        }
                    }
                    else
                        return true;
                };
            }
            finally
            {
                Pack = null;
            };
        }

        /// <summary>
        /// One static handler serves both args objects. It dispatches on LastOperation to the
        /// socket stored in UserToken, which AsyncConnect sets before the first operation; other
        /// operation kinds are ignored.
        /// </summary>
        protected static void SocketArgs_Completed(object Sender, System.Net.Sockets.SocketAsyncEventArgs e)
        {
            switch (e.LastOperation)
            {
                case SocketAsyncOperation.Connect:
                    (e.UserToken as TElSocket).SLProcessConnect(e);
                    break;
                case SocketAsyncOperation.Receive:
                    (e.UserToken as TElSocket).SLProcessReceive(e);
                    break;
                case SocketAsyncOperation.Send:
                    (e.UserToken as TElSocket).SLProcessSend(e);
                    break;
            };
        }

        /// <summary>
        /// Connects run on FSocketSendArgs, so their completion sets FSendDoneFlag. The error is
        /// recorded before the flag is set so the waiter sees it.
        /// </summary>
        protected void SLProcessConnect(System.Net.Sockets.SocketAsyncEventArgs e)
        {
            FConnectInProgress = false;
            if (e.SocketError != SocketError.Success)
                (e.UserToken as TElSocket).FLastSocketError = (int)e.SocketError;
            FSendDoneFlag.Set();
        }

        /// <summary>
        /// Leaves FRecvInProgress set; SLReceive, CanReceive, SLPendingReceiveCleared or Close
        /// clears it after the flag fires.
        /// </summary>
        protected void SLProcessReceive(System.Net.Sockets.SocketAsyncEventArgs e)
        {
            if (e.SocketError != SocketError.Success)
                (e.UserToken as TElSocket).FLastSocketError = (int) e.SocketError;
            FRecvDoneFlag.Set();
        }

        /// <summary>
        /// Clears FSendInProgress even when SLSend has already stopped waiting, which is what lets
        /// CanSend return true again.
        /// </summary>
        protected void SLProcessSend(System.Net.Sockets.SocketAsyncEventArgs e)
        {
            FSendInProgress = false;
            if (e.SocketError != SocketError.Success)
                (e.UserToken as TElSocket).FLastSocketError = (int)e.SocketError;
            FSendDoneFlag.Set();
        }

        /// <summary>
        /// Sends one chunk through FSocketSendArgs and returns the bytes transferred, throwing
        /// SocketException on an error or when Timeout (milliseconds, 0 for no limit) passes.
        /// SendAsync returning true means the result arrives through SLProcessSend; false means the
        /// send already finished and its result is read from the args.
        /// </summary>
        protected int SLSend(byte[] Data, int Start, int ToSend, int Timeout)
        {
            int Result;
            FSocketSendArgs.SetBuffer(Data, Start, ToSend);
            FSendInProgress = true;
            if (FSocket.SendAsync(FSocketSendArgs))
            {
                bool waitRes;
                if (Timeout == 0)
                    waitRes = FSendDoneFlag.WaitOne();
                else
                    waitRes = FSendDoneFlag.WaitOne(Timeout);
                // Reset right after the wait so the next connect or send starts from an
                // unsignalled flag. On timeout the send stays pending, and FSendInProgress stays
                // true until the callback runs.
                FSendDoneFlag.Reset();

                if (!waitRes)
                    throw new SocketException((int)SocketError.TimedOut);

                if (FLastSocketError != 0)
                {
                    int CurLastError = FLastSocketError;
                    FLastSocketError = 0;
                    throw new SocketException(CurLastError);
                }

                Result = (int)FSocketSendArgs.BytesTransferred;
            }
            else
            {
                FSendInProgress = false;
                if (FSocketSendArgs.SocketError != SocketError.Success)
                    throw new SocketException((int)FSocketSendArgs.SocketError);
                else
                    Result = (int)FSocketSendArgs.BytesTransferred;
            }
            return Result;
        }

        /// <summary>
        /// Receives up to ToReceive bytes into Data at offset 0, with the same wait and error rules
        /// as SLSend but on FRecvDoneFlag, which is reset before starting. On timeout it throws
        /// with FRecvInProgress still true and Data still attached to the pending receive.
        /// </summary>
        protected int SLReceive(byte[] Data, int ToReceive, int Timeout)
        {
            int Result;
            FSocketRecvArgs.SetBuffer(Data, 0, ToReceive);
            FRecvInProgress = true;
            FRecvDoneFlag.Reset();
            if (FSocket.ReceiveAsync(FSocketRecvArgs))
            {
                bool waitRes;
                if (Timeout == 0)
                    waitRes = FRecvDoneFlag.WaitOne();
                else
                    waitRes = FRecvDoneFlag.WaitOne(Timeout);

                if (!waitRes)
                    throw new SocketException((int)SocketError.TimedOut);

                FRecvInProgress = false;
                FRecvDoneFlag.Reset();

                if (FLastSocketError != 0)
                {
                    int CurLastError = FLastSocketError;
                    FLastSocketError = 0;
                    throw new SocketException(CurLastError);
                }

                Result = (int)FSocketRecvArgs.BytesTransferred;
            }
            else
            {
                FRecvInProgress = false;
                if (FSocketRecvArgs.SocketError != SocketError.Success)
                    throw new SocketException((int)(FSocketRecvArgs.SocketError));
                else
                    Result = (int)FSocketRecvArgs.BytesTransferred;
            }
            return Result;
        }

        /// <summary>
        /// Returns true when no receive is pending, or when the pending one finishes within
        /// WaitTime (-1 for no limit); false leaves it pending. On completion it rethrows a stored
        /// error and takes the elapsed time off WaitTime, floored at 0. When the receive was
        /// filling FBuffer, as CanReceive starts it, its byte count becomes FBufLen. Example:
        /// WaitTime 500 and a 120 ms wait leave 380.
        /// </summary>
        protected bool SLPendingReceiveCleared(ref int WaitTime)
        {
            bool R;
            int StartTime;

            if (FRecvInProgress)
            {
                StartTime = SBUtils.__Global.GetTickCount();
                if (WaitTime == -1)
                    R = FRecvDoneFlag.WaitOne();
                else
                    R = FRecvDoneFlag.WaitOne(WaitTime);

                if (R)
                {
                    FRecvInProgress = false;
                    FRecvDoneFlag.Reset();

                    if (FLastSocketError != 0)
                    {
                        int CurLastError = FLastSocketError;
                        FLastSocketError = 0;
                        throw new System.Net.Sockets.SocketException(CurLastError);
                    }

                    WaitTime = WaitTime - (int)SBUtils.__Global.TickDiff((uint)StartTime, (uint)SBUtils.__Global.GetTickCount());
                    if (WaitTime < 0)
                        WaitTime = 0;
                    if (FSocketRecvArgs.Buffer == FBuffer)
                        FBufLen = FSocketRecvArgs.BytesTransferred;
                }
            }
            else
                R = true;
            return R;
        }

        /// <summary>
        /// Allowed only in states 0, 2 and 3. It stores the result of SBPunycode ToASCII, which
        /// GetAddress turns back with ToUnicode, so AsyncConnect's DnsEndPoint gets the converted
        /// form.
        /// </summary>
        protected void SetAddress(string Value)
        {
            TElSocket _this = this;
            int St = FState;
            if (!((St == 0) || (St == 2) || (St == 3)))
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", new object[] {_this.State, "SetAddress"}), 
                                         96258, 0);
            }
            
            FRemoteAddress = SBPunycode.__Global.ToASCII(Value);
        }

        protected string GetAddress() => 
            SBPunycode.__Global.ToUnicode(FRemoteAddress);

        /// <summary>
        /// Copies the entries of Value into the existing list through Assign, so the list object
        /// the getter hands out stays the same.
        /// </summary>
        protected void SetWebTunnelRequestHeaders(SBStringList.TElStringList Value) => 
            FWebTunnelRequestHeaders.Assign(Value);

        /// <summary>
        /// Stored in the same converted form as Address, but without any state check.
        /// </summary>
        protected void SetWebTunnelAddress(string Value) =>
            FWebTunnelAddress = SBPunycode.__Global.ToASCII(Value);

        protected string GetWebTunnelAddress() =>
            SBPunycode.__Global.ToUnicode(FWebTunnelAddress);

        /// <summary>
        /// Same state rule as SetAddress. The value is stored as given, and the proxy paths cast it
        /// to ushort.
        /// </summary>
        protected void SetPort(int Value)
        {            
            TElSocket _this = this;            
            int St = FState;
            if (!((St == 0) || (St == 2) || (St == 3)))
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", new object[] 
                { _this.State, "SetPort" }), 96258, 0);
            }
            FRemotePort = Value;
        }

        /// <summary>
        /// Turning SOCKS on turns web tunnelling off; turning it off leaves tunnelling as it was.
        /// </summary>
        protected void SetUseSocks(bool Value)
        {
            TElSocket _this = this;
            FUseSocks = Value;
            if (Value)
                _this.FUseWebTunneling = false;
        }


        protected void SetUseWebTunneling(bool Value)
        {
            TElSocket _this = this;
            FUseWebTunneling = Value;
            if (Value)
                _this.FUseSocks = false;
        }

        /// <summary>
        /// Setting the current value again does nothing in any state; a different value is refused
        /// unless FState is 0.
        /// </summary>
        protected void SetSocketType(int Value)
        {            
            TElSocket _this = this;
            if (FSktType != Value)
            {
                if (FState != 0)
                {
                    throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", new object[] 
                    { _this.State.ToString(), "SetSocketType" }), 96258, 0);
                }
                FSktType = Value;
            }
        }

        /// <summary>
        /// Reads the endpoint from the native socket, so it needs FSocket set and an IP endpoint;
        /// the result is the numeric address, not the name given to Address.
        /// </summary>
        protected string GetRemoteAddress() => 
            ((FSocket.RemoteEndPoint) as System.Net.IPEndPoint).Address.ToString();

        /// <summary>
        /// FDisposed lets the body run only once. On explicit disposal it closes with a graceful
        /// shutdown and frees the request-header list, and base.Dispose runs in every case from the
        /// finally block.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            TElSocket _this = this;
            if (!FDisposed)
                try
                {
                    if (Disposing)
                    {
                        if (_this != null)
                        {
                            _this.Close(false);

                            System.Object HeadersObj = FWebTunnelRequestHeaders;
                            SBUtils.__Global.FreeAndNil(ref HeadersObj);
                            FWebTunnelRequestHeaders = HeadersObj as SBStringList.TElStringList;
                        }
                        GC.SuppressFinalize(this);
                    }
                    FDisposed = true;
                }
                finally
                {
                    base.Dispose(Disposing);
                }
        }

        /// <summary>
        /// Defaults: no socket, state 0, a 16384-byte read-ahead buffer, the SOCKS 5 form (version
        /// 1), throttling policy 1 with no limits set, and one default request header line for
        /// tunnel requests.
        /// </summary>
        public TElSocket()
        {
            FSocket = null;
            FSktType = 0;
            FState = 0;
            SBUtils.__Global.SetLength(ref FBuffer, 16384);
            FSocksVersion = 1;
            FProxyResult = 0;
            FLastSocketError = 0;
            FBandwidthPolicy = 1;
            FWebTunnelRequestHeaders = new SBStringList.TElStringList();
            FWebTunnelRequestHeaders.Add("User-agent: ZalreNo");
            FWebTunnelResponseHeaders = new SBStringList.TElStringList();
            FWebTunnelResponseBody = "";
        }

        /// <summary>
        /// A non-forced close shuts down both directions first, ignoring errors. FSocket is set to
        /// null before Close so other members see no socket. A pending receive is then waited for
        /// without limit, since closing the socket completes it, and its error is discarded by
        /// zeroing FLastSocketError.
        /// </summary>
        public void Close(bool Forced)
        {
            if (FSocket != null)
            {
                FBufStart = 0;
                FBufLen = 0;
                if (!Forced)
                {
                    try
                    {
                        FSocket.Shutdown(SocketShutdown.Both);
                    }
                    catch { };
                };

                System.Net.Sockets.Socket OldSocket = FSocket;
                FSocket = null;
                OldSocket.Close();
                if (FRecvInProgress)
                {
                    FRecvDoneFlag.WaitOne();
                    FRecvDoneFlag.Reset();
                    FRecvInProgress = false;
                }
                FLastSocketError = 0;
                FState = 0;
            }
            else
            {
                // Without a socket, only state 1 is reset, with CloseRequest set.
                if (FState == 1)
                {
                    CloseRequest = true;
                    FState = 0;
                };
            };
        }

        /// <summary>
        /// Connects FSocket to FRemoteAddress and Port, creating the socket through Init when there
        /// is none. It returns 0 and sets FState to 4 on success, otherwise the SocketException
        /// code or -1, also stored in LastNetError. Timeout is in milliseconds, 0 for no limit; on
        /// timeout the connect is cancelled before the error is reported.
        /// </summary>
        public int AsyncConnect(int Timeout)
        {
            FProxyResult = 0;
            if ((FState != 0) &&
                (FState != 2) && 
                (FState != 3))
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", new object[] 
                { State, "AsyncConnect" }), 96258, 0);
            }

            if (FSocket == null)
            {
                // Goes through the SocketType setter, which throws unless FState is 0 or FSktType
                // is already 0.
                SocketType = 0;

                if (Init() != 0)
                    throw new EElSocketError("Not a socket", 96259, 0);
            }

            // Any earlier subscription is removed first, so repeated connects on the same args
            // objects keep a single handler and each completion callback runs once.
            FSocketSendArgs.Completed -= new EventHandler<SocketAsyncEventArgs>(SocketArgs_Completed);
            FSocketRecvArgs.Completed -= new EventHandler<SocketAsyncEventArgs>(SocketArgs_Completed);
            FSocketSendArgs.Completed += new EventHandler<SocketAsyncEventArgs>(SocketArgs_Completed);
            FSocketRecvArgs.Completed += new EventHandler<SocketAsyncEventArgs>(SocketArgs_Completed);
            // DnsEndPoint lets ConnectAsync accept a host name as well as a literal address.
            FSocketSendArgs.RemoteEndPoint = new DnsEndPoint(FRemoteAddress, Port);
            // The static handler finds this object through UserToken.
            FSocketSendArgs.UserToken = this;
            FSocketRecvArgs.UserToken = this;

            int C;
            try
            {
                FConnectInProgress = true;
                if (FSocket.ConnectAsync(FSocketSendArgs))
                {
                    bool waitRes;
                    if (Timeout == 0)
                        waitRes = FSendDoneFlag.WaitOne();
                    else
                        waitRes = FSendDoneFlag.WaitOne(Timeout);
                    FSendDoneFlag.Reset();

                    FConnectInProgress = false;

                    if (!waitRes)
                    {
                        Socket.CancelConnectAsync(FSocketSendArgs);
                        throw new SocketException((int)SocketError.TimedOut);
                    }

                    if (FLastSocketError != 0)
                    {
                        int CurLastError = FLastSocketError;
                        FLastSocketError = 0;
                        throw new SocketException(CurLastError);
                    }
                }
                else
                {
                    FConnectInProgress = false;
                    if (FSocketSendArgs.SocketError != SocketError.Success)
                        throw new SocketException((int) FSocketSendArgs.SocketError);
                };

                C = 0;
            }
            catch (SocketException Err)
            {
                __Global.LastNetError = Err.ErrorCode;
                C = __Global.LastNetError;
            }
            catch (Exception)
            {
                __Global.LastNetError = -1;
                C = -1;
            }
            if (C == 0)
                FState = 4;

            // Bandwidth windows restart only on a successful connect.
            if (FState == 4)
                DoAfterConnect();

            return C;
        }

        public static void FinalizeWinSock() { }

        public static void InitializeWinSock() { }

        /// <summary>
        /// Returns up to DataLen bytes in Data with their count in Received, and 0 or a network
        /// error code as the result. Buffered bytes are served first. Otherwise one read is made:
        /// straight into Data when the allowed size exceeds FBuffer, else into FBuffer followed by
        /// a recursive call that copies from it. Received 0 with result 0 means the peer closed.
        /// </summary>
        public int Receive(ref byte[] Data, int DataLen, int Timeout, ref int Received)
        {
            TElSocket _this = this;

            if (_this.State != 4)
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", new object[] { _this.State, "Receive" }),
                                         96258, 0);
            }
            int rp;
            int op;
            int Sp;
            // Timeout 0 becomes -1 for SLPendingReceiveCleared, which then waits without limit. A
            // pending receive that doesn't end in time throws instead of returning a code.
            if (Timeout == 0)
                rp = -1;
            else
                rp = Timeout;
            if ((FBufLen <= FBufStart) && (!_this.SLPendingReceiveCleared(ref rp)))
                throw new SocketException((int)SocketError.TimedOut);
            
            if (FBufLen > FBufStart)
            {
                op = 0;
                // Example: FBufStart 10, FBufLen 100 and DataLen 30 copy bytes 10 to 39 and leave
                // FBufStart at 40. Asking for 90 or more empties the buffer and resets both
                // indices.
                if ((FBufLen - FBufStart) > (uint)DataLen)
                    Received = DataLen;
                else
                    Received = (FBufLen - FBufStart);
                SBUtils.__Global.Move(FBuffer, FBufStart, Data, 0, Received);
                if (Received < (FBufLen - FBufStart))
                    FBufStart = FBufStart + Received;
                else
                {
                    FBufStart = 0;
                    FBufLen = 0;
                };
            }
            else
            {
                // After 1000 ms a new window starts with the full limit. Within a window the
                // allowance is the limit minus bytes already read, and at 0 the loop sleeps 100 ms
                // and checks again. Example: limit 1000, 800 already read and DataLen 500 give Sp
                // 200.
                if (FIncomingSpeedLimit > 0)
                {
                    if (FBandwidthPolicy == 1)
                    {
                        int tc;
                        Sp = 0;
                        tc = SBUtils.__Global.GetTickCount();
                        do
                        {
                            if (SBUtils.__Global.TickDiff((uint)FblLastRecvTime, (uint)tc) >= 1000)
                            {
                                FblLastRecvSize = 0;
                                Sp = (int)SBUtils.__Global.Min((long)DataLen, (long)FIncomingSpeedLimit);
                                FblLastRecvTime = tc;
                                break;
                            }
                            else
                                Sp = (int)SBUtils.__Global.Min((long)DataLen, (long)(FIncomingSpeedLimit - FblLastRecvSize));
                            if (Sp <= 0)
                            {
                                System.Threading.Thread.Sleep(100);
                                tc = SBUtils.__Global.GetTickCount();
                            }
                            else
                                break;
                        }
                        while (true);
                    }
                    else
                        Sp = DataLen;
                }
                else
                    Sp = DataLen;
                try
                {
                    // A request bigger than FBuffer reads straight into Data. Otherwise the socket
                    // fills FBuffer, using its whole length when there is no limit, and the
                    // recursive call copies at most DataLen of it.
                    if (Sp > ((FBuffer != null) ? FBuffer.Length : 0))
                    {
                        op = _this.SLReceive(Data, Sp, Timeout);
                        FblLastRecvSize = FblLastRecvSize + op;
                    }
                    else
                    {
                        if (FIncomingSpeedLimit == 0)
                            Sp = (FBuffer != null) ? FBuffer.Length : 0;
                        op = _this.SLReceive(FBuffer, Sp, Timeout);
                        FblLastRecvSize = FblLastRecvSize + op;
                        FBufLen = op;
                        // The recursive call takes the buffered branch, so it sets Received and
                        // the indices itself; its return value is not used.
                        if (FBufLen > 0)
                            _this.Receive(ref Data, DataLen, Timeout, ref Received);
                        else
                            Received = 0;
                        op = 0;
                        return op;
                    };
                }
                catch (SocketException Err)
                {
                    Received = 0;
                    __Global.LastNetError = Err.ErrorCode;
                    op = -1;
                }
                catch (Exception)
                {
                    Received = 0;
                    op = -1;
                };
                if (op == -1)
                {
                    Received = 0;
                    op = __Global.LastNetError;
                }
                else
                {
                    Received = op;
                    op = 0;
                };
            };
            return op;
        }

        /// <summary>
        /// Makes one SLSend call of at most Len bytes from Data[Start], cut to the remaining window
        /// quota when throttled, and reports the count in Sent; callers must loop to send more. It
        /// returns 0 or a network error code, and on error Sent is 0 and the window count is
        /// unchanged.
        /// </summary>
        public int Send(byte[] Data, int Start, int Len, int Timeout, ref int Sent)
        {
            TElSocket _this = this;

            if (_this.State != 4)
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", 
                                         new object[] { _this.State, "Send" }), 
                                        96258, 0);
            }

            int ToSend, Total, op;
            Total = Len;
            if (FOutgoingSpeedLimit > 0)
            {
                if (FBandwidthPolicy == 1)
                {
                    ToSend = 0;
                    int tm = SBUtils.__Global.GetTickCount();
                    do
                    {
                        // Same one-second window as Receive. Example: with limit 4096, 4000
                        // already sent and Len 1000, only 96 bytes go; when nothing is left, the
                        // loop sleeps in 100 ms steps.
                        if (SBUtils.__Global.TickDiff((uint)FblLastSentTime, (uint)tm) >= 1000)
                        {
                            FblLastSentSize = 0;
                            ToSend = (int)SBUtils.__Global.Min((long)Total, (long)FOutgoingSpeedLimit);
                            FblLastSentTime = tm;
                            break;
                        }
                        else
                            ToSend = (int)SBUtils.__Global.Min((long)Total, (long)(FOutgoingSpeedLimit - FblLastSentSize));
                        if (ToSend <= 0)
                        {
                            System.Threading.Thread.Sleep(100);
                            tm = SBUtils.__Global.GetTickCount();
                        }
                        else
                            break;
                    }
                    while (true);
                }
                else
                    ToSend = Total;
            }
            else
                ToSend = Total;
            try
            {
                op = _this.SLSend(Data, Start, ToSend, Timeout);
            }
            catch (SocketException Err)
            {
                __Global.LastNetError = Err.ErrorCode;
                op = -1;
            }
            catch (Exception)
            {
                __Global.LastNetError = -1;
                op = -1;
            };
            if (op == -1)
            {
                Sent = 0;
                op = __Global.LastNetError;
            }
            else
            {
                Sent = op;
                // Only bytes actually sent count against the window.
                FblLastSentSize = FblLastSentSize + Sent;
                op = 0;
            };
            return op;
        }

        /// <summary>
        /// Picks the route: SOCKS when UseSocks is set, an HTTP CONNECT tunnel when UseWebTunneling
        /// is set, otherwise a direct AsyncConnect. The tunnel is tried a second time only when the
        /// first attempt fails and NextHeader comes back non-empty.
        /// </summary>
        public int Connect(int Timeout)
        {
            TElSocket _this = this;
            FProxyResult = 0;
            string NextHeader;
            int op;
            if (FUseSocks)
                op = _this.SocksConnect(Timeout);
            else if (FUseWebTunneling)
            {
                NextHeader = "";
                op = _this.HTTPConnect(Timeout, ref NextHeader);
                if ((op != 0) && (NextHeader != null) && (NextHeader.Length > 0))
                    op = _this.HTTPConnect(Timeout, ref NextHeader);
            }
            else
                op = _this.AsyncConnect(Timeout);
            return op;
        }

        /// <summary>
        /// Returns true when buffered data exists or a read into FBuffer completes within WaitTime.
        /// With WaitTime 0 it reports only data already there or a receive that finished
        /// synchronously. A receive it starts but doesn't see finish stays pending with
        /// FRecvInProgress set, and the next Receive or CanReceive collects its bytes through
        /// SLPendingReceiveCleared.
        /// </summary>
        public bool CanReceive([System.Runtime.InteropServices.OptionalAttribute, 
                                System.Runtime.InteropServices.DefaultParameterValue(0)]
                                int WaitTime)
        {
            TElSocket _this = this;
            int TickNow;
            // A pending receive is waited for first, and WaitTime comes back reduced by the time
            // spent, so later steps use what is left.
            if ((FBufLen <= FBufStart) && (!_this.SLPendingReceiveCleared(ref WaitTime)))
                return false;
            
            if (FBufLen > FBufStart)
                return true;

            if ((_this.State != 4) && (FSktType == 0))
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", new object[] 
                { _this.State, "CanReceive" }), 96258, 0);
            }
            // With the window quota used up, an immediate check reports false instead of starting
            // a read; any positive WaitTime skips this test.
            if (FIncomingSpeedLimit > 0)
            {
                TickNow = SBUtils.__Global.GetTickCount();
                if ((FBandwidthPolicy == 1) &&
                    (WaitTime == 0) && (SBUtils.__Global.TickDiff((uint)FblLastRecvTime, (uint)TickNow) < 1000) &&
                    (FblLastRecvSize >= FIncomingSpeedLimit))
                    return false;
            }
            // The indices are cleared before the read so that FBufLen alone marks the new data.
            FBufStart = 0;
            FBufLen = 0;
            if (((FBuffer != null) ? FBuffer.Length : 0) < 16384)
                SBUtils.__Global.SetLength(ref FBuffer, 16384);
            FSocketRecvArgs.SetBuffer(FBuffer, 0, 16384);
            FRecvInProgress = true;
            FRecvDoneFlag.Reset();
            bool res;
            if (FSocket.ReceiveAsync(FSocketRecvArgs))
                if (WaitTime > 0)
                {
                    res = FRecvDoneFlag.WaitOne(WaitTime);
                    if (res)
                    {
                        FRecvInProgress = false;
                        FRecvDoneFlag.Reset();
                        FBufLen = (int)FSocketRecvArgs.BytesTransferred;
                    }
                }
                else
                    res = false;
            else
            {
                FRecvInProgress = false;
                res = true;
                FBufLen = (int)FSocketRecvArgs.BytesTransferred;
            }
            return res;
        }

        /// <summary>
        /// True when no connect or send is pending and, for an immediate check under policy 1, the
        /// window quota isn't used up. A send that timed out in SLSend keeps this false until its
        /// callback runs.
        /// </summary>
        public bool CanSend([System.Runtime.InteropServices.OptionalAttribute,
                             System.Runtime.InteropServices.DefaultParameterValue(0)]
                             int WaitTime)
        {
            TElSocket _this = this;
            int TickNow;
            if ((_this.State != 4) && (FSktType == 0))
            {
                throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", 
                                         new object[] { _this.State, "CanSend" }), 
                                         96258, 0);
            }
            if (FOutgoingSpeedLimit > 0)
            {
                TickNow = SBUtils.__Global.GetTickCount();
                if ((FBandwidthPolicy == 1) && 
                    (WaitTime == 0) && (SBUtils.__Global.TickDiff((uint)FblLastSentTime, (uint)TickNow) < 1000) && 
                    (FblLastSentSize >= FOutgoingSpeedLimit))
                    return false;
            }
            return !(FSendInProgress ? true : FConnectInProgress);
        }

        /// <summary>
        /// Status code of the first tunnel proxy reply that had one; 0 when none was read.
        /// </summary>
        public int ProxyResult => FProxyResult;

        public int SocketType
        {
            get => FSktType;
            set
            {
                TElSocket _this = this;
                _this.SetSocketType(value);
            }
        }

        public int State => FState;

        /// <summary>
        /// Null after Close; Init creates a new socket on the next connect.
        /// </summary>
        public System.Net.Sockets.Socket NativeSocket => FSocket;
        
        public string Address
        { 
            get
            {
                TElSocket _this = this;
                return _this.GetAddress();
            }
            set
            {
                TElSocket _this = this;
                _this.SetAddress(value);
            }
        }

        public int Port
        {
            get => FRemotePort;
            set
            {
                TElSocket _this = this;
                _this.SetPort(value);
            }
        }

        public int IncomingSpeedLimit
        {
            get => FIncomingSpeedLimit;
            set => FIncomingSpeedLimit = value;
        }

        public int OutgoingSpeedLimit
        {
            get => FOutgoingSpeedLimit;
            set => FOutgoingSpeedLimit = value;
        }

        public int SocksAuthentication
        {
            get => FSocksAuthentication;
            set => FSocksAuthentication = value;
        }

        public string SocksPassword
        {
            get => FSocksPassword;
            set => FSocksPassword = value;
        }

        public int SocksPort
        {
            get => FSocksPort;
            set => FSocksPort = value;
        }

        public string SocksServer
        {
            get => FSocksServer;
            set => FSocksServer = value;
        }

        public string SocksUserCode
        {
            get => FSocksUserCode;
            set => FSocksUserCode = value;
        }

        public int SocksVersion
        {
            get => FSocksVersion;
            set => FSocksVersion = value;
        }

        public bool UseSocks
        {
            get => FUseSocks;
            set
            {
                TElSocket _this = this;
                _this.SetUseSocks(value);
            }
        }

        public bool UseWebTunneling
        {
            get => FUseWebTunneling;
            set
            {
                TElSocket _this = this;
                _this.SetUseWebTunneling(value);
            }
        }

        public string WebTunnelAddress
        {
            get
            {
                TElSocket _this = this;
                return _this.GetWebTunnelAddress();
            }
            set
            {
                TElSocket _this = this;
                _this.SetWebTunnelAddress(value);
            }
        }

        public int WebTunnelAuthentication
        {
            get => FWebTunnelAuthentication;
            set => FWebTunnelAuthentication = value;
        }

        public string WebTunnelPassword
        {
            get => FWebTunnelPassword;
            set => FWebTunnelPassword = value;
        }

        public int WebTunnelPort
        {
            get => FWebTunnelPort;
            set => FWebTunnelPort = value;
        }

        public string WebTunnelUserId
        {
            get => FWebTunnelUserId;
            set => FWebTunnelUserId = value;
        }

        public SBStringList.TElStringList WebTunnelRequestHeaders
        {
            get => FWebTunnelRequestHeaders;
            set
            {
                TElSocket _this = this;
                _this.SetWebTunnelRequestHeaders(value);
            }
        }

        public SBStringList.TElStringList WebTunnelResponseHeaders => FWebTunnelResponseHeaders;

        public string WebTunnelResponseBody => FWebTunnelResponseBody;

        /// <summary>
        /// Returns the text after the scheme word of the first Proxy-Authenticate header, up to the
        /// next CR, or an empty string when there is no such header. Example: Proxy-Authenticate:
        /// Basic realm="p" followed by CRLF yields realm="p". The whole Buf is converted, so zero
        /// bytes past the reply are part of the searched text.
        /// </summary>
        private string GetProxyChallenge(byte[] Buf)
        {
            string Result;
            int i, CD;
            string S = "";
            Result = SBUtils.__Global.StringOfBytes(Buf);
            i = Result.IndexOf("Proxy-Authenticate:");
            if (i >= 0)
            {
                // Removes the header name and one character after it, expected to be the space;
                // the next IndexOf then drops the scheme word. If no space follows, IndexOf gives
                // -1 and nothing more is removed.
                Result = Result.Remove(0, i + "Proxy-Authenticate:".Length + 1);
                i = Result.IndexOf(' ');
                Result = Result.Remove(0, i + 1);
                CD = (Result != null) ? (Result.Length) : 0;
                CD = CD - 1;
                int Pos = 0;
                if (Pos <= CD)
                {
                    CD = CD + 1;
                    do
                    {
                        if (Result[Pos] == '\r')
                        {
                            break;
                        }
                        else
                            S = S + (new string(Result[Pos], 1));
                        Pos++;
                    }
                    while (Pos != CD);
                }
            }
            return S;
        }

        /// <summary>
        /// Stores everything after the first CRLFCRLF (or LFLF when there is no CRLFCRLF) as the
        /// body and each CRLF-separated header
        /// line as an entry in FWebTunnelResponseHeaders. The start index is one past the first
        /// CRLF, so the first stored line begins with the LF and not the status text.
        /// </summary>
        private void ParseProxyResponse(byte[] Buf, int Size)
        {
            // Example: for the 27-byte reply HTTP/1.1 200 OK, CRLF, Via: p, CRLF, CRLF, i is 23
            // and the body is empty. The buffer is cut to 23 bytes, lpos starts at 16, and one
            // entry is added: LF followed by Via: p.
            byte[] buffer = null;
            string S;

            SBUtils.__Global.SetLength(ref buffer, Size);
            SBUtils.__Global.Move(Buf, 0, buffer, 0, Size);

            int i = SBUtils.__Global.SBPos(SBUtils.__Global.CRLFCRLFByteArray, buffer, 0);
            int sl = (SBUtils.__Global.CRLFCRLFByteArray != null) ? SBUtils.__Global.CRLFCRLFByteArray.Length : 0;
            if (i < 0)
            {
                i = SBUtils.__Global.SBPos(SBUtils.__Global.LFLFByteArray, buffer, 0);
                sl = (SBUtils.__Global.LFLFByteArray != null) ? SBUtils.__Global.LFLFByteArray.Length : 0;
            }
            FWebTunnelResponseBody = SBUtils.__Global.StringOfBytes(SBUtils.__Global.SBCopy(buffer, 
                                                                    i + sl, 
                                                                    ((buffer != null) ? buffer.Length : 0) - 
                                                                                      (i + sl)));
            // From here the buffer holds only the header block, without the final blank line.
            SBUtils.__Global.SetLength(ref buffer, i);

            int ll = (SBUtils.__Global.CRLFByteArray != null) ? SBUtils.__Global.CRLFByteArray.Length : 0;
            int lpos = SBUtils.__Global.SBPos(SBUtils.__Global.CRLFByteArray, buffer, 0) + 1;
            do
            {
                int lpos0 = lpos;
                lpos = SBUtils.__Global.SBPos(SBUtils.__Global.CRLFByteArray, buffer, lpos);
                // The last line runs to i, the end of the header block.
                if (lpos == -1)
                    S = SBUtils.__Global.StringOfBytes(SBUtils.__Global.SBCopy(buffer, lpos0, i - lpos0));
                else
                {
                    S = SBUtils.__Global.StringOfBytes(SBUtils.__Global.SBCopy(buffer, lpos0, lpos - lpos0));
                    lpos = lpos + ll;
                }
                FWebTunnelResponseHeaders.Add(S);
            }
            while (lpos != -1);
        }


        /// <summary>
        /// Separators that SocksSendReceive scans for when NeedDoubleCRLF is set.
        /// </summary>
        static TElSocket()
        {
            DoubleCRLFBytes = new byte[] { 13, 10, 13, 10 };
            DoubleLFBytes = new byte[] { 10, 10 };
        }

        private static readonly byte[] DoubleCRLFBytes;
        private static readonly byte[] DoubleLFBytes;
    }
}
