namespace Garlevik.Xcmp.Messages
{
    /// <summary>
    /// The state of a data session.
    /// </summary>
    public enum DataSessionState : byte
    {
        /// <summary>
        /// These go on the wire as one byte. The high nibble groups them: unit transfers, session
        /// start and end, interrupts, then release.
        /// </summary>
        Unit = 2,
        UnitTransmitSuccess = 3,
        UnitTransmitFailure = 4,
        Start = 0x10,
        End = 0x11,
        InterruptInProgress = 0x20,
        InterruptDenied = 0x21,
        InterruptUnable = 0x22,
        InterruptChannelClear = 0x23,
        RELEASE = 0x30
    }

    /// <summary>
    /// The kind of device initialization message.
    /// </summary>
    public enum DeviceInitType : byte
    {
        DeviceInitStatus = 0,
        DeviceInitComplete = 1
    }

    /// <summary>
    /// The state of a device.
    /// </summary>
    public enum DeviceState : byte
    {
        Default = 0,
        NoDetect = 1,
        Enabled = 2,
        Disabled = 3,
        Program = 4,
        Reset = 5
    }

    /// <summary>
    /// The power up status of a device.
    /// </summary>
    public enum DeviceStatus : ushort
    {
        /// <summary>
        /// Two bytes wide, unlike the other enums in this file.
        /// </summary>
        PowerUpSuccess = 0,
        FatalError = 0x80
    }

    /// <summary>
    /// The type of a device.
    /// </summary>
    public enum DeviceType : byte
    {
        UnknownDevice = 0,
        RFTransceiver = 1,
        ControlHead = 2,
        SirenPA = 3,
        VRS = 4,
        TRC_Consolette = 5,
        VehicularAdapter = 6,
        OptionBoard = 7,
        ExternalMic = 9,
        IPPeripheral = 10,
        NonIPPeripheral = 11
    }

    /// <summary>
    /// The type of a generic object flash message.
    /// </summary>
    public enum GobFlashMessageType : byte
    {
        /// <summary>
        /// Sent as the first payload byte by Xcmp.SendXcmpDataBroadcast. Values 9 and 10 are not
        /// defined.
        /// </summary>
        FlashType_Null = 0,
        HEX_data = 1,
        Flash_Success = 2,
        Flash_Fail = 3,
        Update_App_Begin_Addr = 4,
        Update_App_Begin_Addr_Ack = 5,
        Update_App_Begin_Addr_Nack = 6,
        Query_App_Type = 7,
        Query_App_Type_Rsp = 8,
        Lock_Page = 11,
        Lock_Page_Ack = 12,
        Unlock_Page = 13,
        UnLock_Page_Ack = 14,
        FactoryTest = 15
    }

    /// <summary>
    /// The function of a generic object flash request.
    /// </summary>
    public enum GobFunction : byte
    {
        Query = 0,
        Start = 3,
        Stop = 4,
        Reset = 5,
        GOBBootPinEnable = 6,
        GOBBootPinDisable = 7
    }

    /// <summary>
    /// The type of a remote address.
    /// </summary>
    public enum RemoteAddressType : byte
    {
        /// <summary>
        /// Each value needs a case in XcmpDestinationAddress.AddressType, which derives the address
        /// size from it. An unlisted value keeps the previous size.
        /// </summary>
        LocalDevice = 0,
        GarlevikID = 1,
        IPAddress = 2,
        MdcID = 5,
        QuikCallII = 11
    }

    /// <summary>
    /// The result of a request.
    /// </summary>
    public enum ResultCodes : byte
    {
        Success = 0,
        Failure = 1,
        IncorrectMode = 2,
        OpcodeNotSupported = 3,
        InvalidParameter = 4,
        ReplyTooBig = 5,
        SecurityLocked = 6,
        FunctionNotAvailable = 7
    }

    /// <summary>
    /// The function of a shutdown request.
    /// </summary>
    public enum ShutDownFunction : byte
    {
        /// <summary>
        /// 0 is not defined here, so a request must set Function explicitly.
        /// </summary>
        ShutDownDevice = 1,
        ResetDevice = 2
    }

    /// <summary>
    /// The reason for a shutdown.
    /// </summary>
    public enum ShutdownReason : byte
    {
        ReasonNotSpecified = 0,
        PowerButtonPressed = 1,
        IgnitionTransitionedToInactive = 2,
        RemoteCommandReceived = 3
    }

    /// <summary>
    /// The status requested from the radio.
    /// </summary>
    public enum StatusCondition : byte
    {
        /// <summary>
        /// Replies to ReadRssi are also routed to Xcmp.OnRssiResult, ahead of OnMessageReceived.
        /// </summary>
        ReadRssi = 2,
        ReadModelNumber = 7,
        ReadSerialNumber = 8,
        ReadElectronicSerialNumber = 9,
        ReadCurrentSignalingMode = 13,
        ReadRadioID = 14
    }

    /// <summary>
    /// The version information requested from the radio.
    /// </summary>
    public enum VerInfoDeviceType : byte
    {
        HostSoftware = 0,
        RFBand = 99,
        PowerLevel = 101,
        /// <summary>
        /// Option board entries start at 128.
        /// </summary>
        OptionBoardFirmwareVersion = 128,
        OptionBoardHardwareVersion = 129
    }

    /// <summary>
    /// The attributes of a device.
    /// </summary>
    public enum XcmpDeviceAttribute : byte
    {
        XcmpDeviceFamily = 0,
        XcmpDeviceDisplay = 2,
        XcmpDeviceSpeaker = 3,
        XcmpDeviceRFBand = 4,
        XcmpDeviceGpioCtrl = 5,
        XcmpDeviceRadioType = 7,
        XcmpDeviceKeypad = 9,
        XcmpDeviceChannelKnob = 13,
        XcmpDeviceVirtualPersonalitySupport = 14
    }
}
