using System;

using Garlevik.Xnl;
using Garlevik.Xnl.Messages;
using Garlevik.Xcmp.Messages;


namespace Garlevik.Xcmp
{
    /// <summary>
    /// A delegate notifying the registered listener that the XCMP connection with the radio was opened successfully.
    /// </summary>
    public delegate void XcmpConnectionDelegate();

    /// <summary>
    /// A delegate indicating the result of an asynchronous send operation.
    /// </summary>
    public delegate void XcmpErrorDelegate(XcmpError error);

    /// <summary>
    /// XcMPserviceErrorCode Error Codes.
    /// </summary>
    public enum XcmpError
    {
        /// <summary>
        /// The codes are negative and consecutive, from -200 up to -195, so none equals zero or a
        /// positive value. OnError passes these members to report the result of a connection
        /// attempt. An int cast to XcmpError names a member only inside this range; any other int
        /// still casts but matches no member.
        /// </summary>
        UnknownError = -200,
        InvalidParameter = -199,
        AlreadyConnected = -198,
        ConnectionFailure = -197,
        NoReply = -196,
        /// <summary>
        /// A new code placed at -194 keeps the sequence unbroken. Reusing a number already taken
        /// would make two members compare equal and be indistinguishable to an OnError listener.
        /// </summary>
        RequestTimeout = -195,
    }

    /// <summary>
    /// The opcode of a default XCMP message.
    /// </summary>
    public enum XcmpOpcode : ushort
    {
        /// <summary>
        /// Sending this message allows the receiving device to start or stop a transmission the receiving device is ready to send regardless if the radio is busy, not busy, transmitting, 
        /// or receiving.
        /// </summary>
        TxControlRequest = 0x0415,

        /// <summary>
        /// This message requests the status of the specified radio.
        /// </summary>
        RadioStatusRequest = 0x0E, 

        /// <summary>
        /// This message sends the requested status of the specified radio. That is the status for either the radio ID, radio serial number, radio electronic serial number, internet 
        /// protocol (IP) address, radio quiet control state, radio current channel, or radio tone silence detection module state.
        /// </summary>
        RadioStatusReply = 0x800E, 

        /// <summary>
        /// The message is broadcast by the gateway of all non-IP peripherals when a peripheral device state is changed with the Group Flash Release Number message.
        /// </summary>
        DeviceInitStatus = 0xB400, 

        /// <summary>
        /// The message is used to request a state change of a GPIO address.
        /// </summary>
        DataRequest = 0x041D, 

        /// <summary>
        /// This message indicates the result of several GPIO-based requests to start or end a data session.
        /// </summary>
        /// <remarks>Supports:
        /// <list type="bullet">
        /// <item><description>Data Session Start (0x10)</description></item>
        /// <item><description>Data Session End (0x11)</description></item>
        /// </list></remarks>
        DataReply = 0x841D, 

        /// <summary>
        /// The message is used for various purposes, including following:
        /// <list type="bullet">
        /// <item><description>To send data or handshakes from a user interface client connected on an INET socket to any wired peripherals device and to associate information 
        /// about the source of the data</description></item>
        /// <item><description>To send data from any wired peripheral device to all connected INET clients</description></item>
        /// <item><description>To send a handshake from any wired peripheral device to a designated INET client, multitasking occurs with data if used by a software being 
        /// developed.</description></item>
        /// </list>
        /// </summary>
        DataBroadcast = 0xB41D, 

        /// <summary>
        /// The message is sent to any unit causing the radio to apply the software upgrade package on next power up and block any network communications after receipt of the response.
        /// </summary>
        DevMgmtRequest = 0x0428, 

        /// <summary>
        /// The message reports device management requests received from any peripheral device.
        /// </summary>
        DevMgmtReply = 0x8428, 

        /// <summary>
        /// The message is sent to any unit to cause it to shut down or reset.
        /// </summary>
        ShutDownRequest = 0x040A, 

        /// <summary>
        /// The message reports result shutdown/reset request received from any peripheral device.
        /// </summary>
        ShutDownReply = 0x840A, 

        /// <summary>
        /// This message is broadcast by a peripheral device when detecting its ignition state, switch or keyswitch accessory switch were turned off and therefore the host shuts down.
        /// </summary>
        ShutDownBroadcast = 0xB40A, 

