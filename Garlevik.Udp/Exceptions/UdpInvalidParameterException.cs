/*
 * Carries only a message, an inner exception or serialization data, each passed unchanged to
 * Exception; the protected constructor lets this [Serializable] type be restored when
 * deserialized.
 */
namespace Udp.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class UdpInvalidParameterException : Exception
    {
        public UdpInvalidParameterException()
        {
        }

        public UdpInvalidParameterException(string message) : base (message)
        {
        }

        public UdpInvalidParameterException(string message, Exception inner) : base (message, inner)
        {
        }

        protected UdpInvalidParameterException(SerializationInfo info, StreamingContext context) : base (info, context)
        {
        }
    }
}
