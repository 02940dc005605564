/*
 * Signals a failure to send ARS data over a socket; it holds no extra state and forwards a
 * message, inner exception or serialized data to Exception.
 */
namespace Garlevik.Ars.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class ArsSocketSendDataException : Exception
    {
        public ArsSocketSendDataException()
        {
        }

        public ArsSocketSendDataException(string message) : base (message)
        {
        }

        public ArsSocketSendDataException(string message, Exception inner) : base (message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, which the Serializable attribute relies on.
        /// </summary>
        protected ArsSocketSendDataException(SerializationInfo info, StreamingContext context) : base (info, context)
        {
        }
    }
}