        /// <summary>
        /// This message requests the host software or hardware revision string from the host.
        /// </summary>
        /// <remarks>Sets the contents of the XCMP Version Information Reply.</remarks>
        VersionInfoRequest = 0x0F,
        
        /// <summary>
        /// This is the reply message, used in combination with the VersionInfoRequest.
        /// </summary>
        VersionInfoReply = 0x800F, 
    }

    /// <summary>
    /// A delegate notifying the registered listener that the RSSI data was received.
    /// </summary>
    public delegate void XcmpRssiDelegate(double rssiValue, object state);

    /// <summary>
    /// A delegate notifying the registered listener that the system map data of the radio was received.
    /// </summary>
    public delegate void XcmpSysMapBroadcastDelegate(SysmapDevice[] connectedDevices);

    ///<summary>
    /// IXcmp Interface.
    /// </summary>
    public interface IXcmp
    {
        /// <summary>
        /// Returns a value indicating whether the connection with the radio is open.
        /// </summary>
        /// <returns>A bool indicating whether the connection with the radio is open.</returns>
        /// <seealso cref="OnConnect"/>
        bool IsXCMPConnected();

        /// <summary>
        /// Opens an XCMP connection with the radio. The connection may not be successful, and usually is only valid for a short time before the connection is terminated by the radio. You should always listen for the OnConnect and OnError events after calling this method.
        /// </summary>
        /// <param name="ip">An IPv4 address in string format indicating the radio.</param>
        /// <param name="authKey">A string representing the radio's authentication key. This is provided in the GARLEVIK CPS when the Remote option is enabled in the Radio Management preferences.</param>
        /// <seealso cref="OnConnect"/>
        void Connect(string ip, string authKey,string delta);

        /// <summary>
        /// Closes the existing XCMP connection with the radio.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Creates and sends an XCMP TX control message to the radio.
        /// </summary>
        /// <param name="function">The transmit control function function to be performed by the radio.</param>
        /// <param name="mode">Contains the mode to transmit if the requested function is start. </param>
        /// <param name="callback">The callback to notify that the message is successfully sent.</param>
        void SendXcmpTxCtrlRequest(TXControlFunction function, byte mode, MessageSendStatusDelegate callback);

        /// <summary>
        /// Creates and sends an XCMP radio RSSI request to the radio.
        /// </summary>
        /// <param name="state">An opaque object to be returned with the RSSI result.</param>
        /// <param name="callback">The callback to notify that the message is successfully sent.</param>
        void SendXcmpRssiRequest(object state, MessageSendStatusDelegate callback);

        /// <summary>
        /// Creates and sends an XCMP radio status request to the radio.
        /// </summary>
        /// <param name="status">The status that the radio should respond with.</param>
        /// <param name="callback">The callback to notify that the message is successfully sent.</param>
        void SendXcmpRadioStatusRequest(StatusCondition status, object state, MessageSendStatusDelegate callback);

        /// <summary>
        /// Creates and sends an XCMP data message to the radio.
        /// </summary>
        /// <param name="function">The data function to be performed by the radio.</param>
        /// <param name="dataProtocol">The data protocol to be used.</param>
        /// <param name="sessionID">The session ID to be used for data hold-off or queuing data.</param>
        /// <param name="destination">The destination data gateway port. This is an InetSocket.</param>
        /// <param name="state">An opaque object to be returned by the send status callback.</param>
        /// <param name="callback">The send status delegate that is called after the message is sent.</param>
        void SendXcmpDataRequest(DataTransferFunction function, DataProtocol dataProtocol, byte sessionID, ushort destination, object state, MessageSendStatusDelegate callback);

        /// <summary>
        /// Creates and sends an XCMP data broadcast message to the radio.
        /// </summary>
        /// <param name="sessionState">An enumeration value indicating the session state when broadcasting data.</param>
        /// <param name="type">An enumeration indicating the type of message being sent.</param>
        /// <param name="destination">The destination data gateway port. This is an InetSocket. Currently XCMP only supports data gateway port 9, so this value should be the constant XcmpInetSocket.InetPort.XcmpDataGatewayPort.</param>
        /// <param name="payloadData">A byte array representing the data to be sent.</param>
        /// <param name="callback">The send status delegate to be called after the message is sent. </param>
        void SendXcmpDataBroadcast(DataSessionState sessionState, byte sessionID, GobFlashMessageType type, ushort destination, byte[] payloadData, MessageSendStatusDelegate callback);

