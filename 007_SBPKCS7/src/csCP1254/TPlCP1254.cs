/*
 * Provides the Turkish Windows-1254 charset on TPlASCII, with South European as its category. The
 * static constructor hands the nested MetaClass singleton to the global registry. The metaclass
 * then serves as both type descriptor and factory for the three constructor forms.
 */
namespace csCP1254
{

    public class TPlCP1254 : SBChSConvBase.TPlASCII
    {
        /// <summary>
        /// Runs once, before the first TPlCP1254 is created or any of its static members is used;
        /// merely reading the nested MetaClass.Instance does not run it.
        /// </summary>
        static TPlCP1254()
        {

            SBChSConvBase.__Global.RegisterCharset(TPlCP1254.MetaClass.Instance);

        }


        protected internal override string GetAliases()
        {
            // Four names, separated by commas without spaces.
            return "windows-1254,x-cp1254,cp1254,1254";
        }


        public override string GetCategory()
        {
            return "South European";
        }


        public override string GetDescription()
        {
            return "Turkish (Windows-1254)";
        }


        public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
        {
            return TPlCP1254.MetaClass.instance;
        }


        public TPlCP1254()
        {
        }


        public TPlCP1254(int Shift) : 
                base(Shift)
        {
        }


        public TPlCP1254(bool NoInit) : 
                base(NoInit)
        {
        }

        public class MetaClass : SBChSConvBase.TPlASCII.MetaClass
        {
            protected internal MetaClass()
            {
            }


            /// <summary>
            /// Public accessor for the singleton. The static constructor uses it, while
            /// GetMetaClass reads the internal field directly; both give the same object.
            /// </summary>
            public static csCP1254.TPlCP1254.MetaClass Instance
            {
                get
                {
                    return TPlCP1254.MetaClass.instance;
                }
            }


            internal readonly static TPlCP1254.MetaClass instance = new TPlCP1254.MetaClass();


            public override System.Type ActualType
            {
                get
                {
                    return typeof(csCP1254.TPlCP1254);
                }
            }


            public override object @new(bool NoInit)
            {
                return new TPlCP1254(NoInit);
            }


            public override object @new(int Shift)
            {
                return new TPlCP1254(Shift);
            }


            public override object @new()
            {
                return new TPlCP1254();
            }

        }

    }

}
