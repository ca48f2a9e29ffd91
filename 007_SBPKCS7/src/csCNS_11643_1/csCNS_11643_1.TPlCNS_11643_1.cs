/*
 * Declares a table charset class with its own metaclass singleton whose @new overloads mirror the
 * three constructors. The class has no static constructor calling RegisterCharset and overrides no
 * alias, category or description. Loading and conversion are inherited from TPlTableCharset.
 */
using System;
using SBUtils;
using SBChSConvBase;
namespace csCNS_11643_1
{
    public class TPlCNS_11643_1 : TPlTableCharset
    {
        public override TPlCharset.MetaClass GetMetaClass()
        {
            return TPlCNS_11643_1.MetaClass.instance;
        }
        public TPlCNS_11643_1() : base()
        {
        }
        public TPlCNS_11643_1(int Shift) : base(Shift)
        {
        }
        public TPlCNS_11643_1(bool NoInit) : base(NoInit)
        {
        }
        /// <summary>
        /// Because GetMetaClass returns this singleton, GetConversionTable uses its inherited
        /// AllowSerializationData, which returns true, so the resource table is loaded.
        /// </summary>
        public new class MetaClass : TPlTableCharset.MetaClass
        {
            protected internal MetaClass() : base()
            {
            }
            public static new TPlCNS_11643_1.MetaClass Instance
            {
                get
                {
                    return TPlCNS_11643_1.MetaClass.instance;
                }
            }
            internal static new readonly TPlCNS_11643_1.MetaClass instance = new TPlCNS_11643_1.MetaClass();
            public override Type ActualType
            {
                get
                {
                    return typeof(TPlCNS_11643_1);
                }
            }
            public override object @new(Boolean NoInit)
            {
                return new TPlCNS_11643_1(NoInit);
            }
            public override object @new(int Shift)
            {
                return new TPlCNS_11643_1(Shift);
            }
            public override object @new()
            {
                return new TPlCNS_11643_1();
            }
        }
    }
}
