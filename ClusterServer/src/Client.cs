/*
 * Holds one connected game client's session on the cluster server and answers its packets. The
 * constructor sends a session key right away. HandlePacket then reassembles and verifies each
 * incoming buffer, records the client state and tick, and dispatches by message id. The
 * character-list request logs the account in and stores UserID, Username and Password, and later
 * create, delete and world-transfer requests are checked against those stored values. Each
 * character change reloads characters from character_tbl and item_tbl through LoadCharacters and
 * resends the whole list, while Destruct tears down the socket, the session and the manager entry.
 */
using System;
using System.Data;
using System.Net.Sockets;
using System.Collections.Generic;
using Shared;
using JoltEnvironment.Sql;

namespace ClusterServer
{
    public class Client
    {
        /// <summary>
        /// Set from SessionManager in the constructor; VerifyHeaders checks each incoming packet
        /// against it, and Destruct hands it back to SessionManager.Destroy.
        /// </summary>
        public int SessionKey = -1;
        /// <summary>
        /// Stays -1 until a character-list request logs in; character queries use it as account_id.
        /// </summary>
        public int UserID = -1;

        public Socket ClientSocket;
        /// <summary>
        /// Claimed and released by ClientManager's handler threads so that only one thread reads
        /// this client's socket at a time.
        /// </summary>
        public bool IsBusy;

        /// <summary>
        /// Empty until login; Write uses it for the log prefix, and later requests compare incoming
        /// credentials with this field and Password.
        /// </summary>
        public string Username = "";
        public string Password = "";

        /// <summary>
        /// Last client state read from a packet; SendPong and SendCharacterList echo it back.
        /// </summary>
        private int ClientState;
        /// <summary>
        /// Tick of the last verified packet, converted for the client in SendPong.
        /// </summary>
        private UInt32 PacketTick;
        /// <summary>
        /// Counts IN_PING_UNKNOWN packets; a world-transfer request is answered only once this is
        /// above zero.
        /// </summary>
        private int PingState;

        /// <summary>
        /// Bytes of a buffer that failed header verification, kept so they can be put in front of
        /// the next buffer.
        /// </summary>
        public byte[] Remains;
        List<Character> Characters = new List<Character>();

        /// <summary>
        /// Sending the key can throw; Destruct then closes the socket and releases the session, and
        /// the rethrow lets the caller skip adding this client.
        /// </summary>
        public Client(Socket ClientSocket)
        {
            this.ClientSocket = ClientSocket;
            this.SessionKey   = Program.SessionManager.Generate();

            try
            {
                this.SendSessionKey();
            }
            catch
            {
                this.Destruct("Failed to send the session key.");
                throw;
            }
        }

