/*
 * Describes GBK/GB2312 as a mixed charset of three sub-charsets, ASCII, the GBK data table and
 * GB2312, each paired with a shift value. The static constructor builds two parallel tables, one
 * of classes and one of shifts, indexed alike. It then registers the singleton MetaClass, which
 * serves as the instance factory.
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
    public class TPlGBK : SBChSConvBase.TPlMixedCharset {
        
        /// <summary>
        /// Index i here and index i in jt describe the same sub-charset, and both arrays must hold
        /// exactly GetCharsetsCount (3) entries.
        /// </summary>
        private static readonly SBChSConvBase.TPlCharset.MetaClass[] js;
        
        /// <summary>
        /// Shift per sub-charset, read by GetCharsetShift: 0 for ASCII and the GBK data, 128 for
        /// GB2312 at index 2.
        /// </summary>
        private static readonly int[] jt;
        
        protected internal override string GetAliases() {
            return "gbk,gb2312,chinese,cn-gb,csgb2312,csgb231280,csiso58,gb231280,gb_2312-80,gb2312-80,iso-ir-58,cp936,936";
        }
        
        protected internal override TPlCharset.MetaClass GetCharsetClass(int Index) {
            return js[Index];
        }
        
        protected internal override int GetCharsetsCount() {
            return 3;
        }
        
        protected internal override int GetCharsetShift(int Index) {
            return jt[Index];
        }
        
        public override string GetCategory() {
            return "Chinese";
        }
        
        public override string GetDescription() {
            return "Chinese Simplified (GBK/GB2312)";
        }
        
        public override TPlCharset.MetaClass GetMetaClass() {
            return TPlGBK.MetaClass.instance;
        }
        
        public TPlGBK() : 
                base() {
        }
        
        public TPlGBK(int Shift) : 
                base(Shift) {
        }
        
        public TPlGBK(bool NoInit) : 
                base(NoInit) {
        }
        
        [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
        public class MetaClass : SBChSConvBase.TPlMixedCharset.MetaClass {
            
            internal static readonly TPlGBK.MetaClass instance = new TPlGBK.MetaClass();
            
            public static TPlGBK.MetaClass Instance {
                get {
                    return instance;
                }
            }
            
            public override Type ActualType {
                get {
                    return typeof(TPlGBK);
                }
            }
            
            public override object @new(bool NoInit) {
                return new TPlGBK(NoInit);
            }
            
            public override object @new(int Shift) {
                return new TPlGBK(Shift);
            }
            
            public override object @new() {
                return new TPlGBK();
            }
            
            protected internal MetaClass() : 
                    base() {
            }
        }
        static TPlGBK() {
            TPlCharset.MetaClass[] localjs = new TPlCharset.MetaClass[3];
            localjs[0] = TPlASCII.MetaClass.Instance;
            localjs[1] = csGBK.TPlGBKData.MetaClass.Instance;
            localjs[2] = csGB_2312.TPlGB_2312.MetaClass.Instance;
            js = localjs;
            // Filled in the same order as js, so that GetCharsetShift(2) returns 128 for the
            // GB2312 entry; reordering one array without the other would pair shifts with the
            // wrong sub-charset.
            int[] localjt = new int[3];
            localjt[0] = 0;
            localjt[1] = 0;
            localjt[2] = 128;
            jt = localjt;
            SBChSConvBase.__Global.RegisterCharset(SBChSCJK.TPlGBK.MetaClass.Instance);
        }
    }
}
