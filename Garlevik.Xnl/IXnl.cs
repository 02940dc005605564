using System.Net.Sockets;

namespace Garlevik.Xnl
{
    public interface IXnl
	{
		bool Connected { get; }

		event ErrorDelegate OnError;
		event OnConnectDelegate OnConnect;
		event SysMapBroadcastDelegate OnSysMapReceived;
		event MessageReceivedDelegate OnMessageReceived;

		void Connect();
		void Disconnect();
		void Send(Messages.XnlMessage message, MessageSendStatusDelegate callback);
		void Join();
		void Join(int timeout);
	}

    /// <summary>
    /// These values become XnlException.ErrorCode through an int cast, so renumbering them changes
    /// the codes callers see.
    /// </summary>
    public enum XnlError
	{
		/// <summary>
		/// No reply from XNL device.
		/// </summary>
		NoReply = 0x00,
		/// <summary>
		/// An error occurred while connecting to the XNL Device.
		/// </summary>
		ConnectionFailure = 0x01,
		/// <summary>
		/// The controlling application has an existing connection to the XNL Device.
		/// </summary>
		AlreadyConnected = 0x02
	}

	public enum SendStatus
	{
		Success = 0,
		Failed = 1
	}

	enum XnlState
	{
		WaitConnect,
		DiscoverMaster,
		Connecting,
		Connected
	}

	/// <summary>
	/// Backed by byte so it can be compared directly with XnlConnectionReply.ResultCode; note that
	/// Success is 1 and Failure is 0.
	/// </summary>
	enum ConnectionResultCode : byte
	{
		Success = 0x01,
		Failure = 0x00
	}
}
