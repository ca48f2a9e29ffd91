/*
 * Implements HZ-GB-2312, a 7-bit encoding that switches between ASCII and GB2312 with tilde
 * escapes. FActive holds the sub-charset currently in effect and is used in both directions.
 * ConvertFromUCS moves it and writes the matching escape when the active sub-charset cannot take a
 * character. ConvertToUCS moves it on reading a shift escape and hands every other byte to it.
 * Because FActive persists between calls, the mode carries over from one character to the next.
 */
namespace SBChSCJK
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using SBChSConvBase;
    using SBCodecCommon;
    using SBConstants;
    using SBUtils;
    
    
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public class TPlHZ_GB_2312 : SBChSConvBase.TPlMixedCharset {
        
        /// <summary>
        /// Written when switching to GB2312: a tilde then '{', the shift-in that ConvertToUCS
        /// recognizes.
        /// </summary>
        private static readonly byte[] ju;
        
        /// <summary>
        /// Written when switching back to ASCII: a tilde then '}', the shift-out.
        /// </summary>
        private static readonly byte[] jv;
        
        /// <summary>
        /// A literal tilde in ASCII mode is written as two tildes, so the decoder does not take it
        /// as the start of an escape.
        /// </summary>
        private static readonly byte[] jw;
        
        private static readonly TPlCharset.MetaClass[] jx;
        
        /// <summary>
        /// Either FCharsets[0] (ASCII) or FCharsets[1] (GB2312). The parameterless constructor
        /// starts it at ASCII.
        /// </summary>
        protected internal TPlCharset FActive;
        
        protected internal override string GetAliases() {
            return "hz-gb-2312,hz-gb_2312,hz_gb_2312,hz,52936";
        }
        
        protected internal override TPlCharset.MetaClass GetCharsetClass(int Index) {
            return jx[Index];
        }
        
        protected internal override int GetCharsetsCount() {
            return 2;
        }
        
        public TPlHZ_GB_2312() : 
                base() {
            this.FActive = this.FCharsets[0];
        }
        
        public TPlHZ_GB_2312(bool NoInit) : 
                base(NoInit) {
        }
        
        public TPlHZ_GB_2312(int Shift) : 
                base(Shift) {
        }
        
        public override string GetCategory() {
            return "Chinese";
        }
        
        public override string GetDescription() {
            return "Chinese Simplified (HZ-GB2312)";
        }
        
        /// <summary>
        /// Returns the total byte count: escape bytes from WriteString plus what the active
        /// sub-charset writes. Switching just toggles to the other sub-charset, and the character
        /// is not tested against it again. For example, a GB2312 character while ASCII is active
        /// yields the tilde-'{' escape followed by its GB2312 bytes, and GB2312 stays active for
        /// the next call.
        /// </summary>
        public override int ConvertFromUCS(uint Char) {
            int Result = 0;
            if ((this.FActive.CanConvert(Char) == false)) {
                if ((this.FActive == this.FCharsets[0])) {
                    this.FActive = this.FCharsets[1];
                    Result = (Result + ((int)(this.WriteString(ju))));
                }
                else {
                    this.FActive = this.FCharsets[0];
                    Result = (Result + ((int)(this.WriteString(jv))));
                }
            }
            // A tilde in ASCII mode bypasses the ASCII sub-charset and is emitted as the
            // doubled-tilde escape.
            if (((Char == 126) 
                        && (this.FActive == this.FCharsets[0]))) {
                Result = (Result + ((int)(this.WriteString(jw))));
            }
            else {
                Result = (Result + this.FActive.ConvertFromUCS(Char));
            }
            return Result;
        }
        
        /// <summary>
        /// Returns the number of bytes taken. Char is the code point, or 65535 for escapes that
        /// stand for no character, or 65533 if nothing could be read.
        /// </summary>
        public override int ConvertToUCS(Stream Stream, out uint Char) {
            TSBBoolean OK = ((TSBBoolean)(false));
            Char = ((uint)(65533u));
            int Result = 0;
            byte b;
            byte c;
            b = this.Buffer.GetByte(Stream, ref OK);
            if (((bool)OK)) {
                if ((b == 126)) {
                    // read second byte
                    c = this.Buffer.GetByte(Stream, ref OK);
                    if (((bool)OK)) {
                        // Accepted followers are LF and CR (line continuation), '}' and '{' (mode
                        // shifts) and '~' (literal tilde). Any other byte leaves Result at 0.
                        if (((c == 10) 
                                    || (c == 13) 
                                    || (c == 125) 
                                    || (c == 123) 
                                    || (c == 126))) {
                            // valid escape combo
                            Result = 2;
                            // This default covers the escapes that yield no character; only the
                            // doubled tilde replaces it below.
                            Char = ((uint)(65535u));
                            switch (c) {
                                case 13:
                                    // process trailing CR-LF
                                    c = this.Buffer.GetByte(Stream, ref OK);
                                    // When the byte after tilde-CR is LF it is consumed, yet
                                    // Result stays 2, so the count returned is one less than the
                                    // bytes taken. A failed read pushes nothing back.
                                    if ((((bool)OK) && (c != 10))) {
                                        // incorrect CR-LF pair; push the last byte back
                                        this.Buffer.ReturnByte();
                                    }
                                    
                                    break;
                                case 0x7E:
                                    // double tilde (0x7E 0x7E)
                                    Char = ((uint)(126u));
                                    break;
                                case 0x7B:
                                    // shift in (switch to two-byte charset)
                                    this.FActive = this.FCharsets[1];
                                    break;
                                case 0x7D:
                                    // shift out (switch back to ASCII)
                                    this.FActive = this.FCharsets[0];
                                    break;
                            }
                        }
                        else {
                            // invalid escape sequence encountered
                            this.Buffer.ReturnByte();
                        }
                    }
                }
                // Reached when b is not a tilde, when the tilde's follower was invalid and already
                // pushed back, or when reading a second byte failed. Pushing b back lets the
                // active sub-charset read the sequence from its first byte.
                if ((Result == 0)) {
                    // invalid escape combo or another byte
                    this.Buffer.ReturnByte();
                    Result = this.FActive.ConvertToUCS(Stream, out Char);
                }
            }
            return Result;
        }
        
        public override TPlCharset.MetaClass GetMetaClass() {
            return TPlHZ_GB_2312.MetaClass.instance;
        }
        
        [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
        public class MetaClass : SBChSConvBase.TPlMixedCharset.MetaClass {
            
            internal static readonly TPlHZ_GB_2312.MetaClass instance = new TPlHZ_GB_2312.MetaClass();
            
            public static TPlHZ_GB_2312.MetaClass Instance {
                get {
                    return instance;
                }
            }
            
            public override Type ActualType {
                get {
                    return typeof(TPlHZ_GB_2312);
                }
            }
            
            public override object @new(int Shift) {
                return new TPlHZ_GB_2312(Shift);
            }
            
            public override object @new(bool NoInit) {
                return new TPlHZ_GB_2312(NoInit);
            }
            
            public override object @new() {
                return new TPlHZ_GB_2312();
            }
            
            protected internal MetaClass() : 
                    base() {
            }
        }
        static TPlHZ_GB_2312() {
            byte[] locala = new byte[2];
            locala[0] = ((byte)(126));
            locala[1] = ((byte)(123));
            ju = locala;
            byte[] localb = new byte[2];
            localb[0] = ((byte)(126));
            localb[1] = ((byte)(125));
            jv = localb;
            byte[] localc = new byte[2];
            localc[0] = ((byte)(126));
            localc[1] = ((byte)(126));
            jw = localc;
            // ASCII first and GB2312 second; indices 0 and 1 are exactly what FActive is compared
            // against and switched between.
            TPlCharset.MetaClass[] locald = new TPlCharset.MetaClass[2];
            locald[0] = TPlASCII.MetaClass.Instance;
            locald[1] = csGB_2312.TPlGB_2312.MetaClass.Instance;
            jx = locald;
            SBChSConvBase.__Global.RegisterCharset(SBChSCJK.TPlHZ_GB_2312.MetaClass.Instance);
        }
    }
}
