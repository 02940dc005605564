using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using Udp.Exceptions;
using System.Net.NetworkInformation;

namespace Garlevik.Udp
{
    /// <summary>
    /// Wraps UdpClient with an asynchronous receive that re-arms itself after every datagram.
    /// </summary>
    public class UdpSocket
    {
        /// <summary>
        /// Delegate when receives data.
        /// </summary> 
        public delegate void ReceiveDataDelegate(byte[] data, IPEndPoint ipEndPoint, object state);

        /// <summary>
        /// Delegate when data is sent.
        /// </summary>
        public delegate void SentDataDelegate(byte[] data, object state);

        private UdpClient _udpSocket;
        private IPEndPoint _ipEndPoint;

        /// <summary>
        /// Receive Callback handler.
        /// </summary>
        private AsyncCallback _asyncCallBack;

        /// <summary>
        /// Result handler.
        /// </summary>
        private IAsyncResult _asyncResult;

        /// <summary>
        /// Response callback event.
        /// </summary>
        public event ReceiveDataDelegate OnResponseReceived;

        /// <summary>
        /// Returns if Socket is connected.
        /// </summary>
        public bool IsConnected
        {
            // A bind-only UDP socket never reports Connected, so this is false in listen mode and
            // after receiving has stopped.
            get { return Client != null && Client.Connected; }
        }
        public Socket Client
        {
            get { return _udpSocket?.Client; }
        }
        /// <summary>
        /// Connect client to server.
        /// </summary>
        /// <param name="ip">Server IP</param>
        /// <param name="port">Server Port</param>
        /// <param name="callback">Callback function to receive data</param>
        public void Connect(string ip, int port, ReceiveDataDelegate callback)
        {
            // Defaults to connect mode.
            Connect(ip, port, true, callback);
        }

        /// <summary>
        /// Connect client to server.
        /// </summary>
        /// <param name="ip">Server IP</param>
        /// <param name="port">Server Port</param>
        /// <param name="establishConn">Establish connection between server and client or just listen.</param>
        /// <param name="callback">Callback function to receive data</param>
        public void Connect(string ip, int port, bool establishConn,
            ReceiveDataDelegate callback)
        {
            try
            {
                if (callback == null || string.IsNullOrEmpty(ip) || port <= 0)
                {
                    throw new UdpInvalidParameterException();
                }

                OnResponseReceived = callback;
                _ipEndPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                // Connect mode uses an unbound client tied to one remote endpoint. Listen mode
                // binds to the endpoint locally and accepts datagrams from any sender.
                _udpSocket = establishConn ? new UdpClient() : new UdpClient(_ipEndPoint);
                if (establishConn)
                {
                    _udpSocket.Connect(_ipEndPoint);
                }

                // Created once and reused across later Connect calls.
                if (_asyncCallBack == null)
                {
                    _asyncCallBack = new AsyncCallback(ReceiveDataCallback);
                }

                if (establishConn)
                {
                    if (_udpSocket.Client.Connected)
                    {
                        _asyncResult = _udpSocket.BeginReceive(_asyncCallBack, null);
                    }
                    else
                    {
                        throw new UdpNotConnectedException();
                    }
                }
                else
                {
                    _asyncResult = _udpSocket.BeginReceive(_asyncCallBack, null);
                }
            }
            catch (Exception)
            {
                // Any failure closes the half-built socket and rethrows the original exception.
                Disconnect();
                throw;
            }
        }

        /// <summary>
        /// Sends data to server.
        /// </summary>
        /// <param name="data">Byte data to send</param>
        /// <returns>True if sent successfully, false if not.</returns>
        public bool SendData(byte[] data)
        {
            // A null endpoint sends to the connected remote, so this overload needs connect mode.
            return SendData(data, null);
        }

        /// <summary>
        /// Sends data to server.
        /// </summary>
        /// <param name="data">Byte data to send</param> 
        /// <returns>True if sent successfully, false if not.</returns>
        public bool SendData(byte[] data, IPEndPoint ipEndPoint)
        {
            try
            {
                int res = 0;
                // Null data sends nothing and returns false. Send errors propagate to the caller.
                if (data != null)
                {
                    if (ipEndPoint == null)
                    {
                        res = _udpSocket.Send(data, data.Length);
                    }
                    else
                    {
                        res = _udpSocket.Send(data, data.Length, ipEndPoint);
                    }
                    // A partial send counts as a failure.
                    if (res != data.Length)
                    {
                        throw new UdpSocketSendDataException();
                    }

                    return true;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return false;
        }

        /// <summary>
        /// Disconnect client
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (_udpSocket != null && _udpSocket.Client != null)
                {
                    _udpSocket.Close();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Receive Callback
        /// </summary>
        /// <param name="ar"></param>
        private void ReceiveDataCallback(IAsyncResult ar)
        {
            try
            {
                object state = ar.AsyncState;
                Thread.Sleep(10);
                if (_udpSocket != null && _udpSocket.Client != null)
                {

                    // EndReceive overwrites _ipEndPoint with the sender, so after the first
                    // datagram it no longer holds the configured endpoint.
                    byte[] data = _udpSocket.EndReceive(ar, ref _ipEndPoint);
                    if (OnResponseReceived != null)
                    {
                        // The handler runs before the next receive is posted. Datagrams are
                        // handled one at a time, and an exception from the handler ends receiving.
                        OnResponseReceived(data, _ipEndPoint, state);
                    }
                    _udpSocket.BeginReceive(new AsyncCallback(ReceiveDataCallback), null);
                }
            }
            catch (Exception)
            {
                // The socket was closed or failed: receiving ends, and IsConnected says so
                _udpSocket = null;
            }
        }
    }
}
