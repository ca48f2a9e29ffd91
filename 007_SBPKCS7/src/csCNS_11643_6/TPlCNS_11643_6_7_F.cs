/*
 * Defines three table-based charset types, each in its own namespace and each built on
 * SBChSConvBase.TPlTableCharset with a nested MetaClass singleton beside it. On the instance side,
 * each type only forwards its Shift or NoInit argument to the base constructor and reports its
 * MetaClass, so all conversion behaviour comes from TPlTableCharset. On the MetaClass side, each
 * acts as a factory: its @new overloads build the matching charset through the same three
 * constructor forms, and ActualType names the concrete class. None of the three defines a static
 * constructor or overrides GetAliases, GetCategory or GetDescription.
 */
namespace csCNS_11643_6
{

    public class TPlCNS_11643_6 : SBChSConvBase.TPlTableCharset
    {
        /// <summary>
        /// Returns the shared singleton instead of a new object, so every TPlCNS_11643_6 instance
        /// reports the same MetaClass and reference comparison between them holds.
        /// </summary>
        public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
        {
            return TPlCNS_11643_6.MetaClass.instance;
        }


        public TPlCNS_11643_6()
        {
        }

        /// <summary>
        /// Shift goes to TPlTableCharset unchanged; the class keeps no state of its own.
        /// </summary>
        public TPlCNS_11643_6(int Shift) : 
                base(Shift)
        {
        }
        public TPlCNS_11643_6(bool NoInit) : 
                base(NoInit)
        {
        }

        public class MetaClass : SBChSConvBase.TPlTableCharset.MetaClass
        {
            /// <summary>
            /// Protected internal, so only code in this assembly or a derived class can make
            /// another one; the static instance field is the one the rest of the code uses.
            /// </summary>
            protected internal MetaClass()
            {
            }


            public static csCNS_11643_6.TPlCNS_11643_6.MetaClass Instance
            {
                get
                {
                    return TPlCNS_11643_6.MetaClass.instance;
                }
            }


            /// <summary>
            /// Created once, when the nested MetaClass type is initialized; readonly keeps the
            /// reference fixed, and both Instance and GetMetaClass return it.
            /// </summary>
            internal readonly static TPlCNS_11643_6.MetaClass instance = new TPlCNS_11643_6.MetaClass();


            public override System.Type ActualType
            {
                get
                {
                    return typeof(csCNS_11643_6.TPlCNS_11643_6);
                }
            }


            public override object @new(bool NoInit)
            {
                return new TPlCNS_11643_6(NoInit);
            }


            public override object @new(int Shift)
            {
                return new TPlCNS_11643_6(Shift);
            }


            public override object @new()
            {
                return new TPlCNS_11643_6();
            }

        }

    }
}





namespace csCNS_11643_7
{
    /// <summary>
    /// Same shape as TPlCNS_11643_6: a table charset with no members beyond constructors and its
    /// metaclass link.
    /// </summary>
    public class TPlCNS_11643_7 : SBChSConvBase.TPlTableCharset
    {
        public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
        {
            return TPlCNS_11643_7.MetaClass.instance;
        }


        public TPlCNS_11643_7()
        {
        }

        public TPlCNS_11643_7(int Shift) : 
                base(Shift)
        {
        }
        public TPlCNS_11643_7(bool NoInit) : 
                base(NoInit)
        {
        }

        public class MetaClass : SBChSConvBase.TPlTableCharset.MetaClass
        {
            protected internal MetaClass()
            {
            }


            public static csCNS_11643_7.TPlCNS_11643_7.MetaClass Instance
            {
                get
                {
                    return TPlCNS_11643_7.MetaClass.instance;
                }
            }


            /// <summary>
            /// The singleton for this type, created on first use of the nested class and shared by
            /// GetMetaClass and Instance.
            /// </summary>
            internal readonly static TPlCNS_11643_7.MetaClass instance = new TPlCNS_11643_7.MetaClass();


            public override System.Type ActualType
            {
                get
                {
                    return typeof(csCNS_11643_7.TPlCNS_11643_7);
                }
            }


            public override object @new(bool NoInit)
            {
                return new TPlCNS_11643_7(NoInit);
            }


            public override object @new(int Shift)
            {
                return new TPlCNS_11643_7(Shift);
            }


            public override object @new()
            {
                return new TPlCNS_11643_7();
            }

        }

    }
}





namespace csCNS_11643_F
{
    /// <summary>
    /// Third table charset here, following the same constructor and metaclass pattern as the two
    /// above.
    /// </summary>
    public class TPlCNS_11643_F : SBChSConvBase.TPlTableCharset
    {
        public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
        {
            return TPlCNS_11643_F.MetaClass.instance;
        }


        public TPlCNS_11643_F()
        {
        }

        public TPlCNS_11643_F(int Shift) : 
                base(Shift)
        {
        }
        public TPlCNS_11643_F(bool NoInit) : 
                base(NoInit)
        {
        }

        public class MetaClass : SBChSConvBase.TPlTableCharset.MetaClass
        {
            protected internal MetaClass()
            {
            }


            public static csCNS_11643_F.TPlCNS_11643_F.MetaClass Instance
            {
                get
                {
                    return TPlCNS_11643_F.MetaClass.instance;
                }
            }


            /// <summary>
            /// Holds the one MetaClass object for TPlCNS_11643_F; it must not be replaced, because
            /// identity checks against GetMetaClass depend on it staying the same.
            /// </summary>
            internal readonly static TPlCNS_11643_F.MetaClass instance = new TPlCNS_11643_F.MetaClass();


            public override System.Type ActualType
            {
                get
                {
                    return typeof(csCNS_11643_F.TPlCNS_11643_F);
                }
            }


            public override object @new(bool NoInit)
            {
                return new TPlCNS_11643_F(NoInit);
            }


            public override object @new(int Shift)
            {
                return new TPlCNS_11643_F(Shift);
            }


            public override object @new()
            {
                return new TPlCNS_11643_F();
            }

        }

    }
}
