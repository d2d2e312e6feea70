/*
 * Looks up a world's row in server_tbl by its ID and copies the row's columns into a World value.
 */
using System;
using System.Data;
using System.Linq;
using JoltEnvironment.Sql;

namespace ClusterServer
{
    public static class ServerManager
    {
        /// <summary>
        /// Grabs a world from the database.
        /// </summary>
        /// <param name="WorldID">Database ID of the world.</param>
        /// <returns>World structure.</returns>
        public static World GetWorld(int WorldID)
        {
            DataRow WorldRow = null;
            using (SqlDatabaseClient DbClient = Program.DatabaseManager.GetClient())
            {
                DbClient.AddParameter("id", WorldID);
                // The client is disposed when the using block ends, so the row is read here and
                // mapped to a World afterwards.
                WorldRow = DbClient.ReadDataRow("SELECT * FROM server_tbl WHERE id=@id;");
            }
            // A missing row ends in an untyped Exception, and the casts below throw
            // InvalidCastException if a column is DBNull or has another type.
            if(WorldRow == null) throw new Exception();

            return new World
            {
                ParentID = (int)WorldRow["parent_id"],
                WorldID = WorldID,
                WorldName = (string)WorldRow["name"],
                WorldIP = (string)WorldRow["ip"],
                Enabled = (int)WorldRow["enabled"],
                OnlineLimit = (int)WorldRow["online_limit"]
            };
        }
    }
}
