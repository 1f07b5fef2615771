/*
 * Declares a serializable exception type whose constructors pass a message, an inner exception or
 * serialized state unchanged to the base Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Lanlavik.PV.Core.Parcels.Plot.Graph
{
    [Serializable]
    public class GraphException : Exception
    {
        public GraphException()
        {
        }

        public GraphException(string m, Exception inner) : base(m, inner)
        {
        }

        public GraphException(string m) : base(m)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data during deserialization.
        /// </summary>
        protected GraphException(SerializationInfo i, StreamingContext c) : base(i, c)
        {
        }
    }
}