        /// <summary>
        /// Unlike Destruct, an error message leaves the connection open so the client can send
        /// another request.
        /// </summary>
        void SendError(int MessageID)
        {
            SendPacket Packet = new SendPacket();
            Packet.AddInt32(MessageHeaders.OUT_ERROR);
            Packet.AddInt32(MessageID);
            Packet.Send(ClientSocket);
        }
        void SendPong()
        {
            SendPacket Packet = new SendPacket();
            Packet.AddInt32(MessageHeaders.OUT_PONG);
            Packet.AddInt32(this.ClientState);
            // PacketTick was set by HandlePacket for the ping being answered, so the pong carries
            // that packet's arrival time.
            Packet.AddInt64(Tick.ToClientTime(PacketTick));
            Packet.Send(ClientSocket);
        }
        void SendUnknown()
        {
            SendPacket Packet = new SendPacket();
            Packet.AddInt32(0x11); //Header
            Packet.AddBytes(new byte[] { 0x29, 0xDD, 0x95, 0x4E, 0xDB, 0x55, 0x3A, 0xCE, 0x97, 0xAD, 0xB6, 0x20, 0x1C, 0xC0, 0x5C, 0xA6 }); //Magic
            Packet.Send(ClientSocket);
        }
        /// <summary>
        /// Header 0 followed by the key, sent before any packet is read; VerifyHeaders later checks
        /// incoming packets against this key.
        /// </summary>
        public void SendSessionKey()
        {
            SendPacket Packet = new SendPacket();
            Packet.AddInt32(0x00);
            Packet.AddInt32(SessionKey);
            Packet.Send(ClientSocket);
        }
        void SendWorldIP(string WorldIP)
        {
            SendPacket Packet = new SendPacket();
            Packet.AddInt32(MessageHeaders.OUT_WORLD_IP);
            Packet.AddString(WorldIP);
            Packet.Send(ClientSocket);
        }
        /// <summary>
        /// Layout: client state, a counted block of characters, then a second counted list of slot
        /// entries.
        /// </summary>
        void SendCharacterList()
        {
            SendPacket Packet = new SendPacket();
            Packet.AddInt32(MessageHeaders.OUT_CHARACTER_LIST);
            Packet.AddInt32(this.ClientState);

            // The two zeros stand for the empty character block and the empty slot list, so the
            // shape matches the non-empty case.
            if (this.Characters.Count < 1)
            {
                Packet.AddInt32(0);
                Packet.AddInt32(0);
                Packet.Send(ClientSocket);
                return;
            }
            else
            {
                Packet.AddInt32(this.Characters.Count);
            }

            foreach (Character Character in this.Characters)
            {
                Packet.AddInt32(Character.CharacterSlot);    // Character Slot
                Packet.AddInt32(1);                          // Server ID
                Packet.AddInt32(Character.MapID);            // Map ID
                // Gender 0 gives 11 and gender 1 gives 12.
                Packet.AddInt32(11 + Character.Gender);      // Head (union value, anon. marhalled to the client) necessary for gender gestures
                Packet.AddString(Character.CharacterName);   // Name
                Packet.AddFloat(Character.CharacterPosition.PosX);              // X
                Packet.AddFloat(Character.CharacterPosition.PosY);              // Y
                Packet.AddFloat(Character.CharacterPosition.PosZ);              // Z
                Packet.AddInt32(Character.CharacterID);      // Re/Token
                Packet.AddInt64(0);                          // Partner
                Packet.AddInt64(0);                          // Spouse

                Packet.AddInt32(Character.HairID);           // Hair ID
                Packet.AddInt32(Character.HairColor);        // Hair Colour
                Packet.AddInt32(Character.FaceID);           // Face ID
                Packet.AddByte((byte)Character.Gender);      // Gender
                Packet.AddInt32(Character.Class);            // Job
                Packet.AddInt32(Character.Level);            // Level
                Packet.AddInt32(0);                          // Creating?

                Packet.AddInt32(Character.Strength);         // Strength
                Packet.AddInt32(Character.Stamina);          // Stamina
                Packet.AddInt32(Character.Dexterity);        // Dexterity
                Packet.AddInt32(Character.Intelligence);     // Intelligence

                Packet.AddInt64(0);                          // Uhknown (zero for now)

                // Each character's equipment is prefixed by its length; three items write 3 and
                // then three ids.
                Packet.AddInt32(Character.CharacterItems.Count);

                foreach(int Item in Character.CharacterItems)
                {
                    Packet.AddInt32(Item);               // Item ID
                }
            }

            // Second counted list, holding one slot byte and an eight-byte zero per entry.
            Packet.AddInt32(this.Characters.Count);

            foreach (Character Character in Characters)
            {
                if (Character.CharacterSlot == -1) continue;
                // The slot is narrowed to a byte here, while the first block writes it as a 32-bit
                // value.
                Packet.AddByte((byte)Character.CharacterSlot);   // Slot again?
                Packet.AddInt64(0);                          // Last played date (zero for now)
            }

            Packet.Send(ClientSocket);
        }
        void SendWorldTransfer()
        {
            SendPacket Packet = new SendPacket();
            Packet.AddInt32(MessageHeaders.OUT_WORLD_TRANSFER);
            Packet.Send(ClientSocket);
        }

        /// <summary>
        /// Disconnect is tried only on a connected socket. The finally block means Close, logging,
        /// session release and removal from ClientManager still run when Disconnect throws.
        /// </summary>
        public void Destruct(string Reason)
        {
            try
            {
                if (this.ClientSocket.Connected)
                {
                    this.ClientSocket.Disconnect(false);
                }
            }
            finally
            {
                this.ClientSocket.Close();
                this.Write(Reason);
                Program.SessionManager.Destroy(this.SessionKey);
                Program.ClientManager.DeleteClient(this);
            }
        }

