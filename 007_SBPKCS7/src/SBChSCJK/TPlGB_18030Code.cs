/*
 * Converts between Unicode code points and GB-18030 four-byte sequences by arithmetic rather than
 * a per-character table. Code points beyond the BMP map straight to a linear index, while BMP code
 * points go through two parallel range tables, Unicode ranges and raw linear ranges. These tables
 * are loaded once from an embedded resource into shared static arrays on __Global. GetRegion
 * binary-searches either table, and the even index it returns selects the same pair in the other
 * table. The linear index is then split into four bytes using the per-position bases and radixes
 * in GB_18030_Bases and GB_18030_Ranges, and ConvertToUCS reverses each step.
 */
namespace SBChSCJK
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Threading;
    using SBChSConvBase;
    using SBCodecCommon;
    using SBConstants;
    using SBStrUtils;
    using SBUtils;
    
    
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public class TPlGB_18030Code : SBChSConvBase.TPlCharset {
        
        /// <summary>
        /// Regions holds sorted [start, end] pairs laid out as start0, end0, start1, end1, and the
        /// search runs over pair numbers. It returns the even index of the matching pair's start,
        /// or -1 when Value is before the first start, after the last end or in a gap. Example with
        /// {10, 20, 30, 40}: for Value 35, I=0 sees 20 &lt; 35 and sets L=1; then I=1 sees 40 ≥ 35
        /// and 30 ≤ 35, so it returns 2. For Value 25 the loop ends with L &gt; H and returns -1.
        /// </summary>
        private int GetRegion(int Value, ushort[] Regions) {
            if (((Value >= Regions[0]) 
                        && (Value <= Regions[((Regions != null) ? Regions.Length : 0) - 1]))) {
                // perform binary search
                int L = 0;
                // H is the last pair number; with an odd length the trailing single entry is never
                // examined as a start.
                int H = ((((Regions != null) ? Regions.Length : 0) - 1) / 2);
                while ((L <= H)) {
                    int I = ((L + H) / 2);
                    int J = ((I * 2) + 1);
                    // When this pair ends below Value, only higher pairs can hold it; otherwise
                    // Value is in this pair or a lower one.
                    if ((Regions[J] < Value)) {
                        L = (I + 1);
                    }
                    else {
                        H = (I - 1);
                        if (((Regions[(J - 1)] <= Value) 
                                    && (Value <= Regions[J]))) {
                            J = (J - 1);
                            return J;
                        }
                    }
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Fills GB_18030_Raw_Ranges and then GB_18030_Uni_Ranges from one resource stream, named
        /// by GetResID. Each block is a 4-byte count followed by that many 16-bit values. Passing
        /// true returns without loading.
        /// </summary>
        protected internal void LoadResources(bool bFinallize) {
            // The Unicode table is filled last, so its non-zero length is the "loaded" flag.
            // Checking it before locking avoids the lock on every construction, and the check is
            // repeated inside because another thread may finish loading meanwhile.
            if (((bFinallize == true) 
                        || (((__Global.GB_18030_Uni_Ranges != null) ? __Global.GB_18030_Uni_Ranges.Length : 0) > 0))) {
                return;
            }
            ushort Value;
            int I, J, K;
            byte[] Buff = null;
            string Name = this.GetResID();
            // The lock object is the runtime Type of this, so all instances of the same class wait
            // on one another while loading.
            Monitor.Enter(this.GetType());
            try {
                if ((((__Global.GB_18030_Uni_Ranges != null) ? __Global.GB_18030_Uni_Ranges.Length : 0) > 0)) {
                    return;
                }
                Assembly Asm = Assembly.GetExecutingAssembly();
                ResourceManager RM = new ResourceManager("MivaZo.ZalreNo.Unicode", Asm);
                Stream RS;
                try {
                    RS = RM.GetObject(Name) as Stream;
                }
                catch (Exception E) {
                    // The lookup failure is wrapped with the resource ID, so the caller sees which
                    // charset entry was missing; a null or empty stream below gets the same
                    // message.
                    throw new Exception(String.Format("Charset ID: \"{0}\" not defined in resource", Name), E);
                }
                if (((RS == null) 
                            || (RS.Length == 0))) { throw new Exception(String.Format("Charset ID: \"{0}\" not defined in resource", Name)); }
                RS.Position = 0;
                // The first 4 bytes give the number of 16-bit entries in the raw table. A count of
                // 0 is reported as a missing entry rather than producing an empty table.
                SBUtils.__Global.SetLength(ref Buff, 4);
                RS.Read(Buff, 0, 4);
                J = this.GetMetaClass().IntegerFromBytes(Buff, 0);
                if ((J == 0)) {
                    throw new Exception(String.Format("Charset ID: \"{0}\" not defined in resource", Name));
                }
                SBUtils.__Global.SetLength(ref Buff, (J * 2));
                RS.Read(Buff, 0, ((Buff != null) ? Buff.Length : 0));
                SBUtils.__Global.SetLength(ref __Global.GB_18030_Raw_Ranges, J);
                K = (J - 1);
                I = 0;
                if ((I <= K)) {
                    K = (K + 1);
                    do {
                        J = (I * 2);
                        // Two bytes per entry, low byte first: the bytes 0x34, 0x12 give 0x1234.
                        Value = ((ushort)(Buff[J] | (Buff[(J + 1)] << 8)));
                        __Global.GB_18030_Raw_Ranges[I] = Value;
                        I = (I + 1);
                    }
                    while ((I != K));
                }
                // The second block has the same layout and fills the Unicode table, whose even
                // indices line up pair for pair with the raw table.
                SBUtils.__Global.SetLength(ref Buff, 4);
                RS.Read(Buff, 0, 4);
                J = this.GetMetaClass().IntegerFromBytes(Buff, 0);
                if ((J == 0)) {
                    throw new Exception(String.Format("Charset ID: \"{0}\" not defined in resource", Name));
                }
                SBUtils.__Global.SetLength(ref Buff, (J * 2));
                RS.Read(Buff, 0, ((Buff != null) ? Buff.Length : 0));
                SBUtils.__Global.SetLength(ref __Global.GB_18030_Uni_Ranges, J);
                K = (J - 1);
                I = 0;
                if ((I <= K)) {
                    K = (K + 1);
                    do {
                        J = (I * 2);
                        Value = ((ushort)(Buff[J] | (Buff[(J + 1)] << 8)));
                        __Global.GB_18030_Uni_Ranges[I] = Value;
                        I = (I + 1);
                    }
                    while ((I != K));
                }
            }
            finally {
                Monitor.Exit(this.GetType());
            }
        }
        
        /// <summary>
        /// Empties both tables. Because LoadResources tests the Unicode table length, the next
        /// constructor call that loads will read the resource again.
        /// </summary>
        protected internal override void FinalizeCharset() {
            if ((((__Global.GB_18030_Raw_Ranges != null) ? __Global.GB_18030_Raw_Ranges.Length : 0) == 0)) {
                return;
            }
            SBUtils.__Global.SetLength(ref __Global.GB_18030_Raw_Ranges, 0);
            SBUtils.__Global.SetLength(ref __Global.GB_18030_Uni_Ranges, 0);
        }
        
        /// <summary>
        /// LoadResources returns at once when the tables are already filled, so constructing many
        /// instances reads the resource only once.
        /// </summary>
        public TPlGB_18030Code() : 
                base() {
            this.LoadResources(false);
        }
        
        public TPlGB_18030Code(bool NoInit) : 
                base(NoInit) {
            if ((NoInit == false)) {
                // Passing false makes LoadResources fill the tables unless they are already
                // loaded.
                this.LoadResources(false);
            }
        }
        
        public TPlGB_18030Code(int Shift) : 
                base(Shift) {
            this.LoadResources(false);
        }
        
        /// <summary>
        /// Every code point from 0x10000 to 0x10FFFF is accepted, since those are encoded by
        /// arithmetic alone. A BMP code point is accepted only if GetRegion finds it in a Unicode
        /// range, and 0x110000 and above are rejected.
        /// </summary>
        public override bool CanConvert(uint Char) {
            return ((Char < 1114112u) 
                        && ((Char < 65536u) ? (this.GetRegion(((int)(Char)), __Global.GB_18030_Uni_Ranges) >= 0) : true));
        }
        
        /// <summary>
        /// Returns 4 after putting four bytes into Buffer. Returns -1 and writes nothing when the
        /// code point is 0x110000 or above, or is a BMP code point in no range.
        /// </summary>
        public override int ConvertFromUCS(uint Char) {
            int I, J;
            byte[] Buff = new byte[4];
            int Result;
            if ((Char < 1114112u)) {
                if ((Char < 65536u)) {
                    I = this.GetRegion(((int)(Char)), __Global.GB_18030_Uni_Ranges);
                    if ((I >= 0)) {
                        
                        // The offset inside the Unicode range, added to the start of the raw range
                        // at the same even index I, gives the linear index.
                        Char = ((uint)(((Char - __Global.GB_18030_Uni_Ranges[I]) + __Global.GB_18030_Raw_Ranges[I])));
                        // The first byte is J plus whatever remains of the linear index after the
                        // three divisions below: 129 here for BMP code points, 144 for those
                        // beyond.
                        J = 129;
                    }
                    else {
                        Result = -1;
                        return Result;
                    }
                }
                else {
                    // Beyond the BMP the linear index is simply the offset from 0x10000. For
                    // example, U+10000 becomes 0, so each of bytes 1 to 3 is just its position's
                    // base and byte 0 is 144.
                    Char = ((uint)(Char - 65536u));
                    J = 144;
                }
                // Bytes 3, 2 and 1 are filled from the last: each takes its base plus the
                // remainder by its radix, and the quotient moves on to the next position. The loop
                // stops before byte 0, which is set after it.
                I = 3;
                if ((I >= 1)) {
                    do {
                        Buff[I] = ((byte)((__Global.GB_18030_Bases[I] + (Char % __Global.GB_18030_Ranges[I]))));
                        Char = ((uint)((Char / __Global.GB_18030_Ranges[I])));
                        I = (I - 1);
                    }
                    while ((I != 0));
                }
                Buff[0] = ((byte)((J + Char)));
                Result = 4;
                this.Buffer.Put(Buff, 0, Result);
            }
            else {
                Result = -1;
            }
            return Result;
        }
        
        /// <summary>
        /// Needs exactly four bytes. If they cannot all be read or any falls outside its position's
        /// range, every byte read is pushed back and it returns 0 with U+FFFD. A well-formed
        /// sequence whose index maps nowhere still returns 4, but with Char left at 65533.
        /// </summary>
        public override int ConvertToUCS(Stream Stream, out uint Char) {
            int I;
            bool IsExt;
            int[] Chars = new int[4];
            TSBBoolean OK = ((TSBBoolean)(false));
            Char = ((uint)(65533u));
            int Result = 0;
            // Stops at the first failed read, leaving Result as the count of bytes actually taken
            // from Buffer.
            for (;;) {
                if ((Result >= 4)) {
                    break;
                }
                Chars[Result] = this.Buffer.GetByte(Stream, ref OK);
                if (~OK) {
                    break;
                }
                Result = (Result + 1);
            }
            if (((bool)OK)) {
                I = 0;
                OK = ((TSBBoolean)(true));
                for (;;) {
                    if (!((I < 4) 
                                && ((bool)OK))) {
                        break;
                    }
                    // Each byte becomes an offset from its position's base, and any offset outside
                    // 0 to Ranges[I]-1 fails the whole sequence.
                    Chars[I] = (Chars[I] - __Global.GB_18030_Bases[I]);
                    OK = ((TSBBoolean)(((Chars[I] >= 0) 
                                && (Chars[I] < __Global.GB_18030_Ranges[I]))));
                    I = (I + 1);
                }
                if (((bool)OK)) {
                    
                    IsExt = false;
                    // First-byte offsets 0 to 4 are BMP sequences decoded through the range
                    // tables, 5 to 14 are rejected, and 15 and up lie beyond the BMP with the
                    // offset rebased to 0.
                    if ((Chars[0] >= 15)) {
                        Chars[0] = (Chars[0] - 15);
                    }
                    else if ((Chars[0] > 4)) {
                        OK = ((TSBBoolean)(false));
                    }
                    else {
                        IsExt = true;
                    }
                    if (((bool)OK)) {
                        // Mixed radix 10, 126, 10 for the last three positions. Offsets (15, 0, 0,
                        // 0) give Chars[0] = 0 and Char = 0, hence U+10000. Offsets (0, 0, 0, 5)
                        // give linear index 5, which is then looked up in the raw ranges.
                        Char = ((uint)((((((Chars[0] * 10) 
                                        + Chars[1]) 
                                        * 126) 
                                        + Chars[2]) 
                                        * 10) 
                                        + Chars[3]));
                        if (IsExt) {
                            I = this.GetRegion(((int)(Char)), __Global.GB_18030_Raw_Ranges);
                            if ((I >= 0)) {
                                Char = ((uint)(((Char - __Global.GB_18030_Raw_Ranges[I]) 
                                            + __Global.GB_18030_Uni_Ranges[I])));
                            }
                            else {
                                Char = ((uint)(65533u));
                                // invalid code
                            }
                        }
                        else if ((Char < 1048576u)) {
                            // 1048576 is the number of supplementary code points, so the sum stays
                            // at or below 0x10FFFF; larger indices decode to U+FFFD.
                            Char = ((uint)(Char + 65536u));
                        }
                        else {
                            Char = ((uint)(65533u));
                        }
                    }
                }
            }
            // ReturnByte is called once for each byte read before the loop exits, so Result is 0
            // on failure.
            if (~OK) {
                for (;;) {
                    if ((Result > 0)) {
                        this.Buffer.ReturnByte();
                        Result = (Result - 1);
                    }
                    else {
                        break;
                    }
                }
                Char = ((uint)(65533u));
            }
            return Result;
        }
        
        public override TPlCharset.MetaClass GetMetaClass() {
            return TPlGB_18030Code.MetaClass.instance;
        }
        
        /// <summary>
        /// Static shortcut to the MetaClass answer, which this class overrides to return true.
        /// </summary>
        protected internal static bool AllowSerializationData() {
            return TPlGB_18030Code.MetaClass.instance.AllowSerializationData();
        }
        
        [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
        public class MetaClass : SBChSConvBase.TPlCharset.MetaClass {
            
            internal static readonly TPlGB_18030Code.MetaClass instance = new TPlGB_18030Code.MetaClass();
            
            public static TPlGB_18030Code.MetaClass Instance {
                get {
                    return instance;
                }
            }
            
            public override Type ActualType {
                get {
                    return typeof(TPlGB_18030Code);
                }
            }
            
            public override object @new(int Shift) {
                return new TPlGB_18030Code(Shift);
            }
            
            public override object @new(bool NoInit) {
                return new TPlGB_18030Code(NoInit);
            }
            
            public override object @new() {
                return new TPlGB_18030Code();
            }
            
            protected internal MetaClass() : 
                    base() {
            }
            
            protected internal override bool AllowSerializationData() {
                return true;
            }
        }
    }
}
