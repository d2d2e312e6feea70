/*
 * World mirrors one row of server_tbl, and ServerManager.GetWorld loads that row by id into it.
 * The casts require an exact type match: integer columns must come back as Int32 and text columns
 * as string, or an InvalidCastException follows.
 */
using System;
using System.Data;
using System.Net.Sockets;

using Shared;

using JoltEnvironment.Sql;

namespace WorldServer
{
    /* This data structure is given clusters when requested. */
    public struct World
    {
        public int ParentID;
        public int WorldID;
        public string WorldName;
        public string WorldIP;
        public int Enabled;
        public int OnlineLimit;
    }

    public static class ServerManager
    {
        public static World GetWorld(int WorldID)
        {
            DataRow WorldRow = null;
            using (SqlDatabaseClient Database = Program.DatabaseManager.GetClient())
            {
                Database.AddParameter("id", WorldID);
                WorldRow = Database.ReadDataRow("SELECT * FROM server_tbl WHERE id=@id;");
            }

            // An id with no row ends in an exception that carries no message.
            if (WorldRow == null)
                throw new Exception();

            /* fill up our structure. */
            return new World
            {
                ParentID = (Int32)WorldRow["parent_id"],
                WorldID = WorldID,
                WorldName = (string)WorldRow["name"],
                WorldIP = (string)WorldRow["ip"],
                Enabled = (Int32)WorldRow["enabled"],
                OnlineLimit = (Int32)WorldRow["online_limit"]
            };
        }
    }
}
