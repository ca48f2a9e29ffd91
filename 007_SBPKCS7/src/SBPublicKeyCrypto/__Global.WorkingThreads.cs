/*
 * Converts key parameters between byte arrays and Base64 or a simple XML form, and runs key
 * generation and public-key operations on background threads. The XML reader strips comments and
 * checks the root element's local name. It then base64-decodes each child whose local name appears
 * in a name list and stores the result at that name's index. Each worker thread reads inputs from
 * fields set before start and calls an owner Internal method in Execute. It records success or the
 * exception message, then always calls the owner's OnThreadTerminate; its progress handler turns
 * Terminated into Cancel.
 */
using System;
using System.IO;
using SBUtils;
using SBThreading;

namespace SBPublicKeyCrypto
{
    #region Global methods
    // Global scope
    public sealed class __Global
    {
        internal static readonly TBufferTypeConst SB_ALGSCHEME_PKCS1 = (TBufferTypeConst)("pkcs#1");
        internal static readonly TBufferTypeConst SB_ALGSCHEME_OAEP = (TBufferTypeConst)("oaep");
        internal static readonly TBufferTypeConst SB_ALGSCHEME_PSS = (TBufferTypeConst)("pss");
        /// <summary>
        /// Element names in the order ParseXmlString returns their values; for example, index 2 of
        /// an RSA result holds D.
        /// </summary>
        internal static readonly string[] xmlRSAParamNames = new[] { "Modulus", "Exponent", "D", "P", "Q", "DP", "DQ", "InverseQ" };
        internal static readonly string[] xmlDSAParamNames = new[] { "P", "Q", "G", "Y", "X" };
        /// <summary>
        /// Short and long forms such as Y and Public occupy separate slots, so a parse can fill
        /// either one.
        /// </summary>
        internal static readonly string[] xmlDHParamNames = new[] { "P", "G", "Y", "X", "Generator", "Public" };
        internal static readonly string[] xmlElGamalParamNames = new[] { "P", "G", "Y", "X", "Generator", "Public" };

        private __Global()
        {
        }

        /// <summary>
        /// Encodes Buf as Base64 after dropping leading zero bytes, so {0x00,0x01,0x00} encodes
        /// only {0x01,0x00}. A null, empty or all-zero buffer yields an empty string.
        /// </summary>
        internal static string ConvertToBase64String(byte[] Buf)
        {
            byte[] Base64Buf = null, RetVal = null;
            int Len;

            int Index, Size;

            Index = 0;
            Size = Buf == null ? 0 : Buf.Length;
            // Counts leading zero bytes; Index stops at the first nonzero byte or at Size.
            while (!(Index >= Size || Buf[Index] != 0))
            {
                Index++;
            }

            if (Index > 0)
            {
                Size -= Index;
                SBUtils.__Global.SetLength(ref RetVal, Size);
                if (Size > 0)
                    SBUtils.__Global.Move(Buf, Index, RetVal, 0, Size);
            }
            else
                RetVal = Buf;

            if ((RetVal == null ? 0 : RetVal.Length) == 0)
                return String.Empty;

            Len = 0;
            // The first call's result is ignored; it only provides Len, and the buffer is sized to
            // Len before the real encode.
            SBEncoding.__Global.Base64Encode(RetVal, ref Base64Buf, ref Len, false);
            SBUtils.__Global.SetLength(ref Base64Buf, Len);
            if (!SBEncoding.__Global.Base64Encode(RetVal, ref Base64Buf, ref Len, false))
                throw new EElPublicKeyCryptoError("Encode to Base64 failed.");
            // Trims the buffer to the length written by the second call.
            SBUtils.__Global.SetLength(ref Base64Buf, Len);
            return SBUtils.__Global.StringOfBytes(Base64Buf);
        }