        /// <summary>
        /// Creates and sends an XCMP version information request to the radio.
        /// </summary>
        /// <param name="type">The version info type that the radio should respond with.</param>
        /// <param name="destination">The destination data gateway port. This is an InetSocket. Currently XCMP only support data gateway port 9, so this value should be the constant XcmpInetSocket.InetPort.XcmpDataGatewayPort.</param>
        /// <param name="callback">The send status delegate to be called after the message is sent.</param>
        void SendVerInfoRequest(VerInfoDeviceType type, ushort destination, object state, MessageSendStatusDelegate callback);

        /// <summary>
        /// Creates and sends a generic object flash (GOB) request to the radio.
        /// </summary>
        /// <param name="deviceType">The device type for which this GOB is intended.</param>
        /// <param name="function">The GOB function that the radio or peripheral is to perform.</param>
        /// <param name="deviceID">The unique device ID for the device.</param>
        /// <param name="destination">The destination data gateway port. This is an InetSocket. Currently XCMP only supports data gateway port 9, so this value should be the constant XcmpInetSocket.InetPort.XcmpDataGatewayPort.</param>
        /// <param name="callback">The send status delegate to be called after the message is sent.</param>
        void SendDevMgmtRequest(DeviceType deviceType, GobFunction function, byte deviceID, ushort destination, MessageSendStatusDelegate callback);

        /// <summary>
        /// Creates and sends a shutdown request to the radio.
        /// </summary>
        /// <param name="reason">An enumeration specifying the reason that the radio is being shut down.</param>
        /// <param name="destination">The destination data gateway port. This is an InetSocket. Currently XCMP only supports data gateway port 9, so this value should be the constant XcmpInetSocket.InetPort.XcmpDataGatewayPort.</param>
        /// <param name="callback">The send status delegate to be called after the message is sent.</param>
        void SendXcmpShutDownRequest(ShutDownFunction function, ShutdownReason reason, ushort destination, MessageSendStatusDelegate callback);

        /// <summary>
        /// Sends an XCMP message to the radio.
        /// </summary>
        /// <param name="message">The message to be sent to the radio.</param>
        /// <param name="destination">A ushort representing the destination of the message.</param>
        /// <param name="callback">An optional send status callback, allowing the listener to be notified when the message is sent.</param>
        /// <param name="state">An optional opaque application object to be returned by the send status callback.</param>
        void Send(XcmpMessage message, ushort destination, MessageSendStatusDelegate callback, object state);

        /// <summary>
        /// Sends an XCMP message to the radio.
        /// </summary>
        /// <param name="message">The message to be sent to the radio.</param>
        /// <param name="callback">An optional send status callback, allowing the listener to be notified when the message is sent.</param>
        /// <param name="state">An optional opaque application object to be returned by the send status callback.</param>
        void Send(XcmpMessage message, MessageSendStatusDelegate callback, object state);

        /// <summary>
        /// Blocks the current thread until the device management transmit queue is empty.
        /// </summary>
        /// <seealso cref="IXnl.Join()"/>
        /// <seealso cref="IXnl.Join(int)"/>
        void Join();

        /// <summary>
        /// Blocks the current thread until either the device management transmit queue is empty or the specified timeout passes.
        /// </summary>
        /// <param name="timeout">The maximum time in milliseconds or the join operation to block for. This should be greater than zero.</param>
        /// <seealso cref="IXnl.Join()"/>
        /// <seealso cref="IXnl.Join(int)"/>
        void Join(int timeout);

        /// <summary>
        /// An event emitted that notifies the listener when the RSSI data from a <see cref='SendXcmpRssiRequest'/> call is received.
        /// </summary>
        event XcmpRssiDelegate OnRssiResult;

