/*
 * Starts a ClusterServer in-process on port 28000 once for the class and drives it over TCP with
 * GameClient, checking its server_tbl row, login, character create and delete, ping and world
 * transfer. Helpers write each request's fields in wire order. Replies are read in the order the
 * server sends them, because Receive asserts the header of the very next packet. TestAccount rows
 * give each test its own account and remove it afterwards.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using Shared;
using ClusterServer;
using JoltEnvironment.Sql;
using Xunit;

namespace Games.Tests
{
    /// <summary>
    /// Joins ClusterServer as Program.Main does, leaving out only the key wait.
    /// </summary>
    public class ClusterServerFixture : IDisposable
    {
        public ClusterServerFixture()
        {
            // Network.Start comes last, after ClusterManager.Add, so the port opens only once the
            // cluster is registered.
            Program.Logger = new LogHandler(Program.Module);
            Program.Config = new Configuration(@"Configuration\ClusterServer.conf");
            Program.SessionManager = new SessionManager();
            Program.DatabaseManager = new DatabaseManager();
            Program.ClientManager = new ClientManager();
            // This is the port that Login's GameClient connects to.
            Program.Network = new NetworkHandler("Any", 28000, Program.ClientManager.HandleConnection);
            Program.ClusterManager = new ClusterManager();
            Program.ClusterManager.Add();
            Program.Network.Start();
        }

        public void Dispose()
        {
            // Removes the cluster row first, then closes the listener.
            Program.ClusterManager.Remove();
            Program.Network.Stop();
        }
    }

    public class ClusterServerTests : IClassFixture<ClusterServerFixture>
    {
        /// <summary>
        /// Sends IN_CHARACTER_LIST as a login: version string, Int32 0, username, password and
        /// world number. The defaults make a valid login, and each argument can be overridden to
        /// make the login fail.
        /// </summary>
        private static GameClient Login(TestAccount Account, string Password = null, string Version = "20060629", int World = 1)
        {
            GameClient Client = new GameClient(28000);
            Client.Send(MessageHeaders.IN_CHARACTER_LIST, W =>
            {
                GameClient.String(W, Version);
                W.Write(0);
                GameClient.String(W, Account.Username);
                GameClient.String(W, Password ?? Account.Password);
                W.Write(World);
            });
            return Client;
        }
        private static GameClient LoginAndList(TestAccount Account)
        {
            GameClient Client = Login(Account);
            // A successful login is answered with OUT_WORLD_IP and then OUT_CHARACTER_LIST, which
            // are read here in that order.
            Client.Receive(MessageHeaders.OUT_WORLD_IP);
            ReadCharacterList(Client);
            return Client;
        }
        private static void Create(GameClient Client, TestAccount Account, byte Slot, string Name)
        {
            Client.Send(MessageHeaders.IN_CHARACTER_CREATE, W =>
            {
                GameClient.String(W, Account.Username);
                GameClient.String(W, Account.Password);
                W.Write(Slot);
                GameClient.String(W, Name);
                // Three zero bytes sit between the name and the hair byte.
                W.Write(new byte[3]);
                W.Write((byte)2);  // Hair
                W.Write(0x00FFEEDD); // Hair colour
                W.Write((byte)1);  // Gender
                W.Write((byte)0);
                W.Write((byte)3);  // Face
                W.Write(0);        // Client state
            });
        }
        private static void Delete(GameClient Client, TestAccount Account, string Name, int ID)
        {
            Client.Send(MessageHeaders.IN_CHARACTER_DELETE, W =>
            {
                GameClient.String(W, Account.Username);
                GameClient.String(W, Account.Password);
                GameClient.String(W, Name);
                W.Write(ID);
                W.Write(0);
            });
        }
        /// <summary>
        /// The error code is the first Int32 after the header.
        /// </summary>
        private static int ReadError(GameClient Client)
        {
            return Client.Receive(MessageHeaders.OUT_ERROR).ReadInt32();
        }

        /// <summary>
        /// Reads OUT_CHARACTER_LIST into the name, id and equipment of each character.
        /// </summary>
        private static List<(string Name, int ID, int[] Items)> ReadCharacterList(GameClient Client)
        {
            BinaryReader R = Client.Receive(MessageHeaders.OUT_CHARACTER_LIST);
            List<(string, int, int[])> Characters = new List<(string, int, int[])>();
            // The Int32 before the count is read and dropped.
            R.ReadInt32();
            int Count = R.ReadInt32();
            for (int I = 0; I < Count; I++)
            {
                R.ReadBytes(16); // Slot, server, map, head
                string Name = GameClient.ReadString(R);
                R.ReadBytes(12); // Position
                int ID = R.ReadInt32();
                // 16 + 12 + 1 + 12 + 16 + 8 = 65 bytes are skipped to reach the equipment count.
                R.ReadBytes(16 + 12 + 1 + 12 + 16 + 8); // Partner to the unknown Int64
                // The item count is followed by that many Int32 item values.
                int[] Items = new int[R.ReadInt32()];
                for (int J = 0; J < Items.Length; J++) Items[J] = R.ReadInt32();
                Characters.Add((Name, ID, Items));
            }
            return Characters;
        }

        [Fact]
        public void RegistrationAddsAndRemovesTheClusterRow()
        {
            using (SqlDatabaseClient DbClient = Program.DatabaseManager.GetClient())
            {
                // @id is bound before Remove and reused after Add, so the test expects Add to
                // register the cluster under the same ID.
                DbClient.AddParameter("id", Program.ClusterManager.ID);
                Program.ClusterManager.Remove();
                Assert.Null(DbClient.ReadDataRow("SELECT * FROM server_tbl WHERE id=@id;"));

                Program.ClusterManager.Add();
                DataRow Row = DbClient.ReadDataRow("SELECT * FROM server_tbl WHERE id=@id;");
                // A cluster row carries parent_id -1 and the IP that the manager holds.
                Assert.Equal(-1, (int)Row["parent_id"]);
                Assert.Equal(Program.ClusterManager.IP, (string)Row["ip"]);
            }
        }

        [Fact]
        public void LoginSendsWorldIpAndCharacterList()
        {
            using (TestAccount Account = new TestAccount(Program.DatabaseManager))
            using (TestAccount Banned = new TestAccount(Program.DatabaseManager, 50))
            {
                string Name = TestAccount.NewName();
                using (GameClient Client = LoginAndList(Account))
                {
                    // Creating a character is answered with a new character list, which is read
                    // here before the connection closes.
                    Create(Client, Account, 0, Name);
                    ReadCharacterList(Client);
                }

                using (GameClient Client = Login(Account))
                {
                    // A second login must list exactly the character made by the first, with its
                    // starting equipment.
                    Assert.Equal("127.0.0.1", GameClient.ReadString(Client.Receive(MessageHeaders.OUT_WORLD_IP)));
                    var Character = Assert.Single(ReadCharacterList(Client));
                    Assert.Equal(Name, Character.Name);
                    Assert.NotEmpty(Character.Items);
                }

                // Each refused login (wrong password, low authority, old version string, negative
                // world) must end with the server closing the socket within 5 seconds.
                using (GameClient Client = Login(Account, Password: "wrong"))
                    Assert.True(Client.Closes(5000));
                using (GameClient Client = Login(Banned))
                    Assert.True(Client.Closes(5000));
                using (GameClient Client = Login(Account, Version: "20010101"))
                    Assert.True(Client.Closes(5000));
                using (GameClient Client = Login(Account, World: -5))
                    Assert.True(Client.Closes(5000));
            }
        }

        [Fact]
        public void CharacterCreateChecksNameAndSlot()
        {
            using (TestAccount Account = new TestAccount(Program.DatabaseManager))
            using (GameClient Client = LoginAndList(Account))
            {
                string Name = TestAccount.NewName();
                Create(Client, Account, 0, Name);
                var Character = Assert.Single(ReadCharacterList(Client));
                Assert.Equal(Name, Character.Name);
                Assert.NotEmpty(Character.Items);

                // "Bad1" holds a digit, while NewName uses only letters; each bad request is
                // answered by OUT_ERROR with a code instead of a list.
                Create(Client, Account, 1, "Bad1");
                Assert.Equal(MessageHeaders.ERROR_INVALID_NAME, ReadError(Client));
                // Slot 0 already holds the first character, and Name is then reused in the free
                // slot 1 to reach the name check.
                Create(Client, Account, 0, TestAccount.NewName());
                Assert.Equal(MessageHeaders.ERROR_DUPLICATE_SLOT, ReadError(Client));
                Create(Client, Account, 1, Name);
                Assert.Equal(MessageHeaders.ERROR_CHARACTER_EXISTS, ReadError(Client));

                // Longer than the name column: the insert fails, and the client is still served.
                Create(Client, Account, 1, new string('A', 40));
                // Receive asserts the next packet's header, so getting OUT_PONG here also shows
                // that the failed create sent nothing before it.
                Client.Send(MessageHeaders.IN_PING, W => W.Write(7));
                Client.Receive(MessageHeaders.OUT_PONG);
            }
        }

        [Fact]
        public void CharacterDeleteRemovesOnlyOwnCharacters()
        {
            using (TestAccount Account = new TestAccount(Program.DatabaseManager))
            using (TestAccount Other = new TestAccount(Program.DatabaseManager))
            {
                int OtherID;
                using (GameClient Client = LoginAndList(Other))
                {
                    Create(Client, Other, 0, TestAccount.NewName());
                    // Other's character ID is kept for the later attempt to delete it over
                    // Account's connection.
                    OtherID = ReadCharacterList(Client)[0].ID;
                }

                using (GameClient Client = LoginAndList(Account))
                {
                    string Name = TestAccount.NewName();
                    Create(Client, Account, 0, Name);
                    int ID = ReadCharacterList(Client)[0].ID;

                    Delete(Client, Account, Name, ID);
                    Assert.Empty(ReadCharacterList(Client));
                    // Deleting a character must also remove its items.
                    Assert.Equal(0, Account.Count("SELECT id FROM item_tbl WHERE character_id=@id;", ID));

                    // Deleting another account's character, with an empty name, must close the
                    // connection and leave that character row in place.
                    Delete(Client, Account, "", OtherID);
                    Assert.True(Client.Closes(5000));
                    Assert.Equal(1, Account.Count("SELECT id FROM character_tbl WHERE id=@id;", OtherID));
                }
            }
        }

        [Fact]
        public void PingAndWorldTransferAreAnswered()
        {
            using (TestAccount Account = new TestAccount(Program.DatabaseManager))
            using (GameClient Client = LoginAndList(Account))
            {
                Client.Send(MessageHeaders.IN_PING, W => W.Write(7));
                // The pong echoes the Int32 7, then an Int64 of Unix milliseconds that must lie
                // between one minute before and one second after the test's clock.
                BinaryReader Pong = Client.Receive(MessageHeaders.OUT_PONG);
                Assert.Equal(7, Pong.ReadInt32());
                long Now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                Assert.InRange(Pong.ReadInt64(), Now - 60000, Now + 1000);
                // Cut 15 splits the 25-byte frame after the 13-byte header plus two data bytes, so
                // the server must join two receives into one ping.
                Client.Send(MessageHeaders.IN_PING, W => W.Write(7), Cut: 15);
                Client.Receive(MessageHeaders.OUT_PONG);

                Client.Send(MessageHeaders.IN_PING_UNKNOWN, W => W.Write(0));
                // IN_PING_UNKNOWN is answered with header 0x11 and at least 16 further bytes.
                Assert.Equal(16, Client.Receive(0x11).ReadBytes(16).Length);

                // A world transfer request carries only the username.
                Client.Send(MessageHeaders.IN_WORLD_TRANSFER, W => GameClient.String(W, Account.Username));
                Client.Receive(MessageHeaders.OUT_WORLD_TRANSFER);
            }
        }
    }
}
