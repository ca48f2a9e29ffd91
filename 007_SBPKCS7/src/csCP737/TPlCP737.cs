/*
 * Provides the Greek IBM-737 charset, categorised as South European, as a TPlASCII subclass. Its
 * static constructor registers the nested MetaClass singleton. That singleton names the concrete
 * type and creates instances on request.
 */
namespace csCP737
{

    public class TPlCP737 : SBChSConvBase.TPlASCII
    {
        /// <summary>
        /// The registry receives the metaclass, not an object, the first time TPlCP737 is
        /// initialized.
        /// </summary>
        static TPlCP737()
        {

            SBChSConvBase.__Global.RegisterCharset(TPlCP737.MetaClass.Instance);

        }


        protected internal override string GetAliases()
        {
            // Two aliases: cp737 and the plain number 737.
            return "cp737,737";
        }


        public override string GetCategory()
        {
            return "South European";
        }


        public override string GetDescription()
        {
            return "Greek (IBM-737)";
        }


        public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
        {
            return TPlCP737.MetaClass.instance;
        }


        public TPlCP737()
        {
        }


        public TPlCP737(int Shift) : 
                base(Shift)
        {
        }


        public TPlCP737(bool NoInit) : 
                base(NoInit)
        {
        }

        public class MetaClass : SBChSConvBase.TPlASCII.MetaClass
        {
            protected internal MetaClass()
            {
            }


            public static csCP737.TPlCP737.MetaClass Instance
            {
                get
                {
                    return TPlCP737.MetaClass.instance;
                }
            }


            /// <summary>
            /// The single metaclass object, fixed by readonly and shared by Instance and
            /// GetMetaClass.
            /// </summary>
            internal readonly static TPlCP737.MetaClass instance = new TPlCP737.MetaClass();


            public override System.Type ActualType
            {
                get
                {
                    return typeof(csCP737.TPlCP737);
                }
            }


            public override object @new(bool NoInit)
            {
                return new TPlCP737(NoInit);
            }


            public override object @new(int Shift)
            {
                return new TPlCP737(Shift);
            }


            public override object @new()
            {
                return new TPlCP737();
            }

        }

    }

}
