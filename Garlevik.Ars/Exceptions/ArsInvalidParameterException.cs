/*
 * Signals an invalid parameter in ARS code; it adds no state of its own and only forwards a
 * message, inner exception or serialized data to Exception.
 */
namespace Garlevik.Ars.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class ArsInvalidParameterException : Exception
    {
        public ArsInvalidParameterException()
        {
        }

        public ArsInvalidParameterException(string message) : base (message)
        {
        }

        public ArsInvalidParameterException(string message, Exception inner) : base (message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, which the Serializable attribute relies on.
        /// </summary>
        protected ArsInvalidParameterException(SerializationInfo info, StreamingContext context) : base (info, context)
        {
        }
    }
}
