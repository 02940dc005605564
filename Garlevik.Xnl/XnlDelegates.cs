/*
 * Callback signatures for Xnl events. The send-status callback gets the tracked message with
 * Success on its ack, or Failed after its retries run out.
 */
namespace Garlevik.Xnl
{
	using Message = Messages.XnlMessage;
    using Messages;

	public delegate void ErrorDelegate(XnlError error);

	public delegate void OnConnectDelegate();

	public delegate void SysMapBroadcastDelegate(SysmapDevice[] connectedDevices);

	public delegate void MessageReceivedDelegate(Message message);

	public delegate void MessageSendStatusDelegate(Message message, SendStatus status);
}
