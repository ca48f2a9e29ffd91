/*
 * Presents Big5-HKSCS as a mixed charset built from two existing sub-charsets, Big5 and the HKSCS
 * data table, by overriding the lookup hooks of TPlMixedCharset. The static constructor fills the
 * sub-charset table and then registers the singleton MetaClass, which acts as the factory that
 * builds instances through the three constructor overloads.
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
    public class TPlBigFiveHKSCS : SBChSConvBase.TPlMixedCharset {
        
        /// <summary>
        /// Sub-charset classes in the order GetCharsetClass hands them out; the length must equal
        /// GetCharsetsCount (2), because any index from 2 up would throw.
        /// </summary>
        private static readonly TPlCharset.MetaClass[] kk;
        
        protected internal override string GetAliases() {
            return "Big5HKSCS,Big5-HKSCS,Big5_HKSCS";
        }
        
        protected internal override TPlCharset.MetaClass GetCharsetClass(int Index) {
            return kk[Index];
        }
        
        protected internal override int GetCharsetsCount() {
            return 2;
        }
        
        /// <summary>
        /// Every sub-charset gets shift 0, so this class keeps no shift table, unlike its GBK and
        /// GB-18030 neighbours.
        /// </summary>
        protected internal override int GetCharsetShift(int Index) {
            return 0;
        }
        
        public override string GetCategory() {
            return "Chinese";
        }
        
        public override string GetDescription() {
            return "Chinese Traditional (Big5 HKSCS)";
        }
        
        public override TPlCharset.MetaClass GetMetaClass() {
            return TPlBigFiveHKSCS.MetaClass.instance;
        }
        
        public TPlBigFiveHKSCS() : 
                base() {
        }
        
        public TPlBigFiveHKSCS(int Shift) : 
                base(Shift) {
        }
        
        public TPlBigFiveHKSCS(bool NoInit) : 
                base(NoInit) {
        }
        
        [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
        public class MetaClass : SBChSConvBase.TPlMixedCharset.MetaClass {
            
            internal static readonly TPlBigFiveHKSCS.MetaClass instance = new TPlBigFiveHKSCS.MetaClass();
            
            public static TPlBigFiveHKSCS.MetaClass Instance {
                get {
                    return instance;
                }
            }
            
            public override Type ActualType {
                get {
                    return typeof(TPlBigFiveHKSCS);
                }
            }
            
            public override object @new(bool NoInit) {
                return new TPlBigFiveHKSCS(NoInit);
            }
            
            public override object @new(int Shift) {
                return new TPlBigFiveHKSCS(Shift);
            }
            
            public override object @new() {
                return new TPlBigFiveHKSCS();
            }
            
            protected internal MetaClass() : 
                    base() {
            }
        }
        /// <summary>
        /// Runs on the first creation of a TPlBigFiveHKSCS or the first use of its own static
        /// members. Touching only the nested MetaClass does not run it, so registration waits until
        /// then. The table is filled before RegisterCharset, so it already exists when the charset
        /// is registered.
        /// </summary>
        static TPlBigFiveHKSCS() {
            TPlCharset.MetaClass[] locala = new TPlCharset.MetaClass[2];
            locala[0] = csBigFive.TPlBigFive.MetaClass.Instance;
            locala[1] = csHKSCS.TPlHKSCSData.MetaClass.Instance;
            kk = locala;
            SBChSConvBase.__Global.RegisterCharset(SBChSCJK.TPlBigFiveHKSCS.MetaClass.Instance);
        }
    }
}
