/*
 * Defines an exception that carries an integer error code, and two subclasses that fix that code
 * to XnlError.ConnectionFailure or XnlError.AlreadyConnected. Callers can catch the base type and
 * branch on ErrorCode.
 */
using System;
using System.Net.Sockets;

namespace Garlevik.Xnl.Exceptions
{
    public class XnlException : Exception
    {
        private int _errorCode;

        public XnlException(string message, int errorCode)
            : base(message)
        {
            _errorCode = errorCode;
        }

        public XnlException(string message, int errorCode, Exception innerException)
            : base(message, innerException)
        {
            _errorCode = errorCode;
        }

        public int ErrorCode
        {
            get { return _errorCode; }
            // ErrorCode is writable, so a handler can change the code after the exception is
            // constructed.
            set { _errorCode = value; }
        }
    }

    public class XnlConnectionException : XnlException
    {
        /// <summary>
        /// The parameterless constructors pass a null message, so Exception.Message falls back to
        /// the runtime's default text.
        /// </summary>
        public XnlConnectionException()
			: base(null, (int)XnlError.ConnectionFailure)
        { }

        public XnlConnectionException(string message)
			: base(message, (int)XnlError.ConnectionFailure)
        { }

		public XnlConnectionException(string message, Exception innerException)
			: base(message, (int)XnlError.ConnectionFailure, innerException)
        { }
    }

    public class XnlRadioAlreadyConnectedException : XnlException
    {
        public XnlRadioAlreadyConnectedException()
			: base(null, (int)XnlError.AlreadyConnected)
        { }

        public XnlRadioAlreadyConnectedException(string message)
			: base(message, (int)XnlError.AlreadyConnected)
        { }
    }
}
