/*
 * Defines the US-ASCII table charset. Its static constructor registers the metaclass singleton
 * with the global charset registry. The nested metaclass creates instances through the same three
 * constructors the class exposes. Decoding and encoding come from TPlTableCharset, which loads the
 * conversion table for this instance's resource ID. This class adds only the alias list, a
 * category, a description and the additional Unicode-to-byte entries held in
 * __Global.ASCIIAdditionalFromUCS.
 */
using System;
using SBUtils;
namespace SBChSConvBase
{
    public class TPlASCII : TPlTableCharset
    {
        static TPlASCII()
        {
            __Global.RegisterCharset(TPlASCII.MetaClass.Instance);
        }

        protected internal override string GetAliases()
        {
            return "us-ascii,ansi_x3.4-1968,ansi_x3.4-1986,iso_646.irv:1991,ascii,iso646-us,us,ibm367,cp367,csascii,20127";
        }
        protected internal override byte[] GetAdditionalFromUCS()
        {
            // GenerateBackTable reads this array as 3-byte records and applies each entry only to
            // code points above MaxDirectMapped whose slot is still empty.
            return (byte[])__Global.ASCIIAdditionalFromUCS;
        }
        public override string GetCategory()
        {
            return "United States";
        }
        public override string GetDescription()
        {
            return "US-ASCII (7 bit)";
        }
        public override TPlCharset.MetaClass GetMetaClass()
        {
            return TPlASCII.MetaClass.instance;
        }
        public TPlASCII() : base()
        {
        }
        public TPlASCII(int Shift) : base(Shift)
        {
        }
        public TPlASCII(bool NoInit) : base(NoInit)
        {
        }
        /// <summary>
        /// Hides the base metaclass with new, so TPlASCII.MetaClass.Instance is this type's
        /// singleton. GetMetaClass returns the same object through its override, and
        /// TPlTableCharset uses that object to decide whether the resource table may be loaded.
        /// </summary>
        public new class MetaClass : TPlTableCharset.MetaClass
        {
            protected internal MetaClass() : base()
            {
            }
            public static new TPlASCII.MetaClass Instance
            {
                get
                {
                    return TPlASCII.MetaClass.instance;
                }
            }
            internal static new readonly TPlASCII.MetaClass instance = new TPlASCII.MetaClass();
            public override Type ActualType
            {
                get
                {
                    return typeof(TPlASCII);
                }
            }
            public override object @new(Boolean NoInit)
            {
                return new TPlASCII(NoInit);
            }
            public override object @new(int Shift)
            {
                return new TPlASCII(Shift);
            }
            public override object @new()
            {
                return new TPlASCII();
            }
        }
    }
}
