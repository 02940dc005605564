/*
 * Destination address whose byte count follows its type. Setting AddressType sets AddressSize,
 * which replaces Address with a new zero-filled array, so changing the type drops any earlier
 * address bytes. The StructField orders lay it out as type, size, address bytes and then a
 * two-byte port.
 */
using System;
namespace Garlevik.Xcmp.Messages
{
    public class XcmpDestinationAddress
    {
        private RemoteAddressType _remoteAddressType;
        private byte _addressSize;

        [StructField(Order = 1)]
        public RemoteAddressType AddressType
        {
            get
            {
                return _remoteAddressType;
            }
            set
            {
                _remoteAddressType = value;

                // A type that matches none of these cases keeps the previous size and Address
                // array.
                switch (value)
                {
                    case RemoteAddressType.LocalDevice:
                        AddressSize = 0;
                        break;

                    case RemoteAddressType.QuikCallII:
                    case RemoteAddressType.IPAddress:
                        AddressSize = 0x04;
                        break;

                    case RemoteAddressType.GarlevikID:
                        AddressSize = 0x3;
                        break;

                    case RemoteAddressType.MdcID:
                        AddressSize = 2;
                        break;
                }
            }
        }

        [StructField(Order = 2)]
        private byte AddressSize
        {
            get
            {
                return _addressSize;
            }
            set
            {
                _addressSize = value;
                Address = new byte[value];
            }
        }

        [StructField(Order = 3)]
        private byte[] Address {get;set;}

        [StructField(Order = 4)]
        public ushort Port { get; set; }


        public XcmpDestinationAddress() : this(RemoteAddressType.LocalDevice)
        {
        }

        public XcmpDestinationAddress(RemoteAddressType type)
        {
            AddressType = type;
        }

        public int GarlevikID
        {
            get
            {
                // The three stored bytes go below a zero high byte, so Address {0x01,0x02,0x03}
                // reads as 0x010203; Array.Copy throws if Address holds fewer than three bytes.
                var bytes = new byte[4];
                Array.Copy(Address, 0, bytes, 1, 3);
                return BitConverter.ToInt32(Util.ReverseBytes(bytes,ByteOrder.BigEndian), 0);
            }
            set
            {
                // Setting the type first allocates the three-byte array that the copy below fills;
                // only the low three bytes of value are kept, so anything above 0xFFFFFF loses its
                // top byte.
                AddressType = RemoteAddressType.GarlevikID;

                var bytes = Util.ReverseBytes(BitConverter.GetBytes(value),ByteOrder.BigEndian);
                Array.Copy(bytes, 1, Address, 0, 3);
            }
        }

        internal ushort Length
        {
            get
            {
                // The 4 counts the type byte, the size byte and the two-byte Port, so an IP
                // address gives 8.
                return (ushort) (4 + _addressSize);
            }
        }
    }
}
