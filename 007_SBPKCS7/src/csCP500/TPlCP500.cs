/*
 * Adds the IBM-500 charset, unlike the other code pages here, on SBChSConvBase.TPlTableCharset
 * rather than TPlASCII. The static constructor registers the nested MetaClass singleton. That
 * metaclass reports the concrete type and creates instances in any of the three constructor forms.
 */
namespace csCP500
{

    public class TPlCP500 : SBChSConvBase.TPlTableCharset
    {
        /// <summary>
        /// Passes the shared singleton to RegisterCharset once, at type initialization of TPlCP500.
        /// </summary>
        static TPlCP500()
        {

            SBChSConvBase.__Global.RegisterCharset(TPlCP500.MetaClass.Instance);

        }


        protected internal override string GetAliases()
        {
            // Only two aliases, cp500 and the bare number.
            return "cp500,500";
        }


        public override string GetCategory()
        {
            return "Central European";
        }


        public override string GetDescription()
        {
            return "Baltic (IBM-500)";
        }


        public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
        {
            return TPlCP500.MetaClass.instance;
        }


        public TPlCP500()
        {
        }


        public TPlCP500(int Shift) : 
                base(Shift)
        {
        }


        public TPlCP500(bool NoInit) : 
                base(NoInit)
        {
        }

        /// <summary>
        /// Derives from TPlTableCharset.MetaClass to match the charset's table-based parent instead
        /// of the ASCII one.
        /// </summary>
        public class MetaClass : SBChSConvBase.TPlTableCharset.MetaClass
        {
            protected internal MetaClass()
            {
            }


            public static csCP500.TPlCP500.MetaClass Instance
            {
                get
                {
                    return TPlCP500.MetaClass.instance;
                }
            }


            internal readonly static TPlCP500.MetaClass instance = new TPlCP500.MetaClass();


            public override System.Type ActualType
            {
                get
                {
                    return typeof(csCP500.TPlCP500);
                }
            }


            public override object @new(bool NoInit)
            {
                return new TPlCP500(NoInit);
            }


            public override object @new(int Shift)
            {
                return new TPlCP500(Shift);
            }


            public override object @new()
            {
                return new TPlCP500();
            }

        }

    }
}
