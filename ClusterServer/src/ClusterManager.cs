/*
 * Loads this cluster node's identity from configuration and registers or unregisters it as a row
 * in server_tbl, keyed by ID.
 */
using System;

namespace ClusterServer
{
    public class ClusterManager
    {
        public int ID;
        public string Name;
        public string IP;
        public int Enabled;

        public ClusterManager()
        {
            // Int32.Parse throws FormatException when the configured value is not an integer.
            ID      = Int32.Parse(Program.Config.Get("Cluster.Id",      "1"));
            Name    = Program.Config.Get("Cluster.Name",    "Cluster");
            IP      = Program.Config.Get("Cluster.Ip",      "127.0.0.1");
            Enabled = Int32.Parse(Program.Config.Get("Cluster.Enabled", "1"));
        }

        public void Add()
        {
            using (JoltEnvironment.Sql.SqlDatabaseClient DbClient = Program.DatabaseManager.GetClient())
            {
                DbClient.AddParameter("id", this.ID);
                DbClient.AddParameter("name", this.Name);
                DbClient.AddParameter("ip", this.IP);
                DbClient.AddParameter("enabled", this.Enabled);

                // Deleting first makes Add repeatable: a second call with the same ID replaces the
                // row instead of duplicating it, and both queries share the parameters added
                // above.
                DbClient.ExecuteQuery("DELETE FROM server_tbl WHERE id=@id;");
                // The values are positional, so they must match server_tbl's column order.
                DbClient.ExecuteQuery("INSERT INTO server_tbl VALUES(-1, @id, @name, @ip, @enabled, 0);");
            }
        }
        public void Remove()
        {
            using (JoltEnvironment.Sql.SqlDatabaseClient DbClient = Program.DatabaseManager.GetClient())
            {
                DbClient.AddParameter("id", this.ID);
                DbClient.ExecuteQuery("DELETE FROM server_tbl WHERE id=@id;");
            }
        }
    }
}