        /// <summary>
        /// Decodes Base64 text into bytes after discarding whitespace and control characters. A
        /// null or empty string returns an empty array, and a failing decode throws
        /// EElPublicKeyCryptoError.
        /// </summary>
        internal static byte[] ConvertFromBase64String(string S)
        {
            int i, j, l;
            byte[] ConvBuf = null;
            byte[] Buf = null;

            if ((S == null ? 0 : S.Length) == 0) // note that conversion engine must be able to process empty Base64 buffers.
            {
                SBUtils.__Global.SetLength(ref Buf, 0);
                return Buf;
            }

            SBUtils.__Global.SetLength(ref ConvBuf, S.Length);

            // we have to convert the string to a buffer and ignore any whitespace characters
            j = 0;
            for (i = 0; i <= S.Length - 1; i++)
            {
                // Keeps only characters whose byte value exceeds 32 and that are not whitespace,
                // so line breaks and indentation inside XML values are ignored.
                if (((byte)S[i]) > 32 && !Char.IsWhiteSpace(S[i]))
                {
                    ConvBuf[j] = (byte)(S[i]);
                    j++;
                }
            }
            SBUtils.__Global.SetLength(ref ConvBuf, j);

            l = 0;
            // Sizing pass whose return code is ignored; only the second call's result decides
            // success.
            SBEncoding.__Global.Base64Decode(ConvBuf, ref Buf, ref l);
            SBUtils.__Global.SetLength(ref Buf, l);
            if (SBEncoding.__Global.Base64Decode(ConvBuf, ref Buf, ref l) != 0)
                throw new EElPublicKeyCryptoError("Decode from Base64 failed.");
            SBUtils.__Global.SetLength(ref Buf, l);
            return Buf;
        }

        /// <summary>
        /// Returns one slot per ParamNames entry, holding the decoded value of the child with that
        /// local name. Unknown children are skipped, absent names stay null, and a repeated name
        /// keeps the last value.
        /// </summary>
        internal static byte[][] ParseXmlString(string Str, string KeyValueName, string[] ParamNames)
        {
            int ParamIndex, CurPos;
            string S, LocalName;
            byte[][] Ret = null;
            string Intermediate = RemoveXmlComments(Str);
            S = String.Empty;
            CurPos = 0;
            // Replaces Intermediate with the root's inner text; a prefixed root such as <p:Root>
            // matches a KeyValueName of Root.
            Intermediate = ReadXmlTag(Intermediate, ref S, ref CurPos);
            if (S != KeyValueName)
                throw new EElPublicKeyCryptoError("Invalid XML string");

            SBUtils.__Global.SetLength(ref Ret, ParamNames != null ? ParamNames.Length : 0);
            // Restarts scanning at the beginning of the inner text.
            CurPos = 0;
            // Ends once ReadXmlTag finds no further '<' and moves CurPos to the last character.
            while (CurPos < (Intermediate == null ? 0 : Intermediate.Length) - 1)
            {
                LocalName = ReadXmlTag(Intermediate, ref S, ref CurPos);
                for (ParamIndex = 0; ParamIndex <= (ParamNames != null ? ParamNames.Length : 0) - 1; ParamIndex++)
                {
                    if (S == ParamNames[ParamIndex])
                    {
                        Ret[ParamIndex] = ConvertFromBase64String(LocalName);
                        break;
                    }
                }
            }
            return Ret;
        }

        /// <summary>
        /// Repeatedly cuts from the first '&lt;!--' through the first '--&gt;', so
        /// 'a&lt;!--x--&gt;b' becomes 'ab'. An opener with no closer, or a closer before the
        /// opener, throws.
        /// </summary>
        private static string RemoveXmlComments(string Str)
        {
            int EnterPos, CommentPos;
            string Ret = Str;

            EnterPos = Ret.IndexOf("<!--");
            while (EnterPos >= 0)
            {
                CommentPos = Ret.IndexOf("-->");
                if ((CommentPos < 0) || (CommentPos < EnterPos))
                    throw new EElPublicKeyCryptoError("Invalid XML string");
                Ret = Ret.Substring(0, EnterPos) + Ret.Substring(CommentPos + 3);
                EnterPos = Ret.IndexOf("<!--");
            }
            return Ret;
        }

