using System;
using System.IO;
using System.Text;
using System.Net.Sockets;

namespace Shared
{
    /// <summary>
    /// A packet to the game client, little-endian: byte 0x5E, Int32 length of the body, the body.
    /// </summary>
    public class SendPacket
    {
        private MemoryStream Body = new MemoryStream();

        public void AddByte(byte Value)
        {
            this.Body.WriteByte(Value);
        }
        public void AddBytes(byte[] Value)
        {
            this.Body.Write(Value, 0, Value.Length);
        }
        public void AddInt32(int Value)
        {
            this.AddBytes(BitConverter.GetBytes(Value));
        }
        public void AddInt64(long Value)
        {
            this.AddBytes(BitConverter.GetBytes(Value));
        }
        public void AddFloat(float Value)
        {
            this.AddBytes(BitConverter.GetBytes(Value));
        }
        /// <summary>
        /// Int32 count, then that many one-byte characters.
        /// </summary>
        public void AddString(string Value)
        {
            this.AddInt32(Value.Length);
            this.AddBytes(Encoding.Latin1.GetBytes(Value));
        }

        public void Send(Socket Socket)
        {
            byte[] Packet = new byte[5 + this.Body.Length];
            Packet[0] = DataPacket.Mark;
            BitConverter.GetBytes((int)this.Body.Length).CopyTo(Packet, 1);
            this.Body.ToArray().CopyTo(Packet, 5);
            Socket.Send(Packet);
        }
    }
}