        /// <summary>
        /// An enum event emitted that indicates the result of a connection attempt to the radio. <see cref="Garlevik.Xcmp.XcmpError"/> holds the possible values for this event.
        /// </summary>
        event XcmpErrorDelegate OnError;

        /// <summary>
        /// An event emitted after a connection with the radio has successfully been opened. The application can then use the XCMP methods to control aspects of the radio and listen for any radio broadcasts.
        /// </summary>
        event XcmpConnectionDelegate OnConnect;

        /// <summary>
        /// An event emitted that notifies the listener when the siteID information has been received.
        /// </summary>
        event XcmpSysMapBroadcastDelegate OnSysMapBroadcast;
        
        /// <summary>
        /// An event emitted whenever a new message is received.
        /// </summary>
        event XcmpMessageReceived OnMessageReceived;

    }

    /// <summary>
    /// A delegate signature for a generic Xcmp message received event.
    /// </summary>
    /// <param name="state">The state object specified for the associated send operation.</param>
    public delegate void XcmpMessageReceived(XcmpMessage message, object state);

}

namespace Garlevik.Xcmp.Messages
{
    /// <summary>
    /// The possible values for the FunctionType parameter in the XcmpDataRequest method. 
    /// </summary>
    /// <remarks>Refer to GARLEVIK™ Connect Plus Basic/Advanced System Planner.</remarks>
    public enum DataTransferFunction : byte
    {
        /// <summary>
        /// The byte base type limits every function code to 0x00-0xFF. Codes 1 to 6 are the data
        /// unit kinds, 0x10-0x11 control a data session and 0x20-0x21 are the GOB codes; 5 has no
        /// member. The default value 0 matches no member, so a field left unset holds an unnamed
        /// function.
        /// </summary>
        SingleDataUnit = 1,
        PriorityDataUnit = 2,
        ImmediateDataUnit = 3,
        SingleUnbufferedDataUnit = 4,
        ImmediateUnbufferedDataUnit = 6,
        /// <summary>
        /// These two must stay 0x10 and 0x11, the values the DataReply opcode lists as the session
        /// results it supports.
        /// </summary>
        DataSessionStart = 0x10,
        DataSessionEnd = 0x11,
        /// <summary>
        /// Placing the GOB codes at 0x20 and 0x21 keeps the groups apart by their high nibble: 0x0_
        /// for data units, 0x1_ for sessions and 0x2_ here.
        /// </summary>
        GOB_GET_STATUS = 0x20,
        OB_ACTIVE_REQUEST = 0x21
    }

    /// <summary>
    /// The possible values for the DataProtocol parameter in the <see cref="IXcmp"/> methods <see cref="IXcmp.SendXcmpDataBroadcast"/> and <see cref="Garlevik.Xcmp.IXcmp.SendXcmpDataRequest"/>.
    /// </summary>
    public enum DataProtocol : byte
    {
        /// <summary>
        /// Lrrp is 0x00 and is therefore default(DataProtocol). A field or array element that is
        /// never assigned reads as Lrrp, not as None.
        /// </summary>
        Lrrp = 0x00,
        Tmp = 0x20,
        TP = 0x30,
        RawData = 0x50,
        DmrMessageData = 0x80,
        /// <summary>
        /// These are declared after DmrMessageData but are valued 0x60 and 0x61. Only the assigned
        /// number matters, and Enum.GetValues returns members ordered by value, so these two come
        /// before DmrMessageData (0x80) in that list.
        /// </summary>
        SEND_GOB_STATUS = 0x60,
        CLOSE_COMMS_SESSION = 0x61,
        /// <summary>
        /// None takes 0xFF, the highest value a byte holds, which leaves 0x00-0xFE for protocol
        /// codes. A new member given 0xFF would compare equal to None.
        /// </summary>
        None = 0xFF
    }

    /// <summary>
    /// The possible values for the Function parameter of the SendXcmpTxCtrlRequest method.
    /// </summary>
    public enum TXControlFunction : byte
    {
        /// <summary>
        /// Start and Stop begin at 1, so default(TXControlFunction), which is 0, is neither. The
        /// mode argument of SendXcmpTxCtrlRequest applies only when the function is Start.
        /// </summary>
        Start = 1,
        Stop = 2
    }
}
