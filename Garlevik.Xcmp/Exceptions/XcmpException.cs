/*
 * An exception that carries an integer error code beside its message; both constructors set the
 * code, one also keeps an inner exception, and ErrorCode can still be changed afterwards.
 */
using System;

namespace Garlevik.Xcmp.Exceptions
{
    public class XcmpException : Exception
    {
        private int _errorCode;

        public XcmpException(string message, int errorCode)
            : base(message)
        {
            _errorCode = errorCode;
        }

        public XcmpException(string message, int errorCode, Exception innerException)
            : base(message, innerException)
        {
            _errorCode = errorCode;
        }

        public int ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }
    }
}