        /// <summary>
        /// Reads the next element from CurPos, sets LocalName to its name without prefix, returns
        /// its inner text and moves CurPos past the closing tag. For
        /// '&lt;a:Key&gt;AQAB&lt;/a:Key&gt;', LocalName is Key and the result is AQAB.
        /// </summary>
        private static string ReadXmlTag(string Str, ref string LocalName, ref int CurPos)
        {
            int DelimPos;
            string TempLocalName;
            string Ret;

            int Pos = CurPos;

            // No '<' before the last character means there are no more elements; the empty name
            // and result tell the caller to stop.
            while (!(Pos >= (Str == null ? 0 : Str.Length) - 1 || Str[Pos] == '<'))
            {
                Pos++;
            }

            if (Pos >= (Str == null ? 0 : Str.Length) - 1)
            {
                CurPos = Pos;
                LocalName = String.Empty;
                return String.Empty;
            }
            // CurPos now marks the first character of the tag name.
            Pos++;
            CurPos = Pos;

            // read tag name
            DelimPos = -1;
            // The name ends at a space or control character, '>' or '/'; at most one ':' is
            // allowed, and it splits the prefix from the local name.
            while (!(Pos >= Str.Length - 1 || (Str[Pos] <= 32) || Str[Pos] == '>' || Str[Pos] == '/'))
            {
                Pos++;
                if (Str[Pos] == ':')
                {
                    if (DelimPos >= 0)
                        throw new EElPublicKeyCryptoError("Invalid XML string");
                    DelimPos = Pos;
                }
            }

            // An empty name, as in '< >' or a stray '</', is rejected.
            if (Pos == CurPos)
                throw new EElPublicKeyCryptoError("Invalid XML string");

            TempLocalName = Str.Substring(CurPos, Pos - CurPos);
            if (DelimPos >= 0)
                LocalName = Str.Substring(DelimPos + 1, Pos - DelimPos - 1);
            else
                LocalName = TempLocalName;

            // Skips any attributes up to '>' or '/'; reaching the last character first means the
            // tag never closes.
            while (!(Pos >= Str.Length - 1 || Str[Pos] == '>' || Str[Pos] == '/'))
            {
                Pos++;
            }
            if (Pos >= Str.Length - 1)
                throw new EElPublicKeyCryptoError("Invalid XML string");

            // A self-closing element such as '<X/>' has empty content, and CurPos moves past its
            // '>'.
            if (Str[Pos] == '/') // closed tag
            {
                Pos++;
                if (Pos >= Str.Length - 1 || Str[Pos] != '>')
                    throw new EElPublicKeyCryptoError("Invalid XML string");
                Ret = String.Empty;
                CurPos = Pos + 1;
                return Ret;
            }

            // need to take into account local namespace part
            DelimPos = Str.IndexOf("</" + TempLocalName + ">");
            if (DelimPos < Pos)
                throw new EElPublicKeyCryptoError("Invalid XML string");
            Ret = Str.Substring(Pos + 1, DelimPos - Pos - 1);
            // Skips the '</', the name and the '>', so a three-character name moves CurPos 6 past
            // the closing tag's start.
            CurPos = DelimPos + TempLocalName.Length + 3;

            return Ret;
        }
    }
    #endregion

    #region Internal classes
    internal partial class TElPublicKeyMaterialWorkingThread : TElThread
    {
        /// <summary>
        /// True only after InternalGenerate returned without throwing; cleared at the start of each
        /// run.
        /// </summary>
        internal bool FSuccess;
        internal int FBits;
        /// <summary>
        /// A nonzero value selects the two-size generation, which is used only when the owner is
        /// DSA key material.
        /// </summary>
        internal int FQBits;
        /// <summary>
        /// Key material to generate; it must be set before start and is notified through
        /// OnThreadTerminate.
        /// </summary>
        internal TElPublicKeyMaterial FOwner;
        /// <summary>
        /// Message of the exception that stopped generation; stays empty when none occurred.
        /// </summary>
        internal string FErrorMessage;

        /// <summary>
        /// Asks the caller of the callback to cancel once Terminated is set.
        /// </summary>
        internal void ProgressHandler(long Total, long Current, object Data, ref TSBBoolean Cancel)
        {
             TElThread TempSelf = this;
            Cancel = (TSBBoolean)TempSelf.Terminated;
        }

