/*
 * Supplies the Western European IBM-850 charset as a TPlASCII subclass that registers itself
 * through its nested MetaClass singleton. Only names and the metaclass link are added here. The
 * metaclass builds instances in three constructor forms.
 */
namespace csCP850
{

    public class TPlCP850 : SBChSConvBase.TPlASCII
    {
        /// <summary>
        /// Registers once, when TPlCP850 is first initialized, whether by direct construction or
        /// through MetaClass.@new.
        /// </summary>
        static TPlCP850()
        {

            SBChSConvBase.__Global.RegisterCharset(TPlCP850.MetaClass.Instance);

        }


        protected internal override string GetAliases()
        {
            // Three aliases separated by commas without spaces.
            return "ibm850,cp850,850";
        }


        public override string GetCategory()
        {
            return "Western European";
        }


        public override string GetDescription()
        {
            return "Western European (IBM-850)";
        }


        public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
        {
            return TPlCP850.MetaClass.instance;
        }


        public TPlCP850()
        {
        }


        /// <summary>
        /// Shift is passed to TPlASCII unchanged; nothing else happens here.
        /// </summary>
        public TPlCP850(int Shift) : 
                base(Shift)
        {
        }


        public TPlCP850(bool NoInit) : 
                base(NoInit)
        {
        }

        public class MetaClass : SBChSConvBase.TPlASCII.MetaClass
        {
            protected internal MetaClass()
            {
            }


            public static csCP850.TPlCP850.MetaClass Instance
            {
                get
                {
                    return TPlCP850.MetaClass.instance;
                }
            }


            internal readonly static TPlCP850.MetaClass instance = new TPlCP850.MetaClass();


            public override System.Type ActualType
            {
                get
                {
                    return typeof(csCP850.TPlCP850);
                }
            }


            public override object @new(bool NoInit)
            {
                return new TPlCP850(NoInit);
            }


            public override object @new(int Shift)
            {
                return new TPlCP850(Shift);
            }


            public override object @new()
            {
                return new TPlCP850();
            }

        }

    }
}
