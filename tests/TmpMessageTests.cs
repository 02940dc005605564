/*
 * Round-trips a TMP text message through ToByteArray and ReadFromByteArray, then drives a Tmp over
 * loopback UDP. One test checks that Tmp sends to the radio's address, one checks that it keeps
 * receiving after a handler throws, and one checks that a cut-short datagram is refused. Ports
 * come either from a throwaway bound socket or from ArsTests.FreePort.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Garlevik.Tmp;
using Xunit;

namespace Tests
{
    // Util.Write/Read through a real message: the TMP text message as it crosses the air.
    public class TmpMessageTests
    {
        [Theory]
        [InlineData(0x45)]
        [InlineData(0x40)]
        public void TextMessageReadsBackWithItsSequenceNumberAndAckRequest(byte sequenceNumber)
        {
            Message sent = new Message(PduTypeEnum.Message, false);
            sent.SequenceNumber = sequenceNumber;
            sent.RequestAck = true;
            sent.MessageText = "hello 7";

            byte[] data = sent.ToByteArray();
            Message read = Message.ReadFromByteArray(data);

            // The Length read back is two less than the number of bytes written, so the parsed
            // length leaves two of the datagram's bytes uncounted.
            Assert.Equal(data.Length - 2, read.Length);
            Assert.Equal(PduTypeEnum.Message, read.PduType);
            Assert.True(read.RequestAck);
            Assert.Equal(sequenceNumber, read.SequenceNumber);
            Assert.Equal("hello 7", read.MessageText);
        }

        [Fact]
        public void TmpSendsTheTextToTheRadiosCaiAddress()
        {
            int port;
            // Binding to port 0 lets the system choose a free port. The probe is disposed straight
            // away so the radio can bind that same port on 127.0.0.7.
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                port = ((IPEndPoint) probe.Client.LocalEndPoint).Port;
            }
            // CAI network 127, radio 7: the radio's CAI address is 127.0.0.7
            using (UdpClient radio = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.7"), port)))
            {
                // With a timeout set, Receive throws instead of blocking forever when nothing
                // arrives.
                radio.Client.ReceiveTimeout = 5000;
                Tmp tmp = new Tmp(127, 225);
                tmp.Connect("127.0.0.1", port);
                try
                {
                    tmp.Send(7, "hello 7", null, null);
                    IPEndPoint from = null;
                    Message read = Message.ReadFromByteArray(radio.Receive(ref from));
                    Assert.Equal("hello 7", read.MessageText);
                    Assert.False(read.RequestAck);
                    // The sender's port equals the connected port, so Tmp sends from a socket
                    // bound to that same port.
                    Assert.Equal(port, from.Port);
                }
                finally
                {
                    // Disconnect runs in finally so the Tmp socket is released even when an
                    // assertion fails.
                    tmp.Disconnect();
                }
            }
        }

        [Fact]
        public void TmpGoesOnReceivingAfterAHandlerFails()
        {
            int port = ArsTests.FreePort();
            Tmp tmp = new Tmp(127, 225);
            int received = 0;
            ManualResetEvent second = new ManualResetEvent(false);
            // The first call throws and the second sets the event. The wait can only succeed if
            // Tmp's receiving survives the exception.
            tmp.OnMessageReceived += delegate(Message message, object state)
            {
                // Interlocked gives an atomic count, because the handler runs on Tmp's receiving
                // thread rather than the test thread.
                if (Interlocked.Increment(ref received) == 1)
                {
                    throw new InvalidOperationException("handler failed");
                }
                second.Set();
            };
            tmp.Connect("127.0.0.1", port);
            try
            {
                using (UdpClient radio = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.7"), 0)))
                {
                    Message sent = new Message(PduTypeEnum.Message, false);
                    sent.MessageText = "hello";
                    byte[] data = sent.ToByteArray();
                    radio.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, port));
                    radio.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, port));
                    Assert.True(second.WaitOne(5000));
                }
            }
            finally
            {
                tmp.Disconnect();
            }
            tmp.Join();
        }

        [Fact]
        public void TruncatedDatagramIsRefused()
        {
            Message sent = new Message(PduTypeEnum.Message, false);
            sent.SequenceNumber = 0x45;
            byte[] data = sent.ToByteArray();

            // A four-byte prefix of a valid message must throw ArgumentException rather than parse
            // as a shorter message.
            Assert.Throws<ArgumentException>(() => Message.ReadFromByteArray(new byte[] { data[0], data[1], data[2], data[3] }));
        }
    }
}
