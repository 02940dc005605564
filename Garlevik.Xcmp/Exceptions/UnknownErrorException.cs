/*
 * Exception that passes the XcmpError.UnknownError code (-200) to the XcmpException base, with an
 * optional message or inner exception; the parameterless and inner-exception forms pass a null
 * message.
 */
using System;

namespace Garlevik.Xcmp.Exceptions
{
    public class UnknownErrorException : XcmpException
    {
        public UnknownErrorException() : base(null, (int)XcmpError.UnknownError) 
        {
        }

        public UnknownErrorException(string message) : base(message, (int)XcmpError.UnknownError)
        {
        }

        public UnknownErrorException(Exception innerException) : base(null, (int)XcmpError.UnknownError, innerException)
        {
        }
    }
}
