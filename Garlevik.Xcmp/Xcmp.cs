/*
 * Carries XCMP messages as XNL data messages and turns XNL events into XCMP ones. Connect must
 * come first: it creates the XNL link, forwards its connect, error and system map events, and
 * hooks incoming messages; sends, Join and Disconnect all use the link it creates. Each send
 * serialises the message into a buffer of its Length, remembers the caller's state under the
 * opcode's low 12 bits and hands the bytes to XNL with protocol ID 1. An incoming payload is
 * decoded by its opcode, paired with the state stored under the same low 12 bits, and raised as an
 * RSSI result when it is one, then as a received message.
 */
using System;
using System.Collections.Generic;

using Garlevik.Xnl;
using Garlevik.Xnl.Messages;
using Garlevik.Xcmp.Messages;

namespace Garlevik.Xcmp
{
    /// <summary>
    /// XCMP over an XNL connection to the radio.
    /// </summary>
    public class Xcmp : IXcmp
    {
        /// <summary>
        /// A new link replaces this on each Connect; it is null until the first one.
        /// </summary>
        private Xnl.Xnl _xnl;

        /// <summary>
        /// The state of the last request of each opcode (without its reply and broadcast bits), returned with its reply.
        /// </summary>
        private readonly Dictionary<ushort, object> _states = new Dictionary<ushort, object>();

        public event XcmpRssiDelegate OnRssiResult;
        public event XcmpErrorDelegate OnError;
        public event XcmpConnectionDelegate OnConnect;
        public event XcmpSysMapBroadcastDelegate OnSysMapBroadcast;
        public event XcmpMessageReceived OnMessageReceived;

        public bool IsXCMPConnected()
        {
            // False before any Connect as well as while the link is down.
            return _xnl != null && _xnl.Connected;
        }

        public void Connect(string ip, string authKey, string delta)
        {
            _xnl = new Xnl.Xnl(ip, authKey, delta);
            // The handlers are attached before the link connects, so events it raises while
            // connecting already reach them.
            _xnl.OnConnect += delegate
            {
                if (OnConnect != null)
                {
                    OnConnect();
                }
            };
            _xnl.OnError += delegate(XnlError error)
            {
                if (OnError != null)
                {
                    // NoReply and AlreadyConnected map to their XCMP namesakes; every other XNL
                    // error becomes ConnectionFailure.
                    OnError(error == XnlError.NoReply ? XcmpError.NoReply
                        : error == XnlError.AlreadyConnected ? XcmpError.AlreadyConnected : XcmpError.ConnectionFailure);
                }
            };
            _xnl.OnSysMapReceived += delegate(SysmapDevice[] connectedDevices)
            {
                if (OnSysMapBroadcast != null)
                {
                    OnSysMapBroadcast(connectedDevices);
                }
            };
            _xnl.OnMessageReceived += Xnl_OnMessageReceived;
            _xnl.Connect();
        }

        public void Disconnect()
        {
            _xnl.Disconnect();
        }

        public void SendXcmpTxCtrlRequest(TXControlFunction function, byte mode, MessageSendStatusDelegate callback)
        {
            // No destination or state is given: the request goes to address 0 and its reply is
            // raised with null state.
            Send(new XcmpTxControlRequest { Function = function, Mode = mode }, callback, null);
        }

        public void SendXcmpRssiRequest(object state, MessageSendStatusDelegate callback)
        {
            // RSSI is read as a radio status request for ReadRssi; the reply comes back through
            // OnRssiResult with this state.
            SendXcmpRadioStatusRequest(StatusCondition.ReadRssi, state, callback);
        }

        public void SendXcmpRadioStatusRequest(StatusCondition status, object state, MessageSendStatusDelegate callback)
        {
            Send(new XcmpRadioStatusRequest { Condition = status }, callback, state);
        }

        public void SendXcmpDataRequest(DataTransferFunction function, DataProtocol dataProtocol, byte sessionID, ushort destination, object state, MessageSendStatusDelegate callback)
        {
            Send(new XcmpDataRequest { Function = function, Protocol = dataProtocol, SessionID = sessionID }, destination, callback, state);
        }

        public void SendXcmpDataBroadcast(DataSessionState sessionState, byte sessionID, GobFlashMessageType type, ushort destination, byte[] payloadData, MessageSendStatusDelegate callback)
        {
            // Example: three bytes of payloadData give a 4-byte payload, the type always taking
            // the first byte.
            XcmpDataBroadcast message = new XcmpDataBroadcast { State = sessionState };
            byte[] payload = new byte[1 + payloadData.Length];
            payload[0] = (byte) type;
            Array.Copy(payloadData, 0, payload, 1, payloadData.Length);
            message.DataPayload.SessionID = sessionID;
            message.DataPayload.Payload = payload;
            Send(message, destination, callback, null);
        }

