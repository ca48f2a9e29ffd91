/*
 * Describes the Western European Windows-1252 charset on top of TPlASCII and registers it through
 * its nested MetaClass singleton when the type is first initialized. The category and description
 * strings give readable labels, and the alias list gives alternative names for the same charset.
 * Instances share one metaclass object, which also serves as their factory.
 */
namespace csCP1252
{

    public class TPlCP1252 : SBChSConvBase.TPlASCII
    {
        /// <summary>
        /// Passes MetaClass.Instance rather than a new MetaClass, so the registry holds the same
        /// object that GetMetaClass returns from every instance.
        /// </summary>
        static TPlCP1252()
        {

            SBChSConvBase.__Global.RegisterCharset(TPlCP1252.MetaClass.Instance);

        }


        protected internal override string GetAliases()
        {
            // Same four-name pattern as the other Windows code pages: windows-, x-cp and cp
            // prefixes, then the plain number.
            return "windows-1252,x-cp1252,cp1252,1252";
        }


        public override string GetCategory()
        {
            return "Western European";
        }


        public override string GetDescription()
        {
            return "Western European (Windows-1252)";
        }


        public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
        {
            return TPlCP1252.MetaClass.instance;
        }


        public TPlCP1252()
        {
        }


        public TPlCP1252(int Shift) : 
                base(Shift)
        {
        }


        public TPlCP1252(bool NoInit) : 
                base(NoInit)
        {
        }

        public class MetaClass : SBChSConvBase.TPlASCII.MetaClass
        {
            protected internal MetaClass()
            {
            }


            public static csCP1252.TPlCP1252.MetaClass Instance
            {
                get
                {
                    return TPlCP1252.MetaClass.instance;
                }
            }


            /// <summary>
            /// Initialized before first use of the nested type, which at the latest is when the
            /// outer static constructor reads Instance.
            /// </summary>
            internal readonly static TPlCP1252.MetaClass instance = new TPlCP1252.MetaClass();


            public override System.Type ActualType
            {
                get
                {
                    return typeof(csCP1252.TPlCP1252);
                }
            }


            public override object @new(bool NoInit)
            {
                return new TPlCP1252(NoInit);
            }


            public override object @new(int Shift)
            {
                return new TPlCP1252(Shift);
            }


            public override object @new()
            {
                return new TPlCP1252();
            }

        }

    }
}
