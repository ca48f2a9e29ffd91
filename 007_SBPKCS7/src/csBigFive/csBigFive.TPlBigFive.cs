/*
 * Defines the Big5 table charset, which its static constructor registers with the global charset
 * registry under the listed aliases. It does not override GetAdditionalFromUCS, so its reverse map
 * is built only from the resource table. Loading, caching and conversion are all inherited from
 * TPlTableCharset.
 */
using System;
using SBUtils;
using SBChSConvBase;
namespace csBigFive
{
    public class TPlBigFive : TPlTableCharset
    {
        static TPlBigFive()
        {
            SBChSConvBase.__Global.RegisterCharset(TPlBigFive.MetaClass.Instance);
        }

        protected internal override string GetAliases()
        {
            return "big5,csbig5,cn-big5,x-x-big5,cp950,950";
        }
        public override string GetCategory()
        {
            return "Chinese";
        }
        public override string GetDescription()
        {
            return "Chinese Traditional (Big5)";
        }
        public override TPlCharset.MetaClass GetMetaClass()
        {
            return TPlBigFive.MetaClass.instance;
        }
        public TPlBigFive() : base()
        {
        }
        public TPlBigFive(int Shift) : base(Shift)
        {
        }
        public TPlBigFive(bool NoInit) : base(NoInit)
        {
        }
        /// <summary>
        /// Its singleton is what GetMetaClass returns, so TPlTableCharset asks this object whether
        /// the resource may be loaded. The answer is the inherited true from
        /// TPlTableCharset.MetaClass.
        /// </summary>
        public new class MetaClass : TPlTableCharset.MetaClass
        {
            protected internal MetaClass() : base()
            {
            }
            public static new TPlBigFive.MetaClass Instance
            {
                get
                {
                    return TPlBigFive.MetaClass.instance;
                }
            }
            internal static new readonly TPlBigFive.MetaClass instance = new TPlBigFive.MetaClass();
            public override Type ActualType
            {
                get
                {
                    return typeof(TPlBigFive);
                }
            }
            public override object @new(Boolean NoInit)
            {
                return new TPlBigFive(NoInit);
            }
            public override object @new(int Shift)
            {
                return new TPlBigFive(Shift);
            }
            public override object @new()
            {
                return new TPlBigFive();
            }
        }
    }
}
