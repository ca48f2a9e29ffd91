/*
 * Models GB-18030 as a mixed charset of five sub-charsets: ASCII, the GB-18030 data table, the GBK
 * data table, GB2312 and the algorithmic four-byte TPlGB_18030Code. Parallel class and shift
 * tables, indexed alike, are filled in the static constructor. The MetaClass singleton, which
 * creates instances, is registered only after that.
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
    public class TPlGB_18030 : SBChSConvBase.TPlMixedCharset {
        
        /// <summary>
        /// Order matters because GetCharsetClass and GetCharsetShift share the index. The four-byte
        /// code converter sits last at index 4, after the table-driven sub-charsets.
        /// </summary>
        private static readonly TPlCharset.MetaClass[] jy;
        
        /// <summary>
        /// Only GB2312 at index 3 gets shift 128; all other entries are 0. The length must stay
        /// equal to GetCharsetsCount (5).
        /// </summary>
        private static readonly int[] jz;
        
        protected internal override string GetAliases() {
            return "gb18030";
        }
        
        protected internal override TPlCharset.MetaClass GetCharsetClass(int Index) {
            return jy[Index];
        }
        
        protected internal override int GetCharsetsCount() {
            return 5;
        }
        
        protected internal override int GetCharsetShift(int Index) {
            return jz[Index];
        }
        
        public override string GetCategory() {
            return "Chinese";
        }
        
        public override string GetDescription() {
            return "Chinese Simplified (GB-18030)";
        }
        
        public override TPlCharset.MetaClass GetMetaClass() {
            return TPlGB_18030.MetaClass.instance;
        }
        
        public TPlGB_18030() : 
                base() {
        }
        
        public TPlGB_18030(int Shift) : 
                base(Shift) {
        }
        
        public TPlGB_18030(bool NoInit) : 
                base(NoInit) {
        }
        
        [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
        public class MetaClass : SBChSConvBase.TPlMixedCharset.MetaClass {
            
            internal static readonly TPlGB_18030.MetaClass instance = new TPlGB_18030.MetaClass();
            
            public static TPlGB_18030.MetaClass Instance {
                get {
                    return instance;
                }
            }
            
            public override Type ActualType {
                get {
                    return typeof(TPlGB_18030);
                }
            }
            
            public override object @new(bool NoInit) {
                return new TPlGB_18030(NoInit);
            }
            
            public override object @new(int Shift) {
                return new TPlGB_18030(Shift);
            }
            
            public override object @new() {
                return new TPlGB_18030();
            }
            
            protected internal MetaClass() : 
                    base() {
            }
        }
        /// <summary>
        /// Both tables are complete before RegisterCharset runs, so the registered charset can
        /// already answer GetCharsetClass and GetCharsetShift for indices 0 to 4.
        /// </summary>
        static TPlGB_18030() {
            TPlCharset.MetaClass[] localjy = new TPlCharset.MetaClass[5];
            localjy[0] = TPlASCII.MetaClass.Instance;
            localjy[1] = csGB_18030.TPlGB_18030Data.MetaClass.Instance;
            localjy[2] = csGBK.TPlGBKData.MetaClass.Instance;
            localjy[3] = csGB_2312.TPlGB_2312.MetaClass.Instance;
            localjy[4] = SBChSCJK.TPlGB_18030Code.MetaClass.Instance;
            jy = localjy;
            int[] localjz = new int[5];
            localjz[0] = 0;
            localjz[1] = 0;
            localjz[2] = 0;
            localjz[3] = 128;
            localjz[4] = 0;
            jz = localjz;
            SBChSConvBase.__Global.RegisterCharset(SBChSCJK.TPlGB_18030.MetaClass.Instance);
        }
    }
}
