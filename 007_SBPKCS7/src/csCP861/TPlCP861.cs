/*
 * Supplies the Icelandic IBM-861 charset, filed under Central European, on top of TPlASCII. Its
 * static constructor registers the nested MetaClass singleton. That singleton describes the type
 * and creates instances in three constructor forms.
 */
namespace csCP861
{

    public class TPlCP861 : SBChSConvBase.TPlASCII
    {
        /// <summary>
        /// Runs once, before the first TPlCP861 is built or a static member of it is read.
        /// </summary>
        static TPlCP861()
        {

            SBChSConvBase.__Global.RegisterCharset(TPlCP861.MetaClass.Instance);

        }


        protected internal override string GetAliases()
        {
            // Three aliases: ibm861, cp861 and 861.
            return "ibm861,cp861,861";
        }


        public override string GetCategory()
        {
            return "Central European";
        }


        public override string GetDescription()
        {
            return "Icelandic (IBM-861)";
        }


        public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
        {
            return TPlCP861.MetaClass.instance;
        }


        public TPlCP861()
        {
        }


        public TPlCP861(int Shift) : 
                base(Shift)
        {
        }


        public TPlCP861(bool NoInit) : 
                base(NoInit)
        {
        }

        public class MetaClass : SBChSConvBase.TPlASCII.MetaClass
        {
            protected internal MetaClass()
            {
            }


            public static csCP861.TPlCP861.MetaClass Instance
            {
                get
                {
                    return TPlCP861.MetaClass.instance;
                }
            }


            internal readonly static TPlCP861.MetaClass instance = new TPlCP861.MetaClass();


            public override System.Type ActualType
            {
                get
                {
                    return typeof(csCP861.TPlCP861);
                }
            }


            public override object @new(bool NoInit)
            {
                return new TPlCP861(NoInit);
            }


            public override object @new(int Shift)
            {
                return new TPlCP861(Shift);
            }


            /// <summary>
            /// Parameterless factory; constructing the object here also runs the static constructor
            /// and so the registration.
            /// </summary>
            public override object @new()
            {
                return new TPlCP861();
            }

        }

    }
}
