/*
 * Defines ISO-2022-CN-EXT in the same table-driven way as ISO-2022-CN, extended to nine
 * sub-charsets in four groups. ASCII, GB2312 and CNS 11643 planes 1 and 2 keep the same
 * designations and groups as in ISO-2022-CN. CNS planes 3 to 7 form a fourth group that has only a
 * single shift. The static constructor fills every table and then registers the MetaClass
 * singleton.
 */
namespace SBChSCJK
{
    using System;
    using System.Runtime.InteropServices;
    using SBChSConvBase;
    using SBCodecCommon;
    using SBConstants;
    using SBUtils;
    
    
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public class TPlISO_2022_CN_EXT : TPlCustomISO_2022Charset {
        
        /// <summary>
        /// Charset classes by number; kg and kh use the same index, and GetCharsetsCount (9) must
        /// equal all three lengths.
        /// </summary>
        private static readonly TPlCharset.MetaClass[] kf;
        
        /// <summary>
        /// Designation escape per charset; ASCII's is empty, and CNS planes 3 to 7 each get their
        /// own final character.
        /// </summary>
        private static readonly string[] kg;
        
        /// <summary>
        /// Group per charset: 0 for ASCII, 1 for GB2312 and CNS plane 1, 2 for plane 2, and 3 for
        /// planes 3 to 7. Values must stay below GetGroupsCount (4).
        /// </summary>
        private static readonly int[] kh;
        
        /// <summary>
        /// Locking shift per group: SI for group 0 and SO for group 1. Groups 2 and 3 have empty
        /// strings, so neither has a locking shift.
        /// </summary>
        private static readonly string[] ki;
        
        /// <summary>
        /// Single shift per group: ESC N for group 2 and ESC O for group 3. Those groups are
        /// reached only this way, one character at a time.
        /// </summary>
        private static readonly string[] kj;
        
        protected internal override string GetAliases() {
            return "iso-2022-cn-ext";
        }
        
        protected internal override TPlCharset.MetaClass GetCharsetClass(int Index) {
            return kf[Index];
        }
        
        protected internal override int GetCharsetsCount() {
            return 9;
        }
        
        protected internal override string GetCharsetDesignationString(int Index) {
            return kg[Index];
        }
        
        protected internal override int GetCharsetGroup(int Index) {
            return kh[Index];
        }
        
        protected internal override int GetGroupsCount() {
            return 4;
        }
        
        protected internal override string GetGroupShiftString(int GroupIndex) {
            return ki[GroupIndex];
        }
        
        protected internal override string GetGroupSingleShiftString(int GroupIndex) {
            return kj[GroupIndex];
        }
        
        public override string GetCategory() {
            return "Chinese";
        }
        
        public override string GetDescription() {
            return "Chinese Simplified (ISO-2022-CN-EXT)";
        }
        
        public override TPlCharset.MetaClass GetMetaClass() {
            return TPlISO_2022_CN_EXT.MetaClass.instance;
        }
        
        public TPlISO_2022_CN_EXT() : 
                base() {
        }
        
        public TPlISO_2022_CN_EXT(bool NoInit) : 
                base(NoInit) {
        }
        
        public TPlISO_2022_CN_EXT(int Shift) : 
                base(Shift) {
        }
        
        [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
        public class MetaClass : TPlCustomISO_2022Charset.MetaClass {
            
            internal static readonly TPlISO_2022_CN_EXT.MetaClass instance = new TPlISO_2022_CN_EXT.MetaClass();
            
            public static TPlISO_2022_CN_EXT.MetaClass Instance {
                get {
                    return instance;
                }
            }
            
            public override Type ActualType {
                get {
                    return typeof(TPlISO_2022_CN_EXT);
                }
            }
            
            public override object @new(int Shift) {
                return new TPlISO_2022_CN_EXT(Shift);
            }
            
            public override object @new(bool NoInit) {
                return new TPlISO_2022_CN_EXT(NoInit);
            }
            
            public override object @new() {
                return new TPlISO_2022_CN_EXT();
            }
            
            protected internal MetaClass() : 
                    base() {
            }
        }
        /// <summary>
        /// Adding a charset means extending kf, kg and kh together and raising GetCharsetsCount. A
        /// new group needs entries in ki and kj and a larger GetGroupsCount.
        /// </summary>
        static TPlISO_2022_CN_EXT() {
            TPlCharset.MetaClass[] locala = new TPlCharset.MetaClass[9];
            locala[0] = TPlASCII.MetaClass.Instance;
            locala[1] = csGB_2312.TPlGB_2312.MetaClass.Instance;
            locala[2] = csCNS_11643_1.TPlCNS_11643_1.MetaClass.Instance;
            locala[3] = csCNS_11643_2.TPlCNS_11643_2.MetaClass.Instance;
            locala[4] = csCNS_11643_3.TPlCNS_11643_3.MetaClass.Instance;
            locala[5] = csCNS_11643_4.TPlCNS_11643_4.MetaClass.Instance;
            locala[6] = csCNS_11643_5.TPlCNS_11643_5.MetaClass.Instance;
            locala[7] = csCNS_11643_6.TPlCNS_11643_6.MetaClass.Instance;
            locala[8] = csCNS_11643_7.TPlCNS_11643_7.MetaClass.Instance;
            kf = locala;
            string[] localb = new string[9];
            localb[0] = "";
            localb[1] = "\x1B$)A";
            localb[2] = "\x1B$)G";
            localb[3] = "\x1B$*H";
            localb[4] = "\x1B$+I";
            localb[5] = "\x1B$+J";
            localb[6] = "\x1B$+K";
            localb[7] = "\x1B$+L";
            localb[8] = "\x1B$+M";
            kg = localb;
            int[] localc = new int[9];
            localc[0] = 0;
            localc[1] = 1;
            localc[2] = 1;
            localc[3] = 2;
            localc[4] = 3;
            localc[5] = 3;
            localc[6] = 3;
            localc[7] = 3;
            localc[8] = 3;
            kh = localc;
            string[] locald = new string[4];
            locald[0] = "\x0F";
            locald[1] = "\x0E";
            locald[2] = "";
            locald[3] = "";
            ki = locald;
            string[] locale = new string[4];
            locale[0] = "";
            locale[1] = "";
            locale[2] = "\x1BN";
            locale[3] = "\x1BO";
            kj = locale;
            SBChSConvBase.__Global.RegisterCharset(SBChSCJK.TPlISO_2022_CN_EXT.MetaClass.Instance);
        }
    }
}
