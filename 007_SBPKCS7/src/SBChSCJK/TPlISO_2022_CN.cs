/*
 * Defines ISO-2022-CN for the shared ISO-2022 converter by supplying lookup tables. There are four
 * sub-charsets (ASCII, GB2312, CNS 11643 planes 1 and 2), each with a designation escape and a
 * group number. Each group has a locking-shift string and a single-shift string. All tables are
 * filled in the static constructor before the MetaClass singleton is registered.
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
    public class TPlISO_2022_CN : TPlCustomISO_2022Charset {
        
        /// <summary>
        /// Indexed by charset number in step with kb and kc; GetCharsetsCount (4) must equal the
        /// length of all three.
        /// </summary>
        private static readonly TPlCharset.MetaClass[] ka;
        
        /// <summary>
        /// Designation escape per charset; ASCII has none and is given an empty string.
        /// </summary>
        private static readonly string[] kb;
        
        /// <summary>
        /// Group per charset: ASCII is alone in 0, GB2312 and CNS plane 1 share 1, and CNS plane 2
        /// is alone in 2. Every value must stay below GetGroupsCount (3), since it indexes kd and
        /// ke.
        /// </summary>
        private static readonly int[] kc;
        
        /// <summary>
        /// Locking shift per group: SI (0x0F) for group 0 and SO (0x0E) for group 1. Group 2 has an
        /// empty string, so it has no locking shift.
        /// </summary>
        private static readonly string[] kd;
        
        /// <summary>
        /// Single shift per group. Only group 2 has one, ESC N, so CNS plane 2 can be reached only
        /// by a single shift.
        /// </summary>
        private static readonly string[] ke;
        
        protected internal override string GetAliases() {
            return "iso-2022-cn";
        }
        
        protected internal override TPlCharset.MetaClass GetCharsetClass(int Index) {
            return ka[Index];
        }
        
        protected internal override int GetCharsetsCount() {
            return 4;
        }
        
        protected internal override string GetCharsetDesignationString(int Index) {
            return kb[Index];
        }
        
        protected internal override int GetCharsetGroup(int Index) {
            return kc[Index];
        }
        
        protected internal override int GetGroupsCount() {
            return 3;
        }
        
        protected internal override string GetGroupShiftString(int GroupIndex) {
            return kd[GroupIndex];
        }
        
        protected internal override string GetGroupSingleShiftString(int GroupIndex) {
            return ke[GroupIndex];
        }
        
        public override string GetCategory() {
            return "Chinese";
        }
        
        public override string GetDescription() {
            return "Chinese Simplified (ISO-2022-CN)";
        }
        
        public override TPlCharset.MetaClass GetMetaClass() {
            return TPlISO_2022_CN.MetaClass.instance;
        }
        
        public TPlISO_2022_CN() : 
                base() {
        }
        
        public TPlISO_2022_CN(bool NoInit) : 
                base(NoInit) {
        }
        
        public TPlISO_2022_CN(int Shift) : 
                base(Shift) {
        }
        
        [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
        public class MetaClass : TPlCustomISO_2022Charset.MetaClass {
            
            internal static readonly TPlISO_2022_CN.MetaClass instance = new TPlISO_2022_CN.MetaClass();
            
            public static TPlISO_2022_CN.MetaClass Instance {
                get {
                    return instance;
                }
            }
            
            public override Type ActualType {
                get {
                    return typeof(TPlISO_2022_CN);
                }
            }
            
            public override object @new(int Shift) {
                return new TPlISO_2022_CN(Shift);
            }
            
            public override object @new(bool NoInit) {
                return new TPlISO_2022_CN(NoInit);
            }
            
            public override object @new() {
                return new TPlISO_2022_CN();
            }
            
            protected internal MetaClass() : 
                    base() {
            }
        }
        /// <summary>
        /// The four per-charset arrays and the three per-group arrays must keep these lengths and
        /// this order, since the getters index them directly without bounds checks.
        /// </summary>
        static TPlISO_2022_CN() {
            TPlCharset.MetaClass[] locala = new TPlCharset.MetaClass[4];
            locala[0] = TPlASCII.MetaClass.Instance;
            locala[1] = csGB_2312.TPlGB_2312.MetaClass.Instance;
            locala[2] = csCNS_11643_1.TPlCNS_11643_1.MetaClass.Instance;
            locala[3] = csCNS_11643_2.TPlCNS_11643_2.MetaClass.Instance;
            ka = locala;
            string[] localb = new string[4];
            localb[0] = "";
            localb[1] = "\x1B$)A";
            localb[2] = "\x1B$)G";
            localb[3] = "\x1B$*H";
            kb = localb;
            int[] localc = new int[4];
            localc[0] = 0;
            localc[1] = 1;
            localc[2] = 1;
            localc[3] = 2;
            kc = localc;
            string[] locald = new string[3];
            locald[0] = "\x0F";
            locald[1] = "\x0E";
            locald[2] = "";
            kd = locald;
            string[] locale = new string[3];
            locale[0] = "";
            locale[1] = "";
            locale[2] = "\x1BN";
            ke = locale;
            SBChSConvBase.__Global.RegisterCharset(SBChSCJK.TPlISO_2022_CN.MetaClass.Instance);
        }
    }
}
