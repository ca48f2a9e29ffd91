/*
 * Declares the SRP context as a struct holding a salt, eleven further TLInt fields and an
 * initialization flag, with no methods of its own; assigning or passing it copies the struct
 * rather than sharing one instance.
 */
using SBMath;
using System;
using System.Xml.Serialization;

namespace SBSRP
{
    #region SBTypes

    /// <summary>
    /// Контекст SRP
    /// </summary>	
    public struct
      TSRPContext
    {
        /// <summary>
        /// Соль
        /// </summary>
        public TLInt Salt;
        public TLInt A;
        public TLInt A_Small;
        public TLInt B;
        public TLInt B_Small;
        public TLInt V;
        public TLInt U;
        public TLInt N;
        public TLInt K;
        public TLInt G;
        public TLInt X;
        public TLInt S;
        /// <summary>
        /// Флаг инициализации структуры
        /// </summary>		
        public Boolean Initialized;
    }
}
#endregion