        public void SendVerInfoRequest(VerInfoDeviceType type, ushort destination, object state, MessageSendStatusDelegate callback)
        {
            Send(new XcmpVersionInfoRequest { Type = type }, destination, callback, state);
        }

        public void SendDevMgmtRequest(DeviceType deviceType, GobFunction function, byte deviceID, ushort destination, MessageSendStatusDelegate callback)
        {
            Send(new XcmpDevMgmtRequest { DeviceType = deviceType, Function = function, DeviceID = deviceID }, destination, callback, null);
        }

        public void SendXcmpShutDownRequest(ShutDownFunction function, ShutdownReason reason, ushort destination, MessageSendStatusDelegate callback)
        {
            Send(new XcmpShutDownRequest { Function = function, Reason = reason }, destination, callback, null);
        }

        public void Send(XcmpMessage message, ushort destination, MessageSendStatusDelegate callback, object state)
        {
            // The buffer is exactly message.Length bytes, so each subclass's Length must cover
            // everything its Write puts out.
            byte[] payload = new byte[message.Length];
            message.Write(payload, 0);
            // Pairs with the lock in Xnl_OnMessageReceived, which reads this dictionary as replies
            // arrive.
            lock (_states)
            {
                // Masking to the low 12 bits gives a request and its reply the same key: 0x000E
                // and 0x800E both become 0x000E. A second request of the same opcode overwrites
                // the state of the first before its reply is read.
                _states[(ushort) (message.XcmpOpcode & 0x0FFF)] = state;
            }

            XnlDataMessage xnlMessage = new XnlDataMessage();
            xnlMessage.XnlOpcode = (ushort) Xnl.XnlOpcode.XnlDataMsg;
            xnlMessage.ProtocolId = 1;
            xnlMessage.DestinationAddr = destination;
            xnlMessage.Payload = payload;
            xnlMessage.State = state;
            _xnl.Send(xnlMessage, callback);
        }

        public void Send(XcmpMessage message, MessageSendStatusDelegate callback, object state)
        {
            // Destination 0 stands in wherever no address is given.
            Send(message, 0, callback, state);
        }

        public void Join()
        {
            _xnl.Join();
        }

        public void Join(int timeout)
        {
            _xnl.Join(timeout);
        }

        private void Xnl_OnMessageReceived(XnlMessage xnlMessage)
        {
            // Expects XNL to raise only data messages through this event; any other message type
            // fails the cast.
            byte[] payload = ((XnlDataMessage) xnlMessage).Payload;
            // A payload too short for the 2-byte opcode is dropped without any event.
            if (payload == null || payload.Length < 2)
            {
                return;
            }

            // Big-endian, as XcmpMessage.Write puts it out. Example: bytes 0x80 and 0x0E give
            // 0x800E.
            ushort opcode = (ushort) ((payload[0] << 8) | payload[1]);
            XcmpMessage message;
            switch ((XcmpOpcode) opcode)
            {
                case XcmpOpcode.RadioStatusReply:
                    message = new XcmpRadioStatusReply();
                    break;
                case XcmpOpcode.VersionInfoReply:
                    message = new XcmpVersionInfoReply();
                    break;
                case XcmpOpcode.DataReply:
                    message = new XcmpDataReply();
                    break;
                case XcmpOpcode.DataBroadcast:
                    message = new XcmpDataBroadcast();
                    break;
                case XcmpOpcode.ShutDownReply:
                    message = new XcmpShutDownReply();
                    break;
                // Unknown opcodes still decode as a bare XcmpMessage, so OnMessageReceived sees at
                // least the opcode.
                default:
                    message = new XcmpMessage();
                    break;
            }
            message.Read(payload);

            object state;
            lock (_states)
            {
                // The state is read but not removed, so replies stay matched to the latest request
                // of their opcode; with no request sent, state is null.
                _states.TryGetValue((ushort) (opcode & 0x0FFF), out state);
            }

            XcmpRadioStatusReply statusReply = message as XcmpRadioStatusReply;
            // Only ReadRssi replies raise OnRssiResult, and they are then raised through
            // OnMessageReceived as well.
            if (statusReply != null && statusReply.Condition == StatusCondition.ReadRssi && OnRssiResult != null)
            {
                OnRssiResult(statusReply.Rssi, state);
            }
            if (OnMessageReceived != null)
            {
                OnMessageReceived(message, state);
            }
        }
    }
}
