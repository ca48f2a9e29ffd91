/*
 * Adds the Hebrew Windows-1255 charset as a TPlASCII subclass that carries its own aliases,
 * category and description. The charset registers itself by giving RegisterCharset its nested
 * MetaClass singleton. That metaclass names the concrete type and can create instances in any of
 * the three constructor forms.
 */
namespace csCP1255
{

    public class TPlCP1255 : SBChSConvBase.TPlASCII
    {
        static TPlCP1255()
        {

            SBChSConvBase.__Global.RegisterCharset(TPlCP1255.MetaClass.Instance);

        }


        protected internal override string GetAliases()
        {
            // Four comma-separated aliases, from windows-1255 down to 1255.
            return "windows-1255,x-cp1255,cp1255,1255";
        }


        public override string GetCategory()
        {
            return "Hebrew";
        }


        public override string GetDescription()
        {
            return "Hebrew (Windows-1255)";
        }


        public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
        {
            return TPlCP1255.MetaClass.instance;
        }


        public TPlCP1255()
        {
        }


        public TPlCP1255(int Shift) : 
                base(Shift)
        {
        }


        public TPlCP1255(bool NoInit) : 
                base(NoInit)
        {
        }

        /// <summary>
        /// Derives from TPlASCII.MetaClass, matching TPlCP1255's own base class, so it slots into
        /// the same metaclass chain as other ASCII-based charsets.
        /// </summary>
        public class MetaClass : SBChSConvBase.TPlASCII.MetaClass
        {
            protected internal MetaClass()
            {
            }


            public static csCP1255.TPlCP1255.MetaClass Instance
            {
                get
                {
                    return TPlCP1255.MetaClass.instance;
                }
            }


            internal readonly static TPlCP1255.MetaClass instance = new TPlCP1255.MetaClass();


            public override System.Type ActualType
            {
                get
                {
                    return typeof(csCP1255.TPlCP1255);
                }
            }


            public override object @new(bool NoInit)
            {
                return new TPlCP1255(NoInit);
            }


            public override object @new(int Shift)
            {
                return new TPlCP1255(Shift);
            }


            public override object @new()
            {
                return new TPlCP1255();
            }

        }

    }
}
