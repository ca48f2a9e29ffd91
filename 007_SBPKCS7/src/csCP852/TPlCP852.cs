/*
 * Provides the Central European IBM-852 charset on TPlASCII and registers its nested MetaClass
 * singleton from the static constructor. Every instance reports that one metaclass. The metaclass
 * also creates new instances through its @new overloads.
 */
namespace csCP852
{
    public class TPlCP852 : SBChSConvBase.TPlASCII
    {
        /// <summary>
        /// Runs once per application domain; reading only the nested MetaClass.Instance does not
        /// run it.
        /// </summary>
        static TPlCP852()
        {

            SBChSConvBase.__Global.RegisterCharset(TPlCP852.MetaClass.Instance);

        }


        protected internal override string GetAliases()
        {
            // Three names: ibm852, cp852 and the bare number 852.
            return "ibm852,cp852,852";
        }


        public override string GetCategory()
        {
            return "Central European";
        }


        public override string GetDescription()
        {
            return "Central European (IBM-852)";
        }


        public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
        {
            return TPlCP852.MetaClass.instance;
        }


        public TPlCP852()
        {
        }


        public TPlCP852(int Shift) : 
                base(Shift)
        {
        }


        public TPlCP852(bool NoInit) : 
                base(NoInit)
        {
        }

        public class MetaClass : SBChSConvBase.TPlASCII.MetaClass
        {
            protected internal MetaClass()
            {
            }


            public static csCP852.TPlCP852.MetaClass Instance
            {
                get
                {
                    return TPlCP852.MetaClass.instance;
                }
            }


            internal readonly static TPlCP852.MetaClass instance = new TPlCP852.MetaClass();


            public override System.Type ActualType
            {
                get
                {
                    return typeof(csCP852.TPlCP852);
                }
            }


            public override object @new(bool NoInit)
            {
                return new TPlCP852(NoInit);
            }


            public override object @new(int Shift)
            {
                return new TPlCP852(Shift);
            }


            public override object @new()
            {
                return new TPlCP852();
            }

        }

    }
}
