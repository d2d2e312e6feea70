using System;
using System.Text;
using System.IO.Hashing;
using System.Collections.Generic;

namespace Shared
{
    /// <summary>
    /// One packet from the game client, little-endian: byte 0x5E, Int32 length hash, Int32 length N,
    /// Int32 data hash, then N data bytes. Each hash is ~(CRC-32 of its bytes) XOR the session key.
    /// </summary>
    public class DataPacket
    {
        public const byte Mark = 0x5E;
        private const int HeaderSize = 13;

        public byte[] Buffer;
        public int Size;
        public int Pointer;

        public DataPacket(byte[] Buffer)
        {
            this.Buffer = Buffer;
            this.Size = Buffer.Length;
        }

        public byte ReadByte()
        {
            return this.Buffer[this.Pointer++];
        }
        public int ReadInt32()
        {
            int Value = BitConverter.ToInt32(this.Buffer, this.Pointer);
            this.Pointer += 4;
            return Value;
        }
        /// <summary>
        /// Int32 count, then that many one-byte characters.
        /// </summary>
        public string ReadString()
        {
            int Length = this.ReadInt32();
            string Value = Encoding.Latin1.GetString(this.Buffer, this.Pointer, Length);
            this.Pointer += Length;
            return Value;
        }

        public bool VerifyHeaders(int SessionKey)
        {
            if (this.Size < HeaderSize || this.Buffer[0] != Mark) return false;
            if (BitConverter.ToInt32(this.Buffer, 5) != this.Size - HeaderSize) return false;

            return BitConverter.ToInt32(this.Buffer, 1) == Hash(this.Buffer, 5, 4, SessionKey)
                && BitConverter.ToInt32(this.Buffer, 9) == Hash(this.Buffer, HeaderSize, this.Size - HeaderSize, SessionKey);
        }
        private static int Hash(byte[] Data, int Offset, int Count, int SessionKey)
        {
            return ~((int)Crc32.HashToUInt32(new ReadOnlySpan<byte>(Data, Offset, Count)) ^ SessionKey);
        }

        /// <summary>
        /// Cuts the Count bytes of one receive into its packets. A packet cut off by their end is
        /// returned as far as it goes; a receive that doesn't begin with the mark holds the rest of
        /// such a packet and comes whole as one piece.
        /// </summary>
        public static DataPacket[] SplitNaglePackets(byte[] Buffer, int Count)
        {
            List<DataPacket> Packets = new List<DataPacket>();
            int Offset = 0;

            while (Offset < Count && (Offset == 0 || Buffer[Offset] == Mark))
            {
                long Length = Count;
                if (Buffer[Offset] == Mark)
                {
                    Length = HeaderSize;
                    if (Offset + 9 <= Count) Length += BitConverter.ToInt32(Buffer, Offset + 5);
                }

                int Size = (int)Math.Clamp(Length, 1, Count - Offset);
                byte[] Packet = new byte[Size];
                Array.Copy(Buffer, Offset, Packet, 0, Size);

                Packets.Add(new DataPacket(Packet));
                Offset += Size;
            }
            return Packets.ToArray();
        }
    }
}
