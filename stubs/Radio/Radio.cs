// Stand-in for a two-way radio, which can't be had here: a console program (run with mono)
//   Radio.exe <id> <serial> <xnl address or -> <air address>...
// - XNL master on <xnl address>:8002 with the key in XNL_AUTH_KEY, answering what the wizard asks over
//   XCMP: radio ID, serial number, versions, and the option board's (GOB) status.
// - Over the air, on each CAI address: answers an ARS query (UDP 4005) with a registration holding its ID;
//   prints each TMP text message (UDP 4007) and acks when asked. A multicast address is a talkgroup it joins.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Garlevik;
using Garlevik.Ars;

namespace Radio
{
    public static class Program
    {
        private const string Delta = "9E3779B9";
        private const ushort MasterAddress = 0x0006;
        private const ushort GobAddress = 0x0007;

        private static int radioID;
        private static string serial;
        private static int clients;

        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: Radio.exe <id> <serial> <xnl address or -> <air address>...");
                Environment.Exit(2);
            }
            radioID = int.Parse(args[0]);
            serial = args[1];
            IPAddress xnlAddress = args[2] == "-" ? null : IPAddress.Parse(args[2]);
            for (int i = 3; i < args.Length; i++)
            {
                IPAddress air = IPAddress.Parse(args[i]);
                if (air.GetAddressBytes()[0] >= 224 && air.GetAddressBytes()[0] <= 239)
                {
                    UdpClient group = new UdpClient();
                    group.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    group.Client.Bind(new IPEndPoint(air, 4007));
                    group.JoinMulticastGroup(air, xnlAddress ?? IPAddress.Any);
                    Start(() => ServeTmp(group, air));
                }
                else
                {
                    UdpClient ars = new UdpClient(new IPEndPoint(air, 4005));
                    UdpClient tmp = new UdpClient(new IPEndPoint(air, 4007));
                    Start(() => ServeArs(ars));
                    Start(() => ServeTmp(tmp, air));
                }
            }
            Console.WriteLine("radio {0}: ready", radioID);
            if (xnlAddress != null)
            {
                TcpListener listener = new TcpListener(xnlAddress, 8002);
                listener.Start();
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Start(() => ServeXnl(client));
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }

        private static void Start(ThreadStart work)
        {
            Thread thread = new Thread(work);
            thread.IsBackground = true;
            thread.Start();
        }

        private static void ServeArs(UdpClient udp)
        {
            while (true)
            {
                IPEndPoint from = null;
                ArsMessage query = ArsMessage.ReadFromByteArray(udp.Receive(ref from));
                if ((query.FirstHeader & 0x0F) == ((byte) ArsPduTypeEnum.Query & 0x0F))
                {
                    byte[] id = Encoding.ASCII.GetBytes(radioID.ToString());
                    ArsMessage registration = new ArsMessage(ArsPduTypeEnum.Registration, false);
                    registration.Payload = new byte[1 + id.Length];
                    registration.Payload[0] = (byte) id.Length;
                    Array.Copy(id, 0, registration.Payload, 1, id.Length);
                    byte[] data = registration.ToByteArray();
                    udp.Send(data, data.Length, from);
                }
            }
        }

