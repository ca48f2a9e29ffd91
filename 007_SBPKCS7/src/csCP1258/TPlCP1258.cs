/*
 * Provides the Vietnamese Windows-1258 charset on TPlASCII, filed under the South-West Asian
 * category. The static constructor registers the nested MetaClass singleton. The metaclass acts as
 * type descriptor and as factory for the three constructor forms.
 */
namespace csCP1258
{

    public class TPlCP1258 : SBChSConvBase.TPlASCII
    {
        /// <summary>
        /// Registration runs at type initialization; reading TPlCP1258.MetaClass.Instance on its
        /// own initializes only the nested type, not this one.
        /// </summary>
        static TPlCP1258()
        {

            SBChSConvBase.__Global.RegisterCharset(TPlCP1258.MetaClass.Instance);

        }


        protected internal override string GetAliases()
        {
            // Four comma-separated aliases ending in 1258.
            return "windows-1258,x-cp1258,cp1258,1258";
        }


        public override string GetCategory()
        {
            return "South-West Asian";
        }


        public override string GetDescription()
        {
            return "Vietnamese (Windows-1258)";
        }


        public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
        {
            return TPlCP1258.MetaClass.instance;
        }


        public TPlCP1258()
        {
        }


        public TPlCP1258(int Shift) : 
                base(Shift)
        {
        }


        public TPlCP1258(bool NoInit) : 
                base(NoInit)
        {
        }

        public class MetaClass : SBChSConvBase.TPlASCII.MetaClass
        {
            /// <summary>
            /// Protected internal, so code outside the assembly cannot create a second metaclass
            /// and must use Instance.
            /// </summary>
            protected internal MetaClass()
            {
            }


            public static csCP1258.TPlCP1258.MetaClass Instance
            {
                get
                {
                    return TPlCP1258.MetaClass.instance;
                }
            }


            internal readonly static TPlCP1258.MetaClass instance = new TPlCP1258.MetaClass();


            public override System.Type ActualType
            {
                get
                {
                    return typeof(csCP1258.TPlCP1258);
                }
            }


            public override object @new(bool NoInit)
            {
                return new TPlCP1258(NoInit);
            }


            public override object @new(int Shift)
            {
                return new TPlCP1258(Shift);
            }


            public override object @new()
            {
                return new TPlCP1258();
            }

        }

    }
}
