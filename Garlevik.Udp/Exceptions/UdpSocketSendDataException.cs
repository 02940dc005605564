/*
 * A serializable Exception subclass whose four constructors forward their arguments to the base;
 * raised with an inner exception, it keeps the original failure attached.
 */
namespace Udp.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class UdpSocketSendDataException : Exception
    {
        public UdpSocketSendDataException()
        {
        }

        public UdpSocketSendDataException(string message) : base (message)
        {
        }

        public UdpSocketSendDataException(string message, Exception inner) : base (message, inner)
        {
        }

        protected UdpSocketSendDataException(SerializationInfo info, StreamingContext context) : base (info, context)
        {
        }
    }
}