        private static void ServeTmp(UdpClient udp, IPAddress address)
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] data = udp.Receive(ref from);
                Garlevik.Tmp.Message message;
                try
                {
                    message = Garlevik.Tmp.Message.ReadFromByteArray(data);
                }
                catch (ArgumentException)
                {
                    continue;
                }
                if (message.PduType != Garlevik.Tmp.PduTypeEnum.Message)
                {
                    continue;
                }
                byte[] a = address.GetAddressBytes();
                string to = a[0] >= 224 ? "talkgroup " + ((a[1] << 16) | (a[2] << 8) | a[3]) : "radio " + radioID;
                Console.WriteLine("radio {0}: TMP to {1} ({2}) from {3}: {4}", radioID, to, address, from.Address, message.MessageText);
                if (message.RequestAck)
                {
                    Garlevik.Tmp.Message ack = new Garlevik.Tmp.Message(Garlevik.Tmp.PduTypeEnum.Acknowledgment, true);
                    ack.SequenceNumber = message.SequenceNumber;
                    byte[] ackData = ack.ToByteArray();
                    udp.Send(ackData, ackData.Length, from);
                }
            }
        }

        // XNL: header MsgLength(2) Opcode(2) ProtocolId(1) Flag(1) Dest(2) Src(2) TransactionId(2) PayloadLength(2), big-endian.
        private static void ServeXnl(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                ushort temporary = (ushort) (0xFFF0 + (Interlocked.Increment(ref clients) & 0x0F));
                ushort assigned = (ushort) (0x0100 + (clients & 0xFF));
                byte[] seed = new byte[8];
                ushort transaction = 0;
                byte flag = 0;
                new Random().NextBytes(seed);
                SendMasterStatus(stream);
                try
                {
                    while (true)
                    {
                        byte[] m = ReadMessage(stream);
                        ushort opcode = Get16(m, 2);
                        ushort src = Get16(m, 8);
                        ushort dest = Get16(m, 6);
                        ushort tx = Get16(m, 10);
                        byte[] payload = new byte[m.Length - 14];
                        Array.Copy(m, 14, payload, 0, payload.Length);
                        switch (opcode)
                        {
                            case 0x0003:
                                SendMasterStatus(stream);
                                break;
                            case 0x0004:
                                Write(stream, 0x0005, 0, 0, 0, MasterAddress, tx, Concat(Be16(temporary), seed));
                                break;
                            case 0x0006:
                                byte[] encrypted = new byte[8];
                                Array.Copy(payload, 4, encrypted, 0, 8);
                                byte[] answer = Authenticate(seed, encrypted);
                                if (answer == null)
                                {
                                    Write(stream, 0x0007, 0, 0, temporary, MasterAddress, tx, Concat(new byte[] { 0x00, 0x01 }, Be16(0), Be16(0), new byte[8]));
                                    Console.WriteLine("radio {0}: XNL connection refused: wrong key", radioID);
                                    return;
                                }
                                Write(stream, 0x0007, 0, 0, temporary, MasterAddress, tx, Concat(new byte[] { 0x01, 0x01 }, Be16(assigned), Be16(0x0100), answer));
                                Write(stream, 0x0009, 0, 0, 0, MasterAddress, 0,
                                    Concat(Be16(2), Be16(0x0100), Be16(MasterAddress), new byte[] { 1 }, Be16(0x0701), Be16(GobAddress), new byte[] { 1 }));
                                break;
                            case 0x000B:
                                Write(stream, 0x000C, 1, m[5], src, dest, tx, new byte[0]);
                                byte[] reply = Xcmp(payload);
                                if (reply != null)
                                {
                                    transaction++;
                                    flag = (byte) ((flag + 1) & 0x07);
                                    Write(stream, 0x000B, 1, flag, src, dest, transaction, reply);
                                }
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        // The client's encrypted seed must be the seed enciphered with our key; then we answer it enciphered once more.
        private static byte[] Authenticate(byte[] seed, byte[] encrypted)
        {
            try
            {
                string key = Environment.GetEnvironmentVariable("XNL_AUTH_KEY");
                uint[] expected = new uint[2];
                Util.Encipher(new uint[] { Get32(seed, 0), Get32(seed, 4) }, ref expected, key, Delta);
                uint[] theirs = new uint[] { Get32(encrypted, 0), Get32(encrypted, 4) };
                if (expected[0] != theirs[0] || expected[1] != theirs[1])
                {
                    return null;
                }
                uint[] answer = new uint[2];
                Util.Encipher(theirs, ref answer, key, Delta);
                return Concat(Be32(answer[0]), Be32(answer[1]));
            }
            catch (Exception)
            {
                return null;
            }
        }

        // XCMP: opcode(2) then the request's fields.
        private static byte[] Xcmp(byte[] p)
        {
            switch (Get16(p, 0))
            {
                case 0x000E:
                    byte condition = p[2];
                    byte[] value = condition == 14 ? Be32((uint) radioID)
                        : condition == 8 ? Encoding.ASCII.GetBytes(serial)
                        : condition == 2 ? new byte[] { 0x50, 0x00 } : new byte[0];
                    return Concat(new byte[] { 0x80, 0x0E, (byte) (value.Length > 0 ? 0 : 4), condition }, value);
                case 0x000F:
                    string version = p[2] == 0 ? "R02.10.00." + radioID : p[2] == 129 ? "GOB-HW-01" : p[2] == 128 ? "GOB-FW-01.05" : "";
                    return Concat(new byte[] { 0x80, 0x0F, 0 }, Encoding.ASCII.GetBytes(version), new byte[] { 0 });
                case 0x041D:
                    return new byte[] { 0x84, 0x1D, 0, p[2], p[4] == 0 ? (byte) 1 : p[4] };
                case 0xB41D:
                    return Concat(new byte[] { 0xB4, 0x1D, 0x10, p[3] }, Be16(2), new byte[] { 0x08, 0x02 });
            }
            return null;
        }

        private static void SendMasterStatus(NetworkStream stream)
        {
            Write(stream, 0x0002, 0, 0, 0, MasterAddress, 0, Concat(Be32(0x00000009), Be16(0x0100), new byte[] { 0 }));
        }

        private static void Write(NetworkStream stream, ushort opcode, byte protocol, byte flag, ushort dest, ushort src, ushort tx, byte[] payload)
        {
            byte[] m = Concat(Be16((ushort) (12 + payload.Length)), Be16(opcode), new byte[] { protocol, flag },
                Be16(dest), Be16(src), Be16(tx), Be16((ushort) payload.Length), payload);
            lock (stream)
            {
                stream.Write(m, 0, m.Length);
            }
        }

        private static byte[] ReadMessage(NetworkStream stream)
        {
            byte[] length = ReadExactly(stream, 2);
            return Concat(length, ReadExactly(stream, Get16(length, 0)));
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    throw new IOException("closed");
                }
                read += n;
            }
            return buffer;
        }

        private static byte[] Concat(params byte[][] parts)
        {
            MemoryStream all = new MemoryStream();
            foreach (byte[] part in parts)
            {
                all.Write(part, 0, part.Length);
            }
            return all.ToArray();
        }

        private static ushort Get16(byte[] b, int i)
        {
            return (ushort) ((b[i] << 8) | b[i + 1]);
        }

        private static uint Get32(byte[] b, int i)
        {
            return ((uint) b[i] << 24) | ((uint) b[i + 1] << 16) | ((uint) b[i + 2] << 8) | b[i + 3];
        }

        private static byte[] Be16(ushort v)
        {
            return new byte[] { (byte) (v >> 8), (byte) v };
        }

        private static byte[] Be32(uint v)
        {
            return new byte[] { (byte) (v >> 24), (byte) (v >> 16), (byte) (v >> 8), (byte) v };
        }
    }
}