        /// <summary>
        /// Runs the owner's InternalGenerate, choosing the DSA overload with a Q size when FQBits
        /// is nonzero. It records success or the error message, then notifies the owner either way.
        /// </summary>
        protected override void Execute()
        {
            FSuccess = false;
            try
            {
                if ((FOwner is TElDSAKeyMaterial) && (FQBits != 0))
                    ((TElDSAKeyMaterial)(FOwner)).InternalGenerate(FBits, FQBits);
                else
                    FOwner.InternalGenerate(FBits);
                FSuccess = true;
            }
            catch (Exception E)
            {
                FErrorMessage = E.Message;
            }
            FOwner.OnThreadTerminate(this);
        }

        #region Constructors and destructors
        /// <summary>
        /// Starts with no owner and both sizes zero; the caller sets them before starting the
        /// thread.
        /// </summary>
        public TElPublicKeyMaterialWorkingThread(bool CreateSuspended) : base(CreateSuspended)
        {
            FSuccess = false;
            FBits = 0;
            FQBits = 0;
            FErrorMessage = String.Empty;
            FOwner = null;
        }

        #endregion

        #region Properties accessors
        public bool Success
        {
            get
            {
                return FSuccess;
            }
        }

        public int Bits
        {
            get
            {
                return FBits;
            }
            set
            {
                FBits = value;
            }
        }

        public int QBits
        {
            get
            {
                return FQBits;
            }
            set
            {
                FQBits = value;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return FErrorMessage;
            }
        }

        #endregion

        public override TElThread.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
        }

