/*
 * Defines the Armenian charset as a subclass of TPlASCII. It changes only the alias, category and
 * description, and its static constructor registers its own metaclass singleton. It inherits
 * TPlASCII's additional Unicode-to-byte entries and TPlTableCharset's table loading, which is
 * keyed by this instance's GetResID().
 */
using System;
using SBUtils;
using SBChSConvBase;
namespace csARMSCII_8
{
    public class TPlARMSCII_8 : TPlASCII
    {
        static TPlARMSCII_8()
        {
            SBChSConvBase.__Global.RegisterCharset(TPlARMSCII_8.MetaClass.Instance);
        }

        protected internal override string GetAliases()
        {
            return "armscii-8";
        }
        public override string GetCategory()
        {
            return "South European";
        }
        public override string GetDescription()
        {
            return "Armenian (ARMSCII-8)";
        }
        public override TPlCharset.MetaClass GetMetaClass()
        {
            return TPlARMSCII_8.MetaClass.instance;
        }
        public TPlARMSCII_8() : base()
        {
        }
        public TPlARMSCII_8(int Shift) : base(Shift)
        {
        }
        public TPlARMSCII_8(bool NoInit) : base(NoInit)
        {
        }
        public new class MetaClass : TPlASCII.MetaClass
        {
            protected internal MetaClass() : base()
            {
            }
            public static new TPlARMSCII_8.MetaClass Instance
            {
                get
                {
                    return TPlARMSCII_8.MetaClass.instance;
                }
            }
            internal static new readonly TPlARMSCII_8.MetaClass instance = new TPlARMSCII_8.MetaClass();
            public override Type ActualType
            {
                get
                {
                    return typeof(TPlARMSCII_8);
                }
            }
            public override object @new(Boolean NoInit)
            {
                return new TPlARMSCII_8(NoInit);
            }
            public override object @new(int Shift)
            {
                return new TPlARMSCII_8(Shift);
            }
            public override object @new()
            {
                return new TPlARMSCII_8();
            }
        }
    }
}
