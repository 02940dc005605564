/*
 * Adds no members to Exception: the constructors forward message and inner exception, and the
 * protected serialization constructor is what lets the [Serializable] type be rebuilt.
 */
namespace Udp.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class UdpNotConnectedException : Exception
    {
        public UdpNotConnectedException()
        {
        }

        public UdpNotConnectedException(string message) : base (message)
        {
        }

        public UdpNotConnectedException(string message, Exception inner) : base (message, inner)
        {
        }

        protected UdpNotConnectedException(SerializationInfo info, StreamingContext context) : base (info, context)
        {
        }
    }
}
