/*
 * Finds radios attached over USB, pairs each with its network adapter, and queries it over an XCMP
 * session for radio ID, serial number, firmware versions and option-board details. GetRadioInfo
 * first calls GetUsbInfo, which runs a WMI query against Win32_PnPEntity and returns a dictionary
 * keyed by device name. It then matches every network interface whose description prefix equals
 * one of those names to take its IPv4 addresses, and runs GetRadioXcmpInfo for that radio. Each
 * RadioInfo also round-trips through XML attributes via IXmlSerializable. Two instances compare
 * equal by serial number.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Management;

using Garlevik.Xcmp;
using Garlevik.Xcmp.Messages;
using Garlevik.Xnl;
using Garlevik.Xnl.Messages;

namespace Garlevik
{
    /// <summary>
    /// Stored in XML as its integer value in the Type attribute; GetUsbInfo starts every radio at
    /// UNKNOWN and changes it only for the two recognised product IDs.
    /// </summary>
    public enum RadioType
    {
        UNKNOWN = -1,
        PORTABLE = 0,
        MOBILE = 1,
        REPEATER= 2
    }

#region [RadioInfo]

    /// <summary>
    /// Holds one radio's USB identity, its network addresses, XCMP-derived version data and derived
    /// addressing. Every public property is XmlIgnore because ReadXml and WriteXml carry the data
    /// as attributes instead.
    /// </summary>
    [XmlRoot("Radios")]
    [Serializable]
    public class RadioInfo : IXmlSerializable
    {
        private const string VID_RADIO = "0CAD";

        /// <summary>
        /// Compared with the four characters that follow "PID_" in the PnP device ID; PID_MOBILE is
        /// checked the same way.
        /// </summary>
        private const string PID_PORTABLE = "1020";

        private const string PID_MOBILE = "1021";

        /// <summary>
        /// DeviceName given by GetRadioInfo to radios left without an ID or a gateway address.
        /// </summary>
        private const string UNKNOWN_RADIO = "Unknown";

        private int _id;

        /// <summary>
        /// Set directly by its property or by ReadXml, but recomputed whenever ID or CaiNetworkID
        /// is assigned.
        /// </summary>
        private IPAddress _caiIPAddress;

        private byte _caiNetworkID;

        private string  _pnpDeviceID;

        [XmlIgnore]
        public string PnpDeviceID
        {
            get { return _pnpDeviceID; }
            set { _pnpDeviceID = value; }
        }

        private string  _deviceName;

        [XmlIgnore]
        public string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; }
        }

        private string  _service;

        [XmlIgnore]
        public string Service
        {
            get { return _service; }
            set { _service = value; }
        }

        private string  _driverPath;

        [XmlIgnore]
        public string DriverPath
        {
            get { return _driverPath; }
            set { _driverPath = value; }
        }

        private string  _infName;

        [XmlIgnore]
        public string InfName
        {
            get { return _infName; }
            set { _infName = value; }
        }

        /// <summary>
        /// Filled by GetRadioInfo from the adapter's IPv4 gateway; GetRadioXcmpInfo connects to
        /// this address.
        /// </summary>
        private IPAddress _localIPAddress;

        [XmlIgnore]
        public IPAddress LocalIPAddress
        {
            get { return _localIPAddress; }
            set { _localIPAddress = value; }
        }

        /// <summary>
        /// Filled by GetRadioInfo from the adapter's first IPv4 unicast address.
        /// </summary>
        private IPAddress _peripheralIPAddress;

        [XmlIgnore]
        public IPAddress PeripheralIPAddress
        {
            get { return _peripheralIPAddress; }
            set { _peripheralIPAddress = value; }
        }

        private RadioType _type;

        [XmlIgnore]
        public RadioType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        private bool _routeAdded;

        [XmlIgnore]
        public bool RouteAdded
        {
            get { return _routeAdded; }
            set { _routeAdded = value; }
        }

        private string _serialNumber;

        /// <summary>
        /// Assigning CaiNetworkID while _id is still 0 already runs Util.GetIPAddress(0x0c, 0), so
        /// a new instance starts with a non-null CaiIPAddress.
        /// </summary>
        public RadioInfo()
        {
            CaiNetworkID = 0x0c;
            CaiGroupNetworkID = 0xe1;
            RouteAdded = false;
        }

        [XmlIgnore]
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        private string _radioFwVer;

        [XmlIgnore]
        public string RadioFwVer
        {
            get { return _radioFwVer; }
            set { _radioFwVer = value; }
        }

        private  string _gobFWVer;

        [XmlIgnore]
        public string GobFWVer
        {
            get { return _gobFWVer; }
            set { _gobFWVer = value; }
        }

        private string _gobHWVer;

        [XmlIgnore]
        public string GobHWVer
        {
            get { return _gobHWVer; }
            set { _gobHWVer = value; }
        }

        private string _gobActiveApp;

        [XmlIgnore]
        public string GOBActiveApp
        {
            get { return _gobActiveApp; }
            set { _gobActiveApp = value; }
        }

        /// <summary>
        /// Set by the system-map broadcast handler in GetRadioXcmpInfo; stays null when no such
        /// broadcast arrives.
        /// </summary>
        private SysmapDevice[] _connectedDevices;

        [XmlIgnore]
        public SysmapDevice[] SysmapArray
        {
            get { return _connectedDevices; }
            set { _connectedDevices = value; }
        }

        #region ID, caiIpAddress, caiNetworkId class abstraction

        /// <summary>
        /// The ID and CaiNetworkID setters keep CaiIPAddress in step. Each non-zero network ID
        /// yields Util.GetIPAddress(networkID, ID), and a network ID of 0 clears the address to
        /// null. The XCMP reply that sets ID therefore also replaces CaiIPAddress.
        /// </summary>
        [XmlIgnore]
        public int ID
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
                if ( _caiNetworkID != 0 )
                {
                    _caiIPAddress = Util.GetIPAddress( _caiNetworkID, _id );
                }
                else
                {
                    _caiIPAddress = null;
                }
            }
        }

        [XmlIgnore]
        public IPAddress CaiIPAddress
        {
            get
            {
                return _caiIPAddress;
            }
            set
            {
                _caiIPAddress = value;
            }
        }

        /// <summary>
        /// Its setter recomputes CaiIPAddress from the current ID, so assigning this before or
        /// after ID gives the same final address.
        /// </summary>
        [XmlIgnore]
        public byte CaiNetworkID
        {
            get
            {
                return _caiNetworkID;
            }
            set
            {
                _caiNetworkID = value;
                if ( _caiNetworkID != 0 )
                {
                    _caiIPAddress = Util.GetIPAddress( value, ID );
                }
                else
                {
                    _caiIPAddress = null;
                }
            }
        }

        private byte _caiGroupNetworkID;

        [XmlIgnore]
        public byte CaiGroupNetworkID
        {
            get { return _caiGroupNetworkID; }
            set { _caiGroupNetworkID = value; }
        }
 
        #endregion

        private static byte[] _bitConverter0;

        public static byte[] BitConverter0
        {
            get { return _bitConverter0; }
            set { _bitConverter0 = value; }
        }

        /// <summary>
        /// Returns null, as IXmlSerializable implementations conventionally do.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return ( null );
        }

        /// <summary>
        /// Reads every value from attributes of the current element. A missing attribute comes back
        /// as null, which Convert turns into 0 or false, so a missing Type becomes PORTABLE.
        /// </summary>
        public void ReadXml( XmlReader reader )
        {
            PnpDeviceID = reader["PnpDeviceID"];
            DeviceName = reader["DeviceName"];
            Service = reader["Service"];
            DriverPath = reader["DriverPath"];
            InfName = reader["InfName"];

            long value;

            // Addresses are stored as the 64-bit IPAddress.Address value, with 0 standing for
            // null; any non-zero value rebuilds an IPv4 address.
            value = Convert.ToInt64( reader["LocalIPAddress"] );
            if ( value != 0 )
            {
                LocalIPAddress = new IPAddress(value);
            }
            else
            {
                LocalIPAddress = null;
            }

            value = Convert.ToInt64( reader["PeripheralIPAddress"] );
            if ( value != 0 )
            {
                PeripheralIPAddress = new IPAddress(value);
            }
            else
            {
                PeripheralIPAddress = null;
            }

            value = Convert.ToInt64( reader["CaiIPAddress"] );
            if ( value != 0 )
            {
                CaiIPAddress = new IPAddress(value);
            }
            else
            {
                CaiIPAddress = null;
            }

            // The cast does not check the range, so any integer is accepted as a RadioType.
            Type = (RadioType)Convert.ToInt32( reader["Type"] );
            RouteAdded = Convert.ToBoolean( reader["RouteAdded"] );

            // ID and CaiNetworkID are assigned last, and both setters recompute CaiIPAddress. The
            // final address therefore comes from these two values, or is null when CaiNetworkID is
            // 0, rather than from the CaiIPAddress attribute read above.
            ID = Convert.ToInt32( reader["ID"] );
            CaiNetworkID = Convert.ToByte( reader["CaiNetworkID"] );
            CaiGroupNetworkID = Convert.ToByte(reader["CaiGroupNetworkID"]);
            // Moves the reader past this element so the caller's serializer can continue with the
            // next node.
            reader.Read();
        }

        /// <summary>
        /// Writes the same attribute set ReadXml expects. Null strings make WriteAttributeString
        /// emit empty values, and null addresses are written as 0.
        /// </summary>
        public void WriteXml( XmlWriter writer )
        {
            writer.WriteAttributeString( "PnpDeviceID", PnpDeviceID );
            writer.WriteAttributeString( "DeviceName", DeviceName );
            writer.WriteAttributeString( "Service", Service );
            writer.WriteAttributeString( "DriverPath", DriverPath );
            writer.WriteAttributeString( "InfName", InfName );

            long value;

            if ( LocalIPAddress != null )
            {
                value = LocalIPAddress.Address;
            }
            else
            {
                value = 0;
            }
            writer.WriteAttributeString( "LocalIPAddress", value.ToString() );

            if ( PeripheralIPAddress != null )
            {
                value = PeripheralIPAddress.Address;
            }
            else
            {
                value = 0;
            }
            writer.WriteAttributeString( "PeripheralIPAddress", value.ToString() );

            if ( CaiIPAddress != null )
            {
                value = CaiIPAddress.Address;
            }
            else
            {
                value = 0;
            }
            writer.WriteAttributeString( "CaiIPAddress", value.ToString() );
            
            writer.WriteAttributeString( "Type", ((int)Type).ToString() );
            // bool.ToString gives "True" or "False", which Convert.ToBoolean parses back in
            // ReadXml.
            writer.WriteAttributeString( "RouteAdded", RouteAdded.ToString() );

            writer.WriteAttributeString( "ID", ID.ToString() );
            writer.WriteAttributeString( "CaiNetworkID", CaiNetworkID.ToString() );
            writer.WriteAttributeString("CaiGroupNetworkID", CaiGroupNetworkID.ToString());
        }

        /// <summary>
        /// Passes false to GetUsbInfo, so DriverPath and InfName stay empty. A radio whose adapter
        /// is not found keeps its null addresses and zero ID and ends up named "Unknown". The
        /// returned collection is the dictionary's value view.
        /// </summary>
        public static ICollection<RadioInfo> GetRadioInfo()
        {
            Dictionary<string, RadioInfo> usbGroup = GetUsbInfo(false);

            RadioInfo ri;
            string dname;
            foreach (NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()) //get interface description as it may only be type network NIC
            {
                // Keeps the description text before the first '-', trimmed, so it matches the WMI
                // Name key; for example "ABC Device - 2" becomes "ABC Device".
                dname = nic.Description.Split('-')[0].Trim();
                if (usbGroup.TryGetValue(dname, out ri))
                {
                    try
                    {
                        // Takes the first IPv4 unicast address and ignores IPv6 entries.
                        foreach (UnicastIPAddressInformation addr in nic.GetIPProperties().UnicastAddresses)
                        {
                            if (addr.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                ri.PeripheralIPAddress = addr.Address;
                                break;
                            }
                        }

                        // This loop has no break, so with several IPv4 gateways the last one wins.
                        foreach (GatewayIPAddressInformation addr in nic.GetIPProperties().GatewayAddresses)
                        {
                            if (addr.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                ri.LocalIPAddress = addr.Address;
                            }
                        }
                    }
                    catch { }

                    // Runs in its own try so that an address-lookup failure does not skip the XCMP
                    // query. When no gateway was found, LocalIPAddress is null and the Connect
                    // call throws, which this catch absorbs.
                    try
                    {
                        GetRadioXcmpInfo(ri);
                    }
                    catch { };
                }
            }

            // Must run after the XCMP queries, because GetRadioXcmpInfo sends ri.DeviceName in its
            // status requests. Renaming here does not change the dictionary keys.
            foreach (RadioInfo ari in usbGroup.Values)
            {
                if (ari.ID == 0 ||
                    ari.LocalIPAddress == null ||
                    String.IsNullOrEmpty(ari.LocalIPAddress.ToString() ))
                {
                    ari.DeviceName = UNKNOWN_RADIO;
                }
                else
                {
                    ari.DeviceName = (ari.LocalIPAddress + " / " + ari.ID);
                }
            }

            return usbGroup.Values;
        }

        #region [GetRadioXcmpInfo]
        /// <summary>
        /// Runs a chained request/reply sequence driven by the event handlers. Connecting requests
        /// the radio ID; the ID reply requests the serial number; the serial reply requests the
        /// host software version. The option-board hardware version, firmware version and status
        /// follow only when a system-map broadcast has supplied a non-zero gobAddress before the
        /// software-version reply arrives. ID and SerialNumber are written to ri as replies arrive;
        /// the other values are copied after Join.
        /// </summary>
        static void GetRadioXcmpInfo( RadioInfo ri )
        {
            Xcmp.Xcmp x = new Xcmp.Xcmp();
            string radioFwVer=string.Empty;
            string gobFWVer=string.Empty;
            string gobHWVer=string.Empty;
            // Defaults survive when the session ends early or Join returns before the matching
            // replies arrive.
            string activeApp = "Can not be read";
            ushort gobAddress = 0;
            string  localState = string.Empty;

            // The request carries ri.DeviceName, which at this point is still the WMI device name.
            x.OnConnect += new XcmpConnectionDelegate(delegate
            {
                x.SendXcmpRadioStatusRequest(StatusCondition.ReadRadioID, ri.DeviceName, null);
            });

            x.OnMessageReceived += new XcmpMessageReceived(delegate(XcmpMessage message, Object state)
            {
                if (message is XcmpRadioStatusReply)
                {
                    XcmpRadioStatusReply r = (XcmpRadioStatusReply)message;
                    // Assigning ri.ID also recomputes ri.CaiIPAddress through the ID setter.
                    if (r.Condition == StatusCondition.ReadRadioID)
                    {
                        ri.ID = r.RadioID;
                        x.SendXcmpRadioStatusRequest(StatusCondition.ReadSerialNumber, ri.DeviceName, null);
                    }
                    if (r.Condition == StatusCondition.ReadSerialNumber)
                    {
                        ri.SerialNumber = r.SerialNumber;
                        // localState tells the version-info replies apart, because they all arrive
                        // as the same message type. They move from RadioFWVersion to GOBHWVersion
                        // to GOBFWVersion.
                        localState = "RadioFWVersion";
                        x.SendVerInfoRequest(VerInfoDeviceType.HostSoftware, 0, null,null);
                    }
                }
                else if (message is XcmpVersionInfoReply )
                {
                    //Application Firmware Version
                    if (localState.Equals("RadioFWVersion"))
                    {
                        ProcessXcmpVerInfoReply(message, out radioFwVer);
                        // gobAddress 0 means no option board was found in the system map, so the
                        // session ends after the radio firmware version.
                        if (gobAddress != 0)
                        {
                            localState = "GOBHWVersion";
                            x.SendVerInfoRequest(VerInfoDeviceType.OptionBoardHardwareVersion, gobAddress, null, null);
                        }
                        else
                        {
                            if (x.IsXCMPConnected())
                            {
                                x.Disconnect();
                            }
                        }
					}
                    //GOB Hardware Version
                    else if (localState.Equals("GOBHWVersion"))
                    {
                        ProcessXcmpVerInfoReply(message, out gobHWVer);
                        localState = "GOBFWVersion";
                        x.SendVerInfoRequest(VerInfoDeviceType.OptionBoardFirmwareVersion, gobAddress, null, null);
                    }
                    //GOB FW Version
                    else if (localState.Equals("GOBFWVersion"))
                    {
                        ProcessXcmpVerInfoReply(message, out gobFWVer);
                        // After the last version reply, requests the option-board status.
                        // ProcessXcmpDataReply handles the reply, and the session then continues
                        // through the data-broadcast branch.
                        x.SendXcmpDataRequest(DataTransferFunction.GOB_GET_STATUS,
                            DataProtocol.SEND_GOB_STATUS, 0, gobAddress, null, null);
                    }
                }
                else if (message is XcmpDataReply)
                {
                    // For the status function, the reply is answered with a RELEASE broadcast; the
                    // reply to the later close-session request ends the connection.
                    ProcessXcmpDataReply(message, x, gobAddress, null);
                }
                else if (message is XcmpDataBroadcast)
                {
                    //Active App
                    XcmpDataBroadcast DataBroadcast = (XcmpDataBroadcast)message;
                    // When the first payload byte is 0x08, the second byte chooses between the two
                    // active-app labels. In every case the broadcast's session ID is closed with
                    // an OB_ACTIVE_REQUEST, and its reply later disconnects in
                    // ProcessXcmpDataReply.
                    if (DataBroadcast.DataPayload.PayloadLength > 0)
                    {
                        if (DataBroadcast.DataPayload.Payload[0] == 0x08)
                        {
                            activeApp = (DataBroadcast.DataPayload.Payload[1] == 1) ?
                                "GOB Bootloader" : "Third Party OB App.";
                        }
                    }
                    //Manage Comms Session
                    x.SendXcmpDataRequest(DataTransferFunction.OB_ACTIVE_REQUEST,
                    DataProtocol.CLOSE_COMMS_SESSION,
                    DataBroadcast.DataPayload.SessionID, gobAddress, null, null);
                }
            });
            // Stores the device list and refreshes gobAddress, which the version-reply branch
            // reads later.
            x.OnSysMapBroadcast += new XcmpSysMapBroadcastDelegate(delegate(SysmapDevice[] connectedDevices)
            {
                ri.SysmapArray = connectedDevices;
                gobAddress = GetGobAddress( connectedDevices );
            });

            // Authenticates with the key from the XNL_AUTH_KEY environment variable and a fixed
            // constant string. This throws when LocalIPAddress is null.
            x.Connect( ri.LocalIPAddress.ToString(),
                Environment.GetEnvironmentVariable("XNL_AUTH_KEY"), "9E3779B9");
            // Blocks in Join with 5000 before reading the captured locals, so values the handlers
            // set afterwards never reach ri.
            x.Join( 5000 );
            // Copies the captured locals into ri, then disconnects if the handlers have not
            // already done so.
            ri.GOBActiveApp = activeApp;
            ri.RadioFwVer = radioFwVer;
            ri.GobFWVer = gobFWVer;
            ri.GobHWVer = gobHWVer;
            if (x.IsXCMPConnected())
            {
                x.Disconnect();
            }
        }

        #endregion

        #region[Process Xcmp Version Info Reply]
        /// <summary>
        /// Returns the reply's Value only when its Result is Success and null otherwise, so a
        /// failed query stores null rather than the empty default.
        /// </summary>
        static void ProcessXcmpVerInfoReply(XcmpMessage message, out string value)
        {
            XcmpVersionInfoReply ver = (XcmpVersionInfoReply)message;
            if (ver.Result == ResultCodes.Success)
            {
                value = ver.Value;
            }
            else
            {
                value = null;
            }
        }
        #endregion

        #region [Process Xcmp Data Reply]
        /// <summary>
        /// The state argument is not used. Any other data-transfer function is ignored.
        /// </summary>
        static void ProcessXcmpDataReply(XcmpMessage message, IXcmp xcmp, ushort destinationAddress, object state)
        {
            XcmpDataReply DataReply = (XcmpDataReply)message;
            if (DataReply.Function == DataTransferFunction.GOB_GET_STATUS)
            {
                // A result of 0 answers the status reply with a RELEASE broadcast for the same
                // session, sending a four-byte zero payload to the option-board address.
                if (DataReply.Result == 0x00)
                {
                    xcmp.SendXcmpDataBroadcast(DataSessionState.RELEASE,
                                DataReply.SessionID, GobFlashMessageType.FlashType_Null,
                                destinationAddress,
                                BitConverter.GetBytes(0), null);
                }
            }
            else if (DataReply.Function == DataTransferFunction.OB_ACTIVE_REQUEST)
            {
                // This is the last step of the option-board exchange, so the session ends here.
                if (xcmp.IsXCMPConnected())
                {
                    xcmp.Disconnect();
                }
            }
        }

        #endregion


        /// <summary>
        /// Builds one RadioInfo per matching PnP entity, keyed by DeviceName. Two devices with the
        /// same name overwrite each other, so the later one is kept. When DriverInfo is true, it
        /// also looks up driver path and INF name through two further WMI queries per device.
        /// </summary>
        private static Dictionary<string, RadioInfo> GetUsbInfo(bool DriverInfo)
        {
            Dictionary<string, RadioInfo> _usbGroup = new Dictionary<string, RadioInfo>();

            string deviceName = string.Empty;
            string rtype = string.Empty;

            // In WQL LIKE, [_] matches a literal underscore and [01] one of those digits. Only
            // product IDs 1020 and 1021 under vendor 0CAD are returned, which matches the two PID
            // constants.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT PNPDeviceID, Name, Service " +
                "FROM Win32_PnPEntity WHERE PNPDeviceID LIKE '%VID[_]0CAD&PID[_]102[01]%'");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                RadioInfo ri = new RadioInfo
                { PnpDeviceID = string.Empty, DeviceName = string.Empty, 
                  Service = string.Empty, DriverPath = string.Empty, 
                  InfName = string.Empty};

                ri.PnpDeviceID = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty;
                ri.DeviceName = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty;
                ri.Service = queryObj["Service"] != null ? queryObj["Service"].ToString() : string.Empty;
                ri.Type = RadioType.UNKNOWN;
                rtype = ri.PnpDeviceID;
                // Takes four characters after "PID_"; for example, "USB\\VID_0CAD&PID_1021\\..."
                // gives "1021" and so MOBILE. The query guarantees the marker is present.
                rtype = rtype.Substring(rtype.IndexOf("PID_") + 4,4);
                if (rtype.Equals(PID_PORTABLE))
                {
                    ri.Type = RadioType.PORTABLE;
                }
                else if (rtype.Equals(PID_MOBILE))
                {
                    ri.Type = RadioType.MOBILE;
                }


                // String values are passed through EscapeWql before being embedded in the query
                // text.
                if (DriverInfo)
                {
                    searcher = new ManagementObjectSearcher("SELECT PathName FROM Win32_SystemDriver " +
                    "WHERE Name='" + EscapeWql(ri.Service) + "'");
                    foreach (ManagementObject queryDriverInfo in searcher.Get())
                    {
                        // Appends with +=, so several matching drivers are concatenated into one
                        // string with no separator.
                        ri.DriverPath += queryDriverInfo["PathName"];
                    }
                }


                if (DriverInfo)
                { 
                    searcher = new ManagementObjectSearcher("SELECT InfName FROM Win32_PnPSignedDriver " +
                    "WHERE FriendlyName='" + EscapeWql(ri.DeviceName) + "'");
                    foreach (ManagementObject queryDriverInfo in searcher.Get())
                    {
                        ri.InfName += queryDriverInfo["InfName"];
                    }
                }

                // The indexer assigns rather than adds, so a duplicate name does not throw.
                _usbGroup[ri.DeviceName] = ri;
            }
            return _usbGroup;
        }

        /// <summary>
        /// Doubles backslashes first and then prefixes single quotes with a backslash, so the added
        /// backslashes are not doubled again; for example, a'b becomes a\'b. Null or empty input is
        /// returned unchanged.
        /// </summary>
        private static string EscapeWql(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Returns the XNL address of the first device whose LogicalIdentifier has 7 in bits 8–15;
        /// for example, 0x0701 gives (0x0701 &gt;&gt; 8) &amp; 0xFF = 7. Returns 0 when none match
        /// or when the array is null, since that exception is caught.
        /// </summary>
        public static ushort GetGobAddress(SysmapDevice[] connectedDevices)
        {
            ushort  gobAddress = 0;
            
            try
            {
                foreach (SysmapDevice d in connectedDevices)
                {
                    if (((d.LogicalIdentifier >> 8) & 0xFF) == 7)
                    {
                        gobAddress = d.XNLAddress;
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return gobAddress;
        }

        #region [Equals]

        /// <summary>
        /// Equality rests only on SerialNumber. An instance with a null or empty serial equals
        /// nothing, not even itself, and all other fields are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is RadioInfo))
                return false;
            RadioInfo ri = (RadioInfo)obj;
            if (String.IsNullOrEmpty(SerialNumber) || (!SerialNumber.Equals(ri.SerialNumber)))
                return false; 

            return true;
        }

        #endregion

        #region [GetHashCode]

        /// <summary>
        /// Uses the same serial number as Equals, so equal instances hash alike; a null serial
        /// hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return SerialNumber == null ? 0 : SerialNumber.GetHashCode();
        }

        #endregion
    }

#endregion
}
