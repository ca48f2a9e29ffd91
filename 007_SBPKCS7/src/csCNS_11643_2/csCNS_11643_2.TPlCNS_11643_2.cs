/*
 * Declares a table charset class paired with a metaclass singleton that builds instances through
 * three @new overloads matching its constructors. Nothing in the class calls RegisterCharset or
 * overrides aliases, category or description. Resource loading, caching and conversion are
 * inherited from TPlTableCharset.
 */
using System;
using SBUtils;
using SBChSConvBase;
namespace csCNS_11643_2
{
    public class TPlCNS_11643_2 : TPlTableCharset
    {
        public override TPlCharset.MetaClass GetMetaClass()
        {
            return csCNS_11643_2.TPlCNS_11643_2.MetaClass.instance;
        }
        public TPlCNS_11643_2() : base()
        {
        }
        public TPlCNS_11643_2(int Shift) : base(Shift)
        {
        }
        public TPlCNS_11643_2(bool NoInit) : base(NoInit)
        {
        }
        /// <summary>
        /// GetMetaClass hands out this singleton, and its inherited AllowSerializationData returns
        /// true, so the parameterless constructor loads the resource table and builds the reverse
        /// map.
        /// </summary>
        public new class MetaClass : TPlTableCharset.MetaClass
        {
            protected internal MetaClass() : base()
            {
            }
            public static new csCNS_11643_2.TPlCNS_11643_2.MetaClass Instance
            {
                get
                {
                    return csCNS_11643_2.TPlCNS_11643_2.MetaClass.instance;
                }
            }
            internal static new readonly csCNS_11643_2.TPlCNS_11643_2.MetaClass instance = new csCNS_11643_2.TPlCNS_11643_2.MetaClass();
            public override Type ActualType
            {
                get
                {
                    return typeof(csCNS_11643_2.TPlCNS_11643_2);
                }
            }
            public override object @new(Boolean NoInit)
            {
                return new csCNS_11643_2.TPlCNS_11643_2(NoInit);
            }
            public override object @new(int Shift)
            {
                return new csCNS_11643_2.TPlCNS_11643_2(Shift);
            }
            public override object @new()
            {
                return new csCNS_11643_2.TPlCNS_11643_2();
            }
        }
    }
}
