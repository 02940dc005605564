using System;
using System.Net;
using System.Net.Sockets;
using Garlevik.Tmp;
using Xunit;

namespace Tests
{
    // Util.Write/Read through a real message: 005's TMP text message as it crosses the air.
    public class TmpMessageTests
    {
        [Fact]
        public void TextMessageReadsBackWithItsSequenceNumberAndAckRequest()
        {
            Message sent = new Message(PduTypeEnum.Message, false);
            sent.SequenceNumber = 0x45;
            sent.RequestAck = true;
            sent.MessageText = "hello 7";

            byte[] data = sent.ToByteArray();
            Message read = Message.ReadFromByteArray(data);

            Assert.Equal(data.Length - 2, read.Length);
            Assert.Equal(PduTypeEnum.Message, read.PduType);
            Assert.True(read.RequestAck);
            Assert.Equal(0x45, read.SequenceNumber);
            Assert.Equal("hello 7", read.MessageText);
        }

        [Fact]
        public void TmpSendsTheTextToTheRadiosCaiAddress()
        {
            int port;
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                port = ((IPEndPoint) probe.Client.LocalEndPoint).Port;
            }
            // CAI network 127, radio 7: the radio's CAI address is 127.0.0.7
            using (UdpClient radio = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.7"), port)))
            {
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
                    Assert.Equal(port, from.Port);
                }
                finally
                {
                    tmp.Disconnect();
                }
            }
        }

        [Fact]
        public void TruncatedDatagramIsRefused()
        {
            Message sent = new Message(PduTypeEnum.Message, false);
            sent.SequenceNumber = 0x45;
            byte[] data = sent.ToByteArray();

            Assert.Throws<ArgumentException>(() => Message.ReadFromByteArray(new byte[] { data[0], data[1], data[2], data[3] }));
        }
    }
}
