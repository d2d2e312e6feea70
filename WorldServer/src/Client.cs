/*
 * Represents one connected socket. On construction it takes a session key and sends it to the
 * peer. It then rebuilds incoming packets, checks them against that key, reads the message code at
 * offset 17 and passes the packet to the world's PacketHandler, which calls a handler method back
 * on this object. Destruct closes the socket and releases both the session and the ClientManager
 * entry. Remains carries bytes from one HandlePacket call to the next, so calls for one client
 * must not overlap; ClientManager's IsBusy flag keeps them apart.
 */
using System;
using System.Data;
using System.Net.Sockets;

using Shared;

using JoltEnvironment.Sql;

using WorldServer.Network;

namespace WorldServer
{
    public class Client
    {
        /// <summary>
        /// Offset where the 4-byte message code starts, so packets that end before the code's last
        /// byte cannot be dispatched.
        /// </summary>
        private const int HeaderPoint = 17;

        /// <summary>
        /// Stays -1 until the constructor gets a key from SessionManager; Destruct hands the key
        /// back to SessionManager.Destroy.
        /// </summary>
        public int SessionKey = -1;

        private int ClientState;
        private uint PacketTick;

        public int UserID = -1;
        public string Username = "";
        public string Password = "";

        public Socket ClientSocket;
        public bool IsBusy;

        /// <summary>
        /// Holds the bytes of a packet that failed verification; the next packet is appended to
        /// them and the combined buffer is verified again.
        /// </summary>
        public byte[] Remains;

        /* Constructor */
        public Client(Socket ClientSocket)
        {
            this.ClientSocket = ClientSocket;

            /* Generate a unique session and send the packet to the client. */
            SessionKey = Program.SessionManager.Generate();
            // If the send fails, the client is torn down and the exception is rethrown, so
            // HandleConnection never adds it to the list.
            try
            {
                SendSessionKey();
            }
            catch
            {
                Destruct("Failed to send the session key.");
                throw;
            }
        }

        /* Disconnects the client and releases its session. */
        public void Destruct(string Reason)
        {
            // Closing, logging, releasing the session and removing the client all run in finally,
            // so they still happen when Disconnect throws.
            try
            {
                if (ClientSocket.Connected)
                {
                    ClientSocket.Disconnect(false);
                }
            }
            finally
            {
                ClientSocket.Close();

                /* Kick information... */
                Write(Reason);

                /* WorldClient is destroyed, so let's destroy this session... */
                Program.SessionManager.Destroy(SessionKey);

                /* Remove it from the ClientManager... */
                Program.ClientManager.DeleteClient(this);
            }
        }

        /* Sends a message to the Logger. */
        public void Write(string Message, params object[] Arguments)
        {
            Message = string.Format(Message, Arguments);
            Write(Message);
        }

        /* Sends a message to the Logger. */
        public void Write(string Message)
        {
            string User = "[Unknown User]";
            // An empty Username means no login name is known, so log lines are tagged [Unknown
            // User].
            if (Username != "")
                User = "[" + Username + "]";

            Program.Logger.Write(LogType.Server, User + " - " + Message);
        }

        /* Sends the session key to the WorldClient. */
        public void SendSessionKey()
        {
            SendPacket Packet = new SendPacket();

            // The packet carries 0 followed by the session key.
            Packet.AddInt32(0);
            Packet.AddInt32(SessionKey);

            Packet.Send(ClientSocket);
        }

        /**
         * DEFAULT HANDLING
         **/

        /* Handles received packets. */
        public void HandlePacket(DataPacket Packet)
        {
            if (Remains != null)
            {
                // Example: 10 leftover bytes and a 30-byte packet make a 40-byte buffer, with the
                // leftover bytes first.
                byte[] Buffer = new byte[Remains.Length + Packet.Buffer.Length];

                Array.Copy(Remains, 0, Buffer, 0, Remains.Length);
                Array.Copy(Packet.Buffer, 0, Buffer, Remains.Length, Packet.Buffer.Length);
                Packet = new DataPacket(Buffer);
                Remains = null;
            }
            else if (Packet.Size < HeaderPoint + 4)
            {
                Destruct("Invalid packet length.");
                return;
            }

            // A packet that fails the session check is kept whole in Remains instead of being
            // dropped.
            if (!Packet.VerifyHeaders(SessionKey))
            {
                Remains = Packet.Buffer;
                return;
            }

            Packet.Pointer = HeaderPoint;
            int Header = Packet.ReadInt32();
            PacketTick = (uint)Tick.GetTickCount();

            // The last four bytes are read as the client state, and the pointer then goes back to
            // just past the code so the handler starts there. For a 30-byte packet the state comes
            // from offsets 26 to 29.
            if (Packet.Size - HeaderPoint >= 4)
            {
                int OldPointer = Packet.Pointer;

                Packet.Pointer = (Packet.Size - 4);
                ClientState = Packet.ReadInt32();
                Packet.Pointer = OldPointer;
            }

            Program.Logger.DumpPacket(Header, Packet);

            // The code is passed as unsigned so its high half picks the dispatch table. False
            // means no handler matched, and the packet is only logged.
            if (!Program.WorldManager.PacketHandler.HandleDataPacket(this, Packet, (uint)Header))
            {
                Write("Invalid packet header received: 0x{0}", Header.ToString("X8"));
            }
        }

        /**
         * GAME SPECIFIC HANDLING
         **/

        [HandlesPacket(MessageHeaders.IN_SPAWN_PLAYER)]
        public void HandlePlayerSpawn(DataPacket Packet)
        {
            // The three strings start at offset 73, so shorter packets are rejected before any
            // read.
            if (Packet.Size < 73)
            {
                Destruct("Invalid packet length.");
                return;
            }

            Packet.Pointer = 73;

            string Name;
            string Username;
            string Password;

            // A string that runs past the packet's end causes ReadString to fail, and that ends
            // the connection instead of propagating the error.
            try
            {
                Name = Packet.ReadString();

                Username = Packet.ReadString();
                Password = Packet.ReadString();
            }
            catch (Exception)
            {
                Destruct("Invalid packet length.");
                return;
            }

            DataRow UserRow = null;
            using (SqlDatabaseClient Database = Program.DatabaseManager.GetClient())
            {
                Database.AddParameter("name", Name);
                Database.AddParameter("username", Username);
                Database.AddParameter("password", Password);

                // The values are bound as named parameters, not spliced into the SQL text. A row
                // comes back only when the username, password and character name all match.
                UserRow = Database.ReadDataRow("SELECT * FROM character_tbl LEFT JOIN account_tbl ON character_tbl.account_id=account_tbl.id WHERE account_tbl.username=@username AND account_tbl.password=@password AND character_tbl.name=@name;");
            }

            if (UserRow == null)
                Destruct("Invalid user data provided upon login.");
        }
    }
}
