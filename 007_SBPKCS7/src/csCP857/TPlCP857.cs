/*
 * Defines the Turkish IBM-857 charset, categorised as South European, as a TPlASCII subclass. The
 * static constructor hands the nested MetaClass singleton to the registry. The metaclass names the
 * concrete type and builds instances.
 */
namespace csCP857
{

    public class TPlCP857 : SBChSConvBase.TPlASCII
    {
        /// <summary>
        /// Registers the shared singleton once, at type initialization of TPlCP857.
        /// </summary>
        static TPlCP857()
        {

            SBChSConvBase.__Global.RegisterCharset(TPlCP857.MetaClass.Instance);

        }


        protected internal override string GetAliases()
        {
            // Three comma-separated aliases ending in 857.
            return "ibm857,cp857,857";
        }


        public override string GetCategory()
        {
            return "South European";
        }


        public override string GetDescription()
        {
            return "Turkish (IBM-857)";
        }


        public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
        {
            return TPlCP857.MetaClass.instance;
        }


        public TPlCP857()
        {
        }


        public TPlCP857(int Shift) : 
                base(Shift)
        {
        }


        public TPlCP857(bool NoInit) : 
                base(NoInit)
        {
        }

        public class MetaClass : SBChSConvBase.TPlASCII.MetaClass
        {
            protected internal MetaClass()
            {
            }


            public static csCP857.TPlCP857.MetaClass Instance
            {
                get
                {
                    return TPlCP857.MetaClass.instance;
                }
            }


            internal readonly static TPlCP857.MetaClass instance = new TPlCP857.MetaClass();


            public override System.Type ActualType
            {
                get
                {
                    return typeof(csCP857.TPlCP857);
                }
            }


            public override object @new(bool NoInit)
            {
                return new TPlCP857(NoInit);
            }


            public override object @new(int Shift)
            {
                return new TPlCP857(Shift);
            }


            public override object @new()
            {
                return new TPlCP857();
            }

        }

    }

}
