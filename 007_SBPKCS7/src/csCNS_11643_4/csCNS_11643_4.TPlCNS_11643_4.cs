/*
 * Declares a table charset class and a metaclass singleton that creates it through three @new
 * overloads mirroring the constructors. No static constructor registers it, and aliases, category
 * and description are not overridden here. Table loading, caching and conversion are inherited
 * from TPlTableCharset.
 */
using System;
using SBUtils;
using SBChSConvBase;
namespace csCNS_11643_4
{
    public class TPlCNS_11643_4 : TPlTableCharset
    {
        public override TPlCharset.MetaClass GetMetaClass()
        {
            return csCNS_11643_4.TPlCNS_11643_4.MetaClass.instance;
        }
        public TPlCNS_11643_4() : base()
        {
        }
        public TPlCNS_11643_4(int Shift) : base(Shift)
        {
        }
        public TPlCNS_11643_4(bool NoInit) : base(NoInit)
        {
        }
        /// <summary>
        /// As the object GetMetaClass returns, this singleton answers AllowSerializationData with
        /// the inherited true, so the resource table is loaded on full construction.
        /// </summary>
        public new class MetaClass : TPlTableCharset.MetaClass
        {
            protected internal MetaClass() : base()
            {
            }
            public static new csCNS_11643_4.TPlCNS_11643_4.MetaClass Instance
            {
                get
                {
                    return csCNS_11643_4.TPlCNS_11643_4.MetaClass.instance;
                }
            }
            internal static new readonly csCNS_11643_4.TPlCNS_11643_4.MetaClass instance = new csCNS_11643_4.TPlCNS_11643_4.MetaClass();
            public override Type ActualType
            {
                get
                {
                    return typeof(csCNS_11643_4.TPlCNS_11643_4);
                }
            }
            public override object @new(Boolean NoInit)
            {
                return new csCNS_11643_4.TPlCNS_11643_4(NoInit);
            }
            public override object @new(int Shift)
            {
                return new csCNS_11643_4.TPlCNS_11643_4(Shift);
            }
            public override object @new()
            {
                return new csCNS_11643_4.TPlCNS_11643_4();
            }
        }
    }
}
