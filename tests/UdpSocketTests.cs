/*
 * Exercises UdpSocket over loopback in two cases. In one, a plain UdpClient acts as server and
 * gets one datagram each way, after which Disconnect clears IsConnected. In the other, the socket
 * sends to a port where nothing listens and is expected to drop IsConnected by itself, with no
 * exception reaching the test.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Garlevik.Udp;
using Xunit;

namespace Tests
{
    // UdpSocket as a client of a server: connecting, talking, the server going away, disconnecting.
    public class UdpSocketTests
    {
        [Fact]
        public void ConnectedSocketTalksToItsServerAndThenDisconnects()
        {
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                server.Client.ReceiveTimeout = 5000;
                int port = ((IPEndPoint) server.Client.LocalEndPoint).Port;
                byte[] answer = null;
                ManualResetEvent answered = new ManualResetEvent(false);
                UdpSocket socket = new UdpSocket();
                // The callback stores the data before signalling, so once WaitOne returns the
                // answer is there to compare.
                socket.Connect("127.0.0.1", port, delegate(byte[] data, IPEndPoint from, object state)
                {
                    answer = data;
                    answered.Set();
                });
                Assert.True(socket.IsConnected);

                Assert.True(socket.SendData(new byte[] { 1, 2 }));
                IPEndPoint client = null;
                // Receive also fills in the client's endpoint, which the server then uses as the
                // reply address.
                Assert.Equal(new byte[] { 1, 2 }, server.Receive(ref client));
                server.Send(new byte[] { 3 }, 1, client);
                Assert.True(answered.WaitOne(5000));
                Assert.Equal(new byte[] { 3 }, answer);

                socket.Disconnect();
                Assert.False(socket.IsConnected);
            }
        }

        [Fact]
        public void ServerThatIsGoneEndsReceivingWithoutEndingTheProgram()
        {
            // Nothing listens on this port, so the send below gets no answer. The test expects the
            // socket to end its receiving on its own.
            int port = ArsTests.FreePort();
            UdpSocket socket = new UdpSocket();
            socket.Connect("127.0.0.1", port, delegate { });
            socket.SendData(new byte[] { 1 });
            // Polls up to 50 times at 100 ms, about five seconds, for IsConnected to turn false.
            for (int i = 0; i < 50 && socket.IsConnected; i++)
            {
                Thread.Sleep(100);
            }
            Assert.False(socket.IsConnected);
        }
    }
}
