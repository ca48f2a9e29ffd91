/*
 * Defines the IBM-437 charset, labelled United States, as a TPlASCII subclass that registers its
 * nested MetaClass singleton from its static constructor. The class contributes only names and its
 * metaclass link. The metaclass reports the concrete type and builds instances through @new.
 */
namespace csCP437
{

    public class TPlCP437 : SBChSConvBase.TPlASCII
    {
        /// <summary>
        /// Runs once per application domain, before the first TPlCP437 is made or a static member
        /// of it is read.
        /// </summary>
        static TPlCP437()
        {

            SBChSConvBase.__Global.RegisterCharset(TPlCP437.MetaClass.Instance);

        }


        protected internal override string GetAliases()
        {
            // Five comma-separated names, one more than the Windows code pages here, including the
            // csPC8 and CodePage437 forms.
            return "IBM437,cp437,csPC8,CodePage437,437";
        }


        public override string GetCategory()
        {
            return "United States";
        }


        public override string GetDescription()
        {
            return "United States (IBM-437)";
        }


        public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
        {
            return TPlCP437.MetaClass.instance;
        }


        public TPlCP437()
        {
        }


        public TPlCP437(int Shift) : 
                base(Shift)
        {
        }


        public TPlCP437(bool NoInit) : 
                base(NoInit)
        {
        }

        public class MetaClass : SBChSConvBase.TPlASCII.MetaClass
        {
            protected internal MetaClass()
            {
            }


            public static csCP437.TPlCP437.MetaClass Instance
            {
                get
                {
                    return TPlCP437.MetaClass.instance;
                }
            }


            internal readonly static TPlCP437.MetaClass instance = new TPlCP437.MetaClass();


            public override System.Type ActualType
            {
                get
                {
                    return typeof(csCP437.TPlCP437);
                }
            }


            public override object @new(bool NoInit)
            {
                return new TPlCP437(NoInit);
            }


            public override object @new(int Shift)
            {
                return new TPlCP437(Shift);
            }


            /// <summary>
            /// Parameterless factory; building the object here also triggers the static constructor
            /// and so the registration.
            /// </summary>
            public override object @new()
            {
                return new TPlCP437();
            }

        }

    }
}
