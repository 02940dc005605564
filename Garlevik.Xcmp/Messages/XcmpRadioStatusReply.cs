/*
 * Radio status reply that Read fills from received bytes: after two opcode bytes come a result
 * byte, the status condition and a variable-length Value. Rssi, RadioID and SerialNumber each read
 * the same Value bytes in a different way, and ToString uses the RSSI form only for ReadRssi.
 */
using System;
using System.Text;

namespace Garlevik.Xcmp.Messages
{
    public class XcmpRadioStatusReply : XcmpMessage
    {
        private byte _result;
        private StatusCondition _condition;

        internal XcmpRadioStatusReply()
        {
        }

        [StructField(Order = 2)]
        public byte Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
            }
        }

        [StructField(Order = 3)]
        public StatusCondition Condition
        {
            get
            {
                return _condition;
            }
            set
            {
                _condition = value;
            }
        }

        [StructField(Order = 4)]
        public byte[] Value { get; set; }

        public double Rssi
        {
            get
            {
                // The first byte gives whole units and the second adds 1/256 steps, then the sum
                // is negated: Value {80, 128} gives -(80 + 0.5) = -80.5. Value needs at least two
                // bytes.
                return -(Value[0] + (Value[1] * 0.0039062500));
            }
        }

        public int RadioID
        {
            get
            {
                // BitConverter needs at least four bytes in Value here.
                return BitConverter.ToInt32(Util.ReverseBytes(Value), 0);
            }
        }

        public string SerialNumber
        {
            get
            {
                return Encoding.UTF8.GetString(Value);
            }
        }

        public override ushort Length
        {
            get
            {
                 // Opcode, result and condition make the 4; Value must already be set, which Read
                 // does.
                 return (ushort) (4 + Value.Length);
            }
        }

        public override string ToString()
        {
            return (Condition == StatusCondition.ReadRssi) 
                ? string.Format(@"[XcmpRadioStatusReply: Opcode = {0}, Result={1}, Condition={2}, RSSI={3}, Length={4}]", XcmpOpcode,Result,Condition,Rssi,Length) 
                : string.Format(@"[XcmpRadioStatusReply: Opcode = {0}, Result={1}, Condition={2}, Radio ID={3}, Length={4}]", XcmpOpcode, Result, Condition, RadioID,Length);
        }

        public override void Read(byte[] data)
        {
            this.XcmpOpcode = (ushort) Garlevik.Xcmp.XcmpOpcode.RadioStatusReply;

            // Value gets every byte past the first four, and Util reads from index 2 to skip the
            // opcode; input shorter than four bytes makes the array size negative and throws.
            Value = new byte[data.Length - 4];

            Util.Read(this, data, 2, ByteOrder.BigEndian, false);
        }
    }
}
