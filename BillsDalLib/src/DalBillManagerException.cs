/*
 * Exception type the bill data-access layer raises for its own failures; each constructor passes
 * its message, inner exception or serialization data straight to the base Exception.
 */
using System;

namespace BillsDalLib
{
    /// <summary>
    /// Custom exception.
    /// </summary>
    [Serializable]
    public class DalBillManagerException : Exception
    {
        public DalBillManagerException()
        { }

        public DalBillManagerException(string message)
        : base(message)
        { }

        public DalBillManagerException(string message, System.Exception innerException)
        : base(message, innerException)
        { }

        /// <summary>
        /// Deserialization constructor, which lets the Serializable exception be rebuilt from
        /// stored data.
        /// </summary>
        public DalBillManagerException(System.Runtime.Serialization.SerializationInfo info,
           System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
        { }
    }
}