        /// <summary>
        /// Called by a ClientManager handler thread for each packet split from one receive.
        /// </summary>
        public void HandlePacket(DataPacket Packet)
        {
            //Merge remains with the incoming buffer.
            if (this.Remains != null)
            {
                // Example: 10 held-back bytes and a 20-byte buffer give a 30-byte packet with the
                // old bytes first.
                byte[] NewBuffer = new byte[this.Remains.Length + Packet.Buffer.Length];
                Array.Copy(this.Remains, 0, NewBuffer, 0, this.Remains.Length);
                Array.Copy(Packet.Buffer, 0, NewBuffer, this.Remains.Length, Packet.Buffer.Length);

                Packet = new DataPacket(NewBuffer);
                this.Remains = null;
            }

            //Verify packet headers.
            if (!Packet.VerifyHeaders(this.SessionKey))
            {
                // A buffer that fails verification is kept whole rather than dropped, so a packet
                // cut across two receives is checked again once the rest arrives.
                this.Remains = Packet.Buffer;
                return;
            }

            //Read message id
            Packet.Pointer = 17; //Magic is always first 17
            Int32 MessageID = Packet.ReadInt32();

            //Set packet tick.
            this.PacketTick = (UInt32)Tick.GetTickCount();

            //Handle last integer of some packets, client state.
            if ((Packet.Size - 17) > 3)
            {
                // Whenever at least four bytes follow the 17-byte header, the final four are read
                // as ClientState. The pointer is then put back so handlers still start right after
                // the message id. Example: a 25-byte packet gives 8 > 3, so bytes 21 to 24 are
                // read; a 20-byte packet gives 3 and is skipped.
                int CurrentPointer = Packet.Pointer;
                Packet.Pointer = Packet.Size - 4;
                this.ClientState = Packet.ReadInt32();
                Packet.Pointer = CurrentPointer;
            }

            // Each handled id returns, so only ids without a case reach the log line below.
            switch (MessageID)
            {
                case MessageHeaders.IN_PING_UNKNOWN:
                    SendUnknown();
                    // This count is what later lets HandleWorldTransfer answer.
                    this.PingState++;
                    return;
                case MessageHeaders.IN_PING:
                    this.HandlePing();
                    return;
                case MessageHeaders.IN_CHARACTER_LIST:
                    this.HandleCharacterList(Packet);
                    return;
                case MessageHeaders.IN_CHARACTER_CREATE:
                    this.HandleCharacterCreate(Packet);
                    return;
                case MessageHeaders.IN_CHARACTER_DELETE:
                    this.HandleCharacterDelete(Packet);
                    return;
                case MessageHeaders.IN_WORLD_TRANSFER:
                    this.HandleWorldTransfer(Packet);
                    return;
            }

            this.Write("Unknown packet header received: {0}", MessageID);
        }
        void HandlePing()
        {
            this.SendPong();
        }
        /// <summary>
        /// This is the login request. Fields are read in this order: version, state, username,
        /// password, world id. Every failed check ends the connection through Destruct instead of
        /// sending an error.
        /// </summary>
        void HandleCharacterList(DataPacket Packet)
        {
            string IncomingClientVersion = Packet.ReadString();
            this.ClientState = Packet.ReadInt32();
            string IncomingUsername = Packet.ReadString();
            string IncomingPassword = Packet.ReadString();
            int DestinationWorld = Packet.ReadInt32();

            // The expected version comes from the Game.Version config key, or the given fallback
            // if the key is missing, and it must match exactly.
            string ClientVersion = Program.Config.Get("Game.Version", "20060629");
            if (IncomingClientVersion != ClientVersion)
            {
                this.Destruct("Invalid game version.");
                return;
            }

            DataRow AccountRow = null;
            using (SqlDatabaseClient DbClient = Program.DatabaseManager.GetClient())
            {
                DbClient.AddParameter("username", IncomingUsername);
                // Parameterised lookup by username; null means no such account.
                AccountRow = DbClient.ReadDataRow("SELECT * FROM account_tbl WHERE username=@username;");
            }
            if (AccountRow == null)
            {
                this.Destruct("Account doesn't exist.");
                return;
            }

            // These unboxing casts need the columns to hold exactly int and string; any other type
            // throws InvalidCastException.
            int Authority  = (int) AccountRow["authority"];
            string Password = (string) AccountRow["password"];

            // An authority below 100 counts as banned; 99 is refused and 100 passes.
            if (Authority < 100)
            {
                this.Destruct("Account is banned.");
                return;
            }
            // Both sides go through ToLower, so the match ignores letter case.
            if (IncomingPassword.ToLower() != Password.ToLower())
            {
                this.Destruct("Wrong password.");
                return;
            }

            World SelectedWorld;
            try
            {
                // GetWorld throwing for any reason is treated as an unknown world id.
                SelectedWorld = ServerManager.GetWorld(DestinationWorld);
            }
            catch
            {
                this.Destruct("World doesn't exist.");
                return;
            }

            if (this.ClientSocket.RemoteEndPoint.ToString().StartsWith("127.0.0.1"))
            {
                SelectedWorld.WorldIP = "127.0.0.1";
            }

            // These are stored only after every check has passed; create, delete and transfer
            // compare against them.
            this.UserID   = (int) AccountRow["id"];
            this.Username = IncomingUsername;
            this.Password = IncomingPassword;

            // Characters are loaded before the list is built; the world address is sent first and
            // the list second.
            this.LoadCharacters();

            this.SendWorldIP(SelectedWorld.WorldIP);
            this.SendCharacterList();
        }
        /// <summary>
        /// Credentials are checked again against the logged-in values before any later field is
        /// read.
        /// </summary>
        void HandleCharacterCreate(DataPacket Packet)
        {
            string IncomingUsername = Packet.ReadString();
            string IncomingPassword = Packet.ReadString();

            if (IncomingUsername.ToLower() != this.Username.ToLower()
            || IncomingPassword.ToLower() != this.Password.ToLower())
            {
                this.Destruct("Invalid username/password received on character create.");
                return;
            }

            // The slot is read as one byte, so it ranges from 0 to 255.
            int CharacterSlot = Packet.ReadByte();
            string CharacterName = Packet.ReadString();
            
            //Verify characters of name.
            foreach (char I in CharacterName)
            {
                try
                {
                    // Only ASCII letters pass: 65 to 90 is A to Z and 97 to 122 is a to z.
                    // Example: 'M' (77) passes, while '7' (55) or a space (32) sends
                    // ERROR_INVALID_NAME.
                    int Val = Convert.ToInt32(I);
                    if (!((Val > 64 && Val < 91) || (Val > 96 && Val < 123)))
                    {
                        this.SendError(MessageHeaders.ERROR_INVALID_NAME);
                        return;
                    }
                }
                catch
                {
                    this.SendError(MessageHeaders.ERROR_INVALID_NAME);
                    return;
                }
            }

            DataRow CharacterRow = null;
            DataRow SlotRow = null;
            //Check for exisiting records and free slot.
            using (SqlDatabaseClient DbClient = Program.DatabaseManager.GetClient())
            {
                DbClient.AddParameter("account_id", this.UserID);
                DbClient.AddParameter("name",       CharacterName);
                DbClient.AddParameter("slot",       CharacterSlot);

                // The name must be unique across the whole table, while the slot only has to be
                // free within this account.
                CharacterRow = DbClient.ReadDataRow("SELECT id FROM character_tbl WHERE name=@name;");
                SlotRow      = DbClient.ReadDataRow("SELECT id FROM character_tbl WHERE slot=@slot AND account_id=@account_id;");
            }

            // The slot is checked first, so a request clashing on both gets the duplicate-slot
            // error. Both cases send an error and keep the connection.
            if (SlotRow != null) { this.SendError(MessageHeaders.ERROR_DUPLICATE_SLOT); return; }
            if (CharacterRow != null)   { this.SendError(MessageHeaders.ERROR_CHARACTER_EXISTS); return; }

            // Skips three bytes after the name, then reads hair id, hair colour and gender, and
            // after one more skipped byte, face id.
            Packet.Pointer += 3;
            int HairID    = Packet.ReadByte();
            int HairColor = Packet.ReadInt32();
            // Gender is clamped to 0 or 1; a sent 5 becomes 1.
            int Gender    = Math.Min((byte)1, Math.Max((byte)0, Packet.ReadByte()));
            Packet.Pointer += 1;
            int FaceID = Packet.ReadByte();

            // ClientState is taken from the last four bytes, the same place HandlePacket already
            // read it.
            Packet.Pointer = Packet.Size - 4;
            this.ClientState = Packet.ReadInt32();

            using (SqlDatabaseClient DbClient = Program.DatabaseManager.GetClient())
            {
                DbClient.AddParameter("account_id",     this.UserID);
                DbClient.AddParameter("cluster_id",     Program.ClusterManager.ID);
                DbClient.AddParameter("name",           CharacterName);
                DbClient.AddParameter("slot",           CharacterSlot);
                // New characters start on map 1 at these fixed coordinates, with each base stat
                // set to 15.
                DbClient.AddParameter("map_id",         1);
                DbClient.AddParameter("pos_x",          6966);
                DbClient.AddParameter("pos_y",          100);
                DbClient.AddParameter("pos_z",          3333);
                DbClient.AddParameter("hair_id",        HairID);
                DbClient.AddParameter("hair_color",     HairColor);
                DbClient.AddParameter("face_id",        FaceID);
                DbClient.AddParameter("gender",         Gender);
                DbClient.AddParameter("class",          0);
                DbClient.AddParameter("level",          1);
                DbClient.AddParameter("experience",     0);
                DbClient.AddParameter("stat_points",    0);
                DbClient.AddParameter("skill_points",   0);
                DbClient.AddParameter("money",          0);
                DbClient.AddParameter("strength",       15);
                DbClient.AddParameter("stamina",        15);
                DbClient.AddParameter("dexterity",      15);
                DbClient.AddParameter("intelligence",   15);
                DbClient.AddParameter("hp",             100);
                DbClient.AddParameter("mp",             10);
                DbClient.AddParameter("fp",             10);
                DbClient.AddParameter("fly_level",      1);
                DbClient.AddParameter("fly_experience", 0);
                DbClient.AddParameter("pvp",            0);
                DbClient.AddParameter("pk",             0);
                DbClient.AddParameter("disposition",    0);
                DbClient.AddParameter("party",          0);
                DbClient.AddParameter("guild",          0);
                DbClient.AddParameter("pxp1",           0);
                DbClient.AddParameter("pxp2",           0);

                DbClient.ExecuteUpdate("INSERT INTO character_tbl(account_id, cluster_id, name, slot, map_id, hair_id, hair_color, face_id," +
                    "gender, class, level, experience, stat_points, skill_points, money, strength," +
                    "stamina, dexterity, intelligence, pos_x, pos_y, pos_z, hp, mp, fp, fly_level," +
                    "fly_experience, pvp, pk, disposition, party, guild, pxp1, pxp2) VALUES(@account_id, @cluster_id, @name, @slot, @map_id, @hair_id, @hair_color, @face_id," +
                    "@gender, @class, @level, @experience, @stat_points, @skill_points, @money, @strength," +
                    "@stamina, @dexterity, @intelligence, @pos_x, @pos_y, @pos_z, @hp, @mp, @fp, @fly_level," +
                    "@fly_experience, @pvp, @pk, @disposition, @party, @guild, @pxp1, @pxp2);");

                // Reuses the @name and @cluster_id parameters added for the insert on this same
                // DbClient to find the new row's id.
                DataRow CreateRow = DbClient.ReadDataRow("SELECT id FROM character_tbl WHERE name=@name AND cluster_id=@cluster_id;");
                // Without the id the follow-up call cannot run, so the client is disconnected.
                if (CreateRow == null) { this.Destruct("Could not get id from character upon creation."); return; }
                int CharacterID = (int)CreateRow["id"];

                DbClient.AddParameter("character_id", CharacterID);
                // Passes the new id and the clamped gender to the character_create_str database
                // function.
                DbClient.ExecuteUpdate("SELECT character_create_str(@character_id, @gender);");
            }

            // Reloads so the resent list includes the new character.
            this.LoadCharacters();
            this.SendCharacterList();
        }
        void HandleCharacterDelete(DataPacket Packet)
        {
            string IncomingUsername = Packet.ReadString();
            string IncomingPassword = Packet.ReadString();

            if (IncomingUsername.ToLower() != this.Username.ToLower()
            || IncomingPassword.ToLower() != this.Password.ToLower())
            {
                this.Destruct("Invalid username/password received on character delete.");
                return;
            }

            string CharacterName = Packet.ReadString();
            int CharacterID      = Packet.ReadInt32();

            // Read in place here rather than from the end of the packet.
            this.ClientState = Packet.ReadInt32();

            DataRow StatusRow = null;
            using (SqlDatabaseClient DbClient = Program.DatabaseManager.GetClient())
            {
                DbClient.AddParameter("id", CharacterID);
                DbClient.AddParameter("account_id", this.UserID);

                // The delete function runs only if the id belongs to this account; otherwise
                // StatusRow stays null.
                DataRow OwnerRow = DbClient.ReadDataRow("SELECT id FROM character_tbl WHERE id=@id AND account_id=@account_id;");
                if (OwnerRow != null)
                {
                    StatusRow = DbClient.ReadDataRow("SELECT character_delete_str(@id) AS delete_status;");
                }
            }
            // A missing row and a returned -1 are both treated as a bad id and end the connection.
            if (StatusRow == null || (int)StatusRow["delete_status"] == -1)
            {
                this.Destruct("Invalid character id on character delete.");
                return;
            }

            this.LoadCharacters();
            this.SendCharacterList();
        }
        /// <summary>
        /// Only the username is checked here, and nothing is sent until at least one
        /// IN_PING_UNKNOWN packet has arrived.
        /// </summary>
        void HandleWorldTransfer(DataPacket Packet)
        {
            string IncomingUsername = Packet.ReadString();
            if (IncomingUsername.ToLower() != this.Username.ToLower())
            {
                this.Destruct("Invalid username received on character world transfer.");
                return;
            }
            if (PingState > 0) SendWorldTransfer();
        }

