/*
 * Defines the Baltic IBM-775 charset, in the Central European category, on top of TPlASCII. The
 * static constructor registers the nested MetaClass singleton. The metaclass serves as both
 * descriptor and factory.
 */
namespace csCP775
{

    public class TPlCP775 : SBChSConvBase.TPlASCII
    {
        /// <summary>
        /// C# guarantees this runs once, before first instantiation or static member access on
        /// TPlCP775.
        /// </summary>
        static TPlCP775()
        {

            SBChSConvBase.__Global.RegisterCharset(TPlCP775.MetaClass.Instance);

        }


        protected internal override string GetAliases()
        {
            // Three comma-separated aliases: ibm775, cp775 and 775.
            return "ibm775,cp775,775";
        }


        public override string GetCategory()
        {
            return "Central European";
        }


        public override string GetDescription()
        {
            return "Baltic (IBM-775)";
        }


        public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
        {
            return TPlCP775.MetaClass.instance;
        }


        public TPlCP775()
        {
        }


        public TPlCP775(int Shift) : 
                base(Shift)
        {
        }


        public TPlCP775(bool NoInit) : 
                base(NoInit)
        {
        }

        public class MetaClass : SBChSConvBase.TPlASCII.MetaClass
        {
            protected internal MetaClass()
            {
            }


            public static csCP775.TPlCP775.MetaClass Instance
            {
                get
                {
                    return TPlCP775.MetaClass.instance;
                }
            }


            internal readonly static TPlCP775.MetaClass instance = new TPlCP775.MetaClass();


            /// <summary>
            /// Lets code holding the metaclass find the concrete TPlCP775 type without creating an
            /// instance.
            /// </summary>
            public override System.Type ActualType
            {
                get
                {
                    return typeof(csCP775.TPlCP775);
                }
            }


            public override object @new(bool NoInit)
            {
                return new TPlCP775(NoInit);
            }


            public override object @new(int Shift)
            {
                return new TPlCP775(Shift);
            }


            public override object @new()
            {
                return new TPlCP775();
            }

        }

    }

}