        /// <summary>
        /// Singleton type descriptor with factories for this thread class.
        /// </summary>
        new public class MetaClass : SBThreading.TElThread.MetaClass
        {
            protected internal MetaClass() : base()
            {
            }

            internal static readonly MetaClass instance = new MetaClass();

            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            public override global::System.Type ActualType
            {
                get
                {
                    return typeof(TElPublicKeyMaterialWorkingThread);
                }
            }

            public override object @new(bool CreateSuspended)
            {
                return new TElPublicKeyMaterialWorkingThread(CreateSuspended);
            }

            public object @new(TElPublicKeyMaterial Owner)
            {
                return new TElPublicKeyMaterialWorkingThread(Owner);
            }
        }
    }


    internal partial class TElPublicKeyCryptoWorkingThread : TElThread
    {
        /// <summary>
        /// True only after the selected operation returned without throwing; cleared at the start
        /// of Execute.
        /// </summary>
        internal bool FSuccess;
        internal TElPublicKeyCrypto FOwner;
        /// <summary>
        /// Selects which owner method Execute calls.
        /// </summary>
        internal TSBPublicKeyOperation FOperation;
        internal Stream FInStream;
        internal Stream FOutStream;
        /// <summary>
        /// Signature source, read only by the detached verify in stream mode.
        /// </summary>
        internal Stream FSigStream;
        /// <summary>
        /// Byte count passed to every stream operation; FSigCount applies to the signature stream.
        /// </summary>
        internal int FCount;
        internal int FSigCount;
        /// <summary>
        /// Written only by the verify operations; the other operations leave it as it was.
        /// </summary>
        internal TSBPublicKeyVerificationResult FVerificationResult;
        /// <summary>
        /// True routes to the stream overloads, false to the overloads that take no arguments.
        /// </summary>
        internal bool FStreamInput;
        internal string FErrorMessage;

        internal void ProgressHandler(long Total, long Current, object Data, ref TSBBoolean Cancel)
        {
             TElThread TempSelf = this;
            Cancel = (TSBBoolean)TempSelf.Terminated;
        }

        /// <summary>
        /// Dispatches on FStreamInput and FOperation to the owner's Internal method; an operation
        /// matching no branch still counts as success. Exceptions are caught into FErrorMessage,
        /// and OnThreadTerminate runs in every case.
        /// </summary>
        protected override void Execute()
        {
            FSuccess = false;
            FErrorMessage = String.Empty;
            try
            {
                if (FStreamInput)
                {
                    // In stream mode each operation takes FInStream and FCount; verify also gets
                    // FOutStream, while detached verify reads FSigStream with FSigCount.
                    if (FOperation == TSBPublicKeyOperation.pkoEncrypt)
                        FOwner.InternalEncrypt(FInStream, FOutStream, FCount);
                    else if (FOperation == TSBPublicKeyOperation.pkoDecrypt)
                        FOwner.InternalDecrypt(FInStream, FOutStream, FCount);
                    else if (FOperation == TSBPublicKeyOperation.pkoSign)
                        FOwner.InternalSign(FInStream, FOutStream, FCount);
                    else if (FOperation == TSBPublicKeyOperation.pkoSignDetached)
                        FOwner.InternalSignDetached(FInStream, FOutStream, FCount);
                    else if (FOperation == TSBPublicKeyOperation.pkoVerify)
                        FVerificationResult = FOwner.InternalVerify(FInStream, FOutStream, FCount);
                    else if (FOperation == TSBPublicKeyOperation.pkoVerifyDetached)
                        FVerificationResult = FOwner.InternalVerifyDetached(FInStream, FSigStream, FCount, FSigCount);
                }
                else
                {
                    if (FOperation == TSBPublicKeyOperation.pkoEncrypt)
                        FOwner.InternalEncrypt();
                    else if (FOperation == TSBPublicKeyOperation.pkoDecrypt)
                        FOwner.InternalDecrypt();
                    else if (FOperation == TSBPublicKeyOperation.pkoSign)
                        FOwner.InternalSign();
                    else if (FOperation == TSBPublicKeyOperation.pkoSignDetached)
                        FOwner.InternalSignDetached();
                    else if (FOperation == TSBPublicKeyOperation.pkoVerify)
                        FVerificationResult = FOwner.InternalVerify();
                    else
                        if (FOperation == TSBPublicKeyOperation.pkoVerifyDetached)
                        FVerificationResult = FOwner.InternalVerifyDetached();
                }
                FSuccess = true;
            }
            catch (Exception E)
            {
                FErrorMessage = E.Message;
            }
            FOwner.OnThreadTerminate(this);
        }


        #region Constructors and destructors
        /// <summary>
        /// Streams start null and stream mode off; the owner and operation must be set before
        /// start.
        /// </summary>
        public TElPublicKeyCryptoWorkingThread(bool CreateSuspended) : base(CreateSuspended)
        {
            FOwner = null;
            FInStream = null;
            FOutStream = null;
            FSigStream = null;
            FStreamInput = false;
            FSuccess = false;
            FErrorMessage = String.Empty;
        }

        #endregion

        #region Properties accessors
        /// <summary>
        /// Input for stream-mode operations; unused when StreamInput is false.
        /// </summary>
        public Stream InStream
        {
            get
            {
                return FInStream;
            }
            set
            {
                FInStream = value;
            }
        }

        public Stream OutStream
        {
            get
            {
                return FOutStream;
            }
            set
            {
                FOutStream = value;
            }
        }

        public Stream SigStream
        {
            get
            {
                return FSigStream;
            }
            set
            {
                FSigStream = value;
            }
        }

        public int Count
        {
            get
            {
                return FCount;
            }
            set
            {
                FCount = value;
            }
        }

        public int SigCount
        {
            get
            {
                return FSigCount;
            }
            set
            {
                FSigCount = value;
            }
        }

        public TSBPublicKeyOperation Operation
        {
            get
            {
                return FOperation;
            }
            set
            {
                FOperation = value;
            }
        }

        public TSBPublicKeyVerificationResult VerificationResult
        {
            get
            {
                return FVerificationResult;
            }
        }

        public bool StreamInput
        {
            get
            {
                return FStreamInput;
            }
            set
            {
                FStreamInput = value;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return FErrorMessage;
            }
        }

        public bool Success
        {
            get
            {
                return FSuccess;
            }
        }

        #endregion

        public override TElThread.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
        }

        /// <summary>
        /// Singleton type descriptor with factories for this thread class.
        /// </summary>
        new public class MetaClass : SBThreading.TElThread.MetaClass
        {
            protected internal MetaClass() : base()
            {
            }

            internal static readonly MetaClass instance = new MetaClass();

            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            public override global::System.Type ActualType
            {
                get
                {
                    return typeof(TElPublicKeyCryptoWorkingThread);
                }
            }

            public override object @new(bool CreateSuspended)
            {
                return new TElPublicKeyCryptoWorkingThread(CreateSuspended);
            }

            public object @new(TElPublicKeyCrypto Owner)
            {
                return new TElPublicKeyCryptoWorkingThread(Owner);
            }
        }
    }


    #endregion

}
