/*
 * Checks the ARS side of radio discovery in two ways. One test stands up a fake radio on a UDP
 * socket bound to the radio's CAI address and drives the shared ArsController singleton through
 * connect, query, reply and disconnect. The rest build and parse ArsMessage bytes directly to pin
 * down the header layout. Every test that touches ArsController.Instance leaves it disconnected
 * and without its handlers, because the singleton is shared across tests.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Garlevik.Ars;
using Garlevik.Ars.Controller;
using Garlevik.Ars.Exceptions;
using Xunit;

namespace Tests
{
    // Locating radios: ArsController over UdpSocket, and the ARS header rules it rests on.
    public class ArsTests
    {
        internal static int FreePort()
        {
            // Binding to port 0 makes the OS pick an unused loopback port; disposing the client
            // releases it so the test can bind it again.
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint) probe.Client.LocalEndPoint).Port;
            }
        }

        [Fact]
        public void QueriedRadioAnswersWithARegistrationHoldingItsID()
        {
            int port = FreePort();
            ArsMessage received = null;
            ManualResetEvent answered = new ManualResetEvent(false);
            // Runs on whichever thread the controller receives on; the event lets the test thread
            // wait for the answer.
            ArsController.ReceiveMessageDelegate handler = delegate(ArsMessage message, object state)
            {
                received = message;
                answered.Set();
            };
            // CAI network 127, radio 7: the radio's CAI address is 127.0.0.7
            using (UdpClient radio = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.7"), port)))
            {
                // Without a timeout, Receive would block forever if the controller never sent the
                // query; with it, Receive throws after 5 s.
                radio.Client.ReceiveTimeout = 5000;
                ArsController.Instance.OnMessageReceived += handler;
                ArsController.Instance.Connect("127.0.0.1", port);
                try
                {
                    ArsController.Instance.SendQuery(7, 127);

                    IPEndPoint pc = null;
                    // Receive fills pc with the controller's endpoint, so the registration below
                    // goes back to the socket that sent the query.
                    byte[] sent = radio.Receive(ref pc);
                    // The first two bytes count the bytes after them: here 1, the single header
                    // byte that holds the PDU type.
                    Assert.Equal(new byte[] { 0, 1, (byte) ArsPduTypeEnum.Query }, sent);
                    ArsMessage query = ArsMessage.ReadFromByteArray(sent);
                    Assert.Equal((byte) ArsPduTypeEnum.Query, query.FirstHeader);
                    Assert.Equal(ArsPduTypeEnum.Query, query.PduType);

                    ArsMessage registration = new ArsMessage(ArsPduTypeEnum.Registration, false);
                    registration.Payload = new byte[] { 1, (byte) '7' };
                    byte[] data = registration.ToByteArray();
                    radio.Send(data, data.Length, pc);

                    Assert.True(answered.WaitOne(5000));
                    Assert.Equal(ArsPduTypeEnum.Registration, received.PduType);
                    Assert.Equal("7", Encoding.ASCII.GetString(received.Payload, 1, received.Payload[0]));
                    // The controller records the sender's address, which is the radio socket's
                    // bind address.
                    Assert.Equal(IPAddress.Parse("127.0.0.7"), received.FromIPAddress);
                }
                finally
                {
                    // Unhooking and disconnecting in finally keeps this handler and connection
                    // from leaking into other tests that use the same instance.
                    ArsController.Instance.OnMessageReceived -= handler;
                    ArsController.Instance.Disconnect();
                }
            }
        }

        [Fact]
        public void SendsBeforeConnectAreRefused()
        {
            object error = null;
            ArsController.ErrorDelegate handler = delegate(object e) { error = e; };
            // Forces the disconnected state whatever an earlier test left behind.
            ArsController.Instance.Disconnect();
            Assert.Throws<ArsNotConnectedException>(() => ArsController.Instance.Send(IPAddress.Loopback, ArsPduTypeEnum.Query));
            ArsController.Instance.OnError += handler;
            try
            {
                ArsController.Instance.SendQuery(7, 12);
            }
            finally
            {
                ArsController.Instance.OnError -= handler;
            }
            Assert.IsType<ArsNotConnectedException>(error);
        }

        [Fact]
        public void ExtensionByteIsReadOnlyWhenTheFirstHeaderFlagsIt()
        {
            ArsMessage extended = new ArsMessage(ArsPduTypeEnum.Registration, false);
            extended.SecondHeader = 0x12;
            extended.Payload = new byte[] { 1, (byte) '9' };
            byte[] data = extended.ToByteArray();
            // Length 4 covers the four bytes after it; 0x80 in the first header flags that the
            // extension byte 0x12 follows. Registration's own type bits are zero, so only the flag
            // shows.
            Assert.Equal(new byte[] { 0, 4, 0x80, 0x12, 1, (byte) '9' }, data);
            ArsMessage read = ArsMessage.ReadFromByteArray(data);
            Assert.Equal(ArsPduTypeEnum.Registration, read.PduType);
            Assert.Equal(0x12, read.SecondHeader);
            Assert.Equal(new byte[] { 1, (byte) '9' }, read.Payload);

            // With 0x00 there is no flag, so the byte after the header is read as payload and
            // SecondHeader stays 0.
            read = ArsMessage.ReadFromByteArray(new byte[] { 0, 3, 0x00, 1, (byte) '9' });
            Assert.Equal(0, read.SecondHeader);
            Assert.Equal(new byte[] { 1, (byte) '9' }, read.Payload);
        }

        [Fact]
        public void TypesAboveFifteenAndTheControlFlagSurviveTheHeader()
        {
            ArsMessage read = ArsMessage.ReadFromByteArray(new ArsMessage(ArsPduTypeEnum.DeRegistration, false).ToByteArray());
            Assert.Equal(ArsPduTypeEnum.DeRegistration, read.PduType);
            // With the control flag set, a Registration's first header is exactly 0x10, since its
            // type bits are zero.
            Assert.Equal(0x10, new ArsMessage(ArsPduTypeEnum.Registration, true).FirstHeader);
        }
    }
}
