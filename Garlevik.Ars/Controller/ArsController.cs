/*
 * Sends ARS PDUs over one UDP socket and turns each datagram it receives into an ArsMessage event.
 * Connect must come first: it opens the socket on the given local address and port and registers
 * OnDataReceived, and that same port is then the destination port of every Send. SendQuery reports
 * its failures through OnError instead of throwing, while Send and SendAck throw to their caller.
 * Each received datagram is parsed, stamped with its sender's address and port so SendAck can
 * answer it, and passed to OnMessageReceived; parse failures and exceptions thrown by handlers go
 * to OnError.
 */
namespace Garlevik.Ars.Controller
{
    using System;
    using System.Net;
    using Garlevik.Ars.Exceptions;
    using Garlevik.Udp;

    /// <summary>
    /// Application Registration Service over UDP: queries radios and hands on what they answer.
    /// </summary>
    public class ArsController : IArsController
    {
        /// <summary>
        /// The state is whatever the socket passes with the datagram, handed on unchanged.
        /// </summary>
        public delegate void ReceiveMessageDelegate(ArsMessage message, object state);
        public delegate void ErrorDelegate(object error);

        /// <summary>
        /// Created once when the class is initialised; the private constructor keeps it the only
        /// instance.
        /// </summary>
        private static readonly ArsController instance = new ArsController();

        private UdpSocket socket;
        private int port;

        public event ReceiveMessageDelegate OnMessageReceived;
        public event ErrorDelegate OnError;

        private ArsController()
        {
        }

        public static ArsController Instance
        {
            get { return instance; }
        }

        public void Connect(string localIPAddress, int port)
        {
            IPAddress address;
            // Nothing is opened or stored when the address cannot be parsed or the port is zero or
            // less.
            if (!IPAddress.TryParse(localIPAddress, out address) || port <= 0)
            {
                throw new ArsInvalidParameterException("Invalid local IP address or port.");
            }
            // Also used as the remote port by Send.
            this.port = port;
            UdpSocket udp = new UdpSocket();
            udp.Connect(localIPAddress, port, false, OnDataReceived);
            // Assigned only after the socket connects, so if Connect throws, the field keeps its
            // earlier value.
            this.socket = udp;
        }

        public void Disconnect()
        {
            if (this.socket != null)
            {
                this.socket.Disconnect();
                this.socket = null;
            }
        }

        public void SendQuery(int radioID, byte caiNetworkID)
        {
            try
            {
                // Example: radio 0 or network 0 is refused; the exception is caught below and
                // raised on OnError, like any send failure.
                if (radioID < 1 || caiNetworkID == 0)
                {
                    throw new ArsInvalidParameterException("Invalid radio ID or CAI network ID.");
                }
                Send(Util.GetIPAddress(caiNetworkID, radioID), ArsPduTypeEnum.Query);
            }
            catch (Exception e)
            {
                RaiseError(e);
            }
        }

        public void Send(IPAddress address, ArsPduTypeEnum type)
        {
            if (address == null)
            {
                throw new ArsInvalidParameterException("No address to send to.");
            }
            SendData(new ArsMessage(type, false).ToByteArray(), new IPEndPoint(address, this.port));
        }

        public void SendAck(ArsMessage message)
        {
            if (message == null || message.FromIPAddress == null)
            {
                throw new ArsInvalidParameterException("No message to acknowledge.");
            }
            SendData(new ArsMessage(ArsPduTypeEnum.RegistrationAckSuccess, true).ToByteArray(),
                new IPEndPoint(message.FromIPAddress, message.FromPort));
        }

        private void SendData(byte[] data, IPEndPoint endPoint)
        {
            // Reads the field once, so the check and the send use the same socket even if
            // Disconnect clears it meanwhile.
            UdpSocket udp = this.socket;
            if (udp == null)
            {
                throw new ArsNotConnectedException("ARS is not connected.");
            }
            try
            {
                udp.SendData(data, endPoint);
            }
            catch (Exception e)
            {
                // Socket failures reach the caller as ArsSocketSendDataException, with the
                // endpoint in the message and the cause as inner exception.
                throw new ArsSocketSendDataException("Unable to send to " + endPoint + ".", e);
            }
        }

        private void OnDataReceived(byte[] data, IPEndPoint ipEndPoint, object state)
        {
            try
            {
                ArsMessage message = ArsMessage.ReadFromByteArray(data);
                message.FromIPAddress = ipEndPoint.Address;
                message.FromPort = ipEndPoint.Port;
                if (OnMessageReceived != null)
                {
                    OnMessageReceived(message, state);
                }
            }
            catch (Exception e)
            {
                RaiseError(e);
            }
        }

        private void RaiseError(Exception e)
        {
            if (OnError != null)
            {
                OnError(e);
            }
        }
    }
}
