using System;
using System.IO;
using System.IO.Hashing;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Games.Tests
{
    /// <summary>
    /// The game client's side of a connection: reads the session key, sends framed packets hashed
    /// with it and reads the server's replies.
    /// </summary>
    public class GameClient : IDisposable
    {
        public Socket Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        public int SessionKey;
        private NetworkStream Stream;

        public GameClient(int Port)
        {
            this.Socket.Connect("127.0.0.1", Port);
            this.Socket.ReceiveTimeout = 5000;
            this.Stream = new NetworkStream(this.Socket);

            BinaryReader Reply = this.Receive(0x00);
            this.SessionKey = Reply.ReadInt32();
        }

        /// <summary>
        /// Data of a packet: Int32 -1, the message id, then what Fields writes.
        /// </summary>
        public static byte[] Data(int MessageID, Action<BinaryWriter> Fields)
        {
            MemoryStream Data = new MemoryStream();
            BinaryWriter Writer = new BinaryWriter(Data);
            Writer.Write(-1);
            Writer.Write(MessageID);
            Fields(Writer);
            return Data.ToArray();
        }
        public static void String(BinaryWriter Writer, string Value)
        {
            Writer.Write(Value.Length);
            Writer.Write(Encoding.ASCII.GetBytes(Value));
        }
        public static byte[] Frame(int SessionKey, byte[] Data)
        {
            byte[] Length = BitConverter.GetBytes(Data.Length);
            MemoryStream Packet = new MemoryStream();
            BinaryWriter Writer = new BinaryWriter(Packet);
            Writer.Write((byte)0x5E);
            Writer.Write(~((int)Crc32.HashToUInt32(Length) ^ SessionKey));
            Writer.Write(Length);
            Writer.Write(~((int)Crc32.HashToUInt32(Data) ^ SessionKey));
            Writer.Write(Data);
            return Packet.ToArray();
        }

        /// <summary>
        /// Sends a packet; with Cut, its first Cut bytes and the rest reach the server apart.
        /// </summary>
        public void Send(int MessageID, Action<BinaryWriter> Fields, int Cut = 0)
        {
            byte[] Packet = Frame(this.SessionKey, Data(MessageID, Fields));
            if (Cut > 0)
            {
                this.Socket.Send(Packet[..Cut]);
                Thread.Sleep(300);
            }
            this.Socket.Send(Packet[Cut..]);
        }

        /// <summary>
        /// Reads the next packet, checks its header and returns a reader after the header.
        /// </summary>
        public BinaryReader Receive(int Header)
        {
            byte[] Start = new byte[5];
            this.Stream.ReadExactly(Start);
            Assert.Equal(0x5E, Start[0]);

            byte[] Body = new byte[BitConverter.ToInt32(Start, 1)];
            this.Stream.ReadExactly(Body);
            BinaryReader Reader = new BinaryReader(new MemoryStream(Body));
            Assert.Equal(Header, Reader.ReadInt32());
            return Reader;
        }
        public static string ReadString(BinaryReader Reader)
        {
            return Encoding.ASCII.GetString(Reader.ReadBytes(Reader.ReadInt32()));
        }

        /// <summary>
        /// True when the server closes the connection within the time given.
        /// </summary>
        public bool Closes(int Milliseconds)
        {
            if (!this.Socket.Poll(Milliseconds * 1000, SelectMode.SelectRead)) return false;
            try
            {
                return this.Socket.Receive(new byte[1]) == 0;
            }
            catch (SocketException)
            {
                return true;
            }
        }

        public void Dispose()
        {
            this.Socket.Close();
        }
    }
}
