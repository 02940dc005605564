/*
 * Signals an ARS operation made without a connection; it holds no extra state and only forwards a
 * message, inner exception or serialized data to Exception.
 */
namespace Garlevik.Ars.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class ArsNotConnectedException : Exception
    {
        public ArsNotConnectedException()
        {
        }

        public ArsNotConnectedException(string message) : base (message)
        {
        }

        public ArsNotConnectedException(string message, Exception inner) : base (message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, which the Serializable attribute relies on.
        /// </summary>
        protected ArsNotConnectedException(SerializationInfo info, StreamingContext context) : base (info, context)
        {
        }
    }
}
