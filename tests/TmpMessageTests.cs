using System;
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
        public void TruncatedDatagramIsRefused()
        {
            Message sent = new Message(PduTypeEnum.Message, false);
            sent.SequenceNumber = 0x45;
            byte[] data = sent.ToByteArray();

            Assert.Throws<ArgumentException>(() => Message.ReadFromByteArray(new byte[] { data[0], data[1], data[2], data[3] }));
        }
    }
}
