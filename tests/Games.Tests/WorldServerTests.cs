/*
 * Starts a WorldServer in-process on port 15400 once for the class and checks its server_tbl row,
 * player spawning and packet dispatch. Spawn requests are built with GameClient, sometimes split
 * across two sends or cut short, and every refused request must end with the server closing the
 * socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Shared;
using WorldServer;
using JoltEnvironment.Sql;
using Xunit;

namespace Games.Tests
{
    /// <summary>
    /// Joins WorldServer as Program.Main does, leaving out only the key wait.
    /// </summary>
    public class WorldServerFixture : IDisposable
    {
        public WorldServerFixture()
        {
            Program.Logger = new LogHandler(Program.Module);
            Program.Config = new Configuration("Configuration\\WorldServer.conf");
            Program.SessionManager = new SessionManager();
            Program.DatabaseManager = new DatabaseManager();
            Program.ClientManager = new ClientManager();
            // Each GameClient in PlayerSpawnChecksTheAccount connects to this port.
            Program.Network = new NetworkHandler("Any", 15400, Program.ClientManager.HandleConnection);
            Program.WorldManager = new WorldManager();
            // Add runs before Network.Start, so the world is registered before the port opens.
            Program.WorldManager.Add();
            Program.Network.Start();
        }

        public void Dispose()
        {
            Program.WorldManager.Remove();
            Program.Network.Stop();
        }
    }

    public class WorldServerTests : IClassFixture<WorldServerFixture>
    {
        private static void Spawn(GameClient Client, string Name, string Username, string Password, int Cut = 0)
        {
            Client.Send(MessageHeaders.IN_SPAWN_PLAYER, W =>
            {
                // The 13 header bytes, the -1 and message id (8 bytes) and these 52 zero bytes
                // place the name at offset 73.
                W.Write(new byte[52]); // Up to offset 73 of the packet
                GameClient.String(W, Name);
                GameClient.String(W, Username);
                GameClient.String(W, Password);
                W.Write(0);
            }, Cut);
        }

        [Fact]
        public void RegistrationAddsAndRemovesTheWorldRow()
        {
            WorldManager Manager = Program.WorldManager;
            Manager.Remove();
            // After Remove, looking up the world by its ID must throw.
            Assert.ThrowsAny<Exception>(() => ServerManager.GetWorld(Manager.ID));

            Manager.Add();
            World Row = ServerManager.GetWorld(Manager.ID);
            // The stored row must carry the manager's cluster ID as its parent, along with the
            // manager's IP and player limit.
            Assert.Equal(Manager.ClusterID, Row.ParentID);
            Assert.Equal(Manager.IP, Row.WorldIP);
            Assert.Equal(Manager.PlayerLimit, Row.OnlineLimit);
        }

        [Fact]
        public void PlayerSpawnChecksTheAccount()
        {
            using (TestAccount Account = new TestAccount(Program.DatabaseManager))
            {
                string Name = TestAccount.NewName();
                using (SqlDatabaseClient DbClient = Program.DatabaseManager.GetClient())
                {
                    DbClient.AddParameter("account_id", Account.ID);
                    DbClient.AddParameter("name", Name);
                    // The character is inserted straight into character_tbl, without going through
                    // the cluster server.
                    DbClient.ExecuteUpdate("INSERT INTO character_tbl(account_id, name) VALUES(@account_id, @name);");
                }

                using (GameClient Client = new GameClient(15400))
                {
                    Spawn(Client, Name, Account.Username, Account.Password);
                    // A valid spawn keeps the connection open for a full second; the same name
                    // with a wrong password must close it.
                    Assert.False(Client.Closes(1000));
                    Spawn(Client, Name, Account.Username, "wrong");
                    Assert.True(Client.Closes(5000));
                }
                using (GameClient Client = new GameClient(15400))
                {
                    // Cut 40 falls inside the zero bytes, before the name at 73, so every spawn
                    // field arrives in the second receive.
                    Spawn(Client, Name, Account.Username, "wrong", Cut: 40);
                    Assert.True(Client.Closes(5000));
                }
                using (GameClient Client = new GameClient(15400))
                {
                    // Twenty zero bytes end before the name, username and password strings that a
                    // spawn needs.
                    Client.Send(MessageHeaders.IN_SPAWN_PLAYER, W => W.Write(new byte[20]));
                    Assert.True(Client.Closes(5000));
                }
                using (GameClient Client = new GameClient(15400))
                {
                    // Four data bytes hold only the -1 and no message id.
                    Client.Socket.Send(GameClient.Frame(Client.SessionKey, new byte[4]));
                    Assert.True(Client.Closes(5000));
                }
            }
        }

        [Fact]
        public async Task PacketHandlerDispatchesOnlyRegisteredHeaders()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            // GameClient's constructor blocks until it reads a packet with header 0x00, so it runs
            // on another task while this thread accepts the socket and builds the Client.
            Task<GameClient> Peer = Task.Run(() => new GameClient(((IPEndPoint)Listener.LocalEndpoint).Port));
            Client Client = new Client(Listener.AcceptSocket());
            // One accepted socket is all this test needs, so the listener stops at once.
            Listener.Stop();

            using (GameClient Game = await Peer)
            {
                DataPacket Packet = new DataPacket(new byte[20]);
                // An unregistered header must return false; IN_SPAWN_PLAYER must be handled and
                // return true, after which the peer must see its connection closed.
                Assert.False(Program.WorldManager.PacketHandler.HandleDataPacket(Client, Packet, 0x1234));
                Assert.True(Program.WorldManager.PacketHandler.HandleDataPacket(Client, Packet, MessageHeaders.IN_SPAWN_PLAYER));
                Assert.True(Game.Closes(5000));
            }
        }
    }
}