        /// <summary>
        /// Clearing first makes a reload replace the list instead of appending to it. Only
        /// characters of this account on this cluster's ID are loaded.
        /// </summary>
        void LoadCharacters()
        {
            Characters.Clear();

            DataTable CharacterTable = null;
            using (SqlDatabaseClient DbClient = Program.DatabaseManager.GetClient())
            {
                DbClient.AddParameter("account_id", this.UserID);
                DbClient.AddParameter("cluster_id", Program.ClusterManager.ID);
                CharacterTable = DbClient.ReadDataTable("SELECT * FROM character_tbl WHERE account_id=@account_id AND cluster_id=@cluster_id");
            }
            if (CharacterTable != null)
            {
                foreach (DataRow Row in CharacterTable.Rows)
                {
                    int CharacterID = (int)Row["id"];

                    List<int> Items = new List<int>();
                    DataTable Equipment = null;
                    // A separate database client for each character fetches item ids with
                    // item_slot at or above 0x2A; an empty result leaves an empty list.
                    using (SqlDatabaseClient DbClient = Program.DatabaseManager.GetClient())
                    {
                        DbClient.AddParameter("character_id", CharacterID);
                        Equipment = DbClient.ReadDataTable("SELECT item_id FROM item_tbl WHERE character_id=@character_id AND item_slot >= 0x2A;");
                    }
                    if (Equipment != null)
                    {
                        foreach (DataRow EquipmentRow in Equipment.Rows)
                        {
                            Items.Add((int)EquipmentRow["item_id"]);
                        }
                    }

                    // Unboxing casts require exactly these column types; pos_x coming back as a
                    // double instead of a float would throw InvalidCastException.
                    this.Characters.Add(new Character
                    {
                        CharacterID = CharacterID,
                        CharacterName = (string)Row["name"],
                        CharacterSlot = (int)Row["slot"],
                        MapID = (int)Row["map_id"],
                        HairID = (int)Row["hair_id"],
                        HairColor = (int)Row["hair_color"],
                        FaceID = (int)Row["face_id"],
                        Gender = (int)Row["gender"],
                        Class = (int)Row["class"],
                        Level = (int)Row["level"],
                        Strength = (int)Row["strength"],
                        Stamina = (int)Row["stamina"],
                        Dexterity = (int)Row["dexterity"],
                        Intelligence = (int)Row["intelligence"],
                        CharacterItems = Items,
                        CharacterPosition = new Vector3 
                        { 
                            PosX = (float)Row["pos_x"], 
                            PosY = (float)Row["pos_y"], 
                            PosZ = (float)Row["pos_z"] 
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Formats with String.Format, so braces in Message act as placeholders, then logs through
        /// the prefixed overload.
        /// </summary>
        public void Write(string Message, params object[] Arguments)
        {
            Message = String.Format(Message, Arguments);
            this.Write(Message);
        }
        public void Write(string Message)
        {
            string Prefix = "[Unknown User]";
            // Before login Username is empty, so log lines read [Unknown User].
            if (this.Username != "") Prefix = "[" + this.Username + "]";

            Program.Logger.Write(LogType.NOTICE, Prefix + " - " + Message);
        }
    }
}
