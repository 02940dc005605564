/*
 * Wire values of the XNL opcode header field. Xnl maps received values to message classes and
 * drops any others.
 */
namespace Garlevik.Xnl
{
	public enum XnlOpcode
	{
		XnlMasterStatusBroadcast = 0x0002,
		XnlDeviceMasterQuery = 0x0003,
		XnlDeviceAuthKeyRequest = 0x0004,
		XnlDeviceAuthKeyReply = 0x0005,
		XnlDeviceConnRequest = 0x0006,
		XnlDeviceConnReply = 0x0007,
		XnlDeviceSysmapRequest = 0x0008,
		XnlDeviceSysmapBrdcst = 0x0009,
		XnlDataMsg = 0x000B,
		XnlDataMsgAck = 0x000C
	}
}
