/*
 * Holds this world's identity, read from the configuration, and owns the PacketHandler that Client
 * uses for dispatch. Add publishes the world as a row of server_tbl and Remove deletes that row.
 * Program calls Add before listening starts and Remove at shutdown.
 */
using System.Net.Sockets;

using JoltEnvironment.Sql;

using Shared;

using WorldServer.Network;

namespace WorldServer
{
    public class WorldManager
    {
        public int ClusterID;
        public int ID;
        public string Name;
        public string IP;
        public int Enabled;
        public int PlayerLimit;

        public PacketHandler PacketHandler;

        public WorldManager()
        {
            // Each numeric setting goes through int.Parse, so a non-numeric value throws during
            // construction and Program exits with code 1.
            ClusterID = int.Parse(Program.Config.Get("World.Cluster", "1"));
            ID = int.Parse(Program.Config.Get("World.Id", "2"));
            Name = Program.Config.Get("World.Name", "Cluster");
            IP = Program.Config.Get("World.Ip", "127.0.0.1");
            Enabled = int.Parse(Program.Config.Get("World.Enabled", "1"));
            PlayerLimit = int.Parse(Program.Config.Get("World.PlayerLimit", "100"));

            PacketHandler = new PacketHandler();
        }

        public void Add()
        {
            using (SqlDatabaseClient Database = Program.DatabaseManager.GetClient())
            {
                Database.AddParameter("parent_id", ClusterID);
                Database.AddParameter("id", ID);
                Database.AddParameter("name", Name);
                Database.AddParameter("ip", IP);
                Database.AddParameter("enabled", Enabled);
                Database.AddParameter("online_limit", PlayerLimit);
                // Deleting first lets a restart with the same id replace its old row instead of
                // adding a second one.
                Database.ExecuteQuery("DELETE FROM server_tbl WHERE id=@id;");
                // VALUES is positional, so server_tbl's columns must be parent_id, id, name, ip,
                // enabled and online_limit, in that order.
                Database.ExecuteQuery("INSERT INTO server_tbl VALUES(@parent_id, @id, @name, @ip, @enabled, @online_limit);");
            }
        }

        public void Remove()
        {
            using (SqlDatabaseClient Database = Program.DatabaseManager.GetClient())
            {
                Database.AddParameter("id", ID);
                Database.ExecuteQuery("DELETE FROM server_tbl WHERE id=@id;");
            }
        }
    }
}
