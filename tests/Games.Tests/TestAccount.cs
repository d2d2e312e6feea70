/*
 * Inserts an account with a random username into account_tbl and reads back its id. Count runs a
 * query with @id bound, and Dispose deletes the account's items, then its characters, then the
 * account row. Each method opens and disposes its own database connection.
 */
using System;
using System.Data;
using System.Linq;
using Shared;
using JoltEnvironment.Sql;

namespace Games.Tests
{
    /// <summary>
    /// An account of the test's own; disposing it deletes the account, its characters and items.
    /// </summary>
    public class TestAccount : IDisposable
    {
        /// <summary>
        /// "t" plus the first 15 of a new GUID's 32 hex digits gives a 16-character username.
        /// </summary>
        public string Username = "t" + Guid.NewGuid().ToString("N").Substring(0, 15);
        public string Password = "secret";
        public int ID;
        private DatabaseManager Database;

        public TestAccount(DatabaseManager Database, int Authority = 100)
        {
            this.Database = Database;
            using (SqlDatabaseClient DbClient = Database.GetClient())
            {
                DbClient.AddParameter("username", this.Username);
                DbClient.AddParameter("password", this.Password);
                DbClient.AddParameter("authority", Authority);
                DbClient.ExecuteUpdate("INSERT INTO account_tbl(username, password, authority) VALUES(@username, @password, @authority);");
                // The id is looked up by the username just inserted, so that username must not
                // belong to any other account.
                this.ID = (int)DbClient.ReadDataRow("SELECT id FROM account_tbl WHERE username=@username;")["id"];
            }
        }

        /// <summary>
        /// A character name of letters only that no other test takes.
        /// </summary>
        public static string NewName()
        {
            // Twelve letters drawn from a to z give 26^12 possible names, so two tests rarely pick
            // the same one.
            return new string(Enumerable.Range(0, 12).Select(I => (char)('a' + Random.Shared.Next(26))).ToArray());
        }

        public int Count(string Sql, int Id)
        {
            using (SqlDatabaseClient DbClient = this.Database.GetClient())
            {
                DbClient.AddParameter("id", Id);
                return DbClient.ReadDataTable(Sql).Rows.Count;
            }
        }

        public void Dispose()
        {
            using (SqlDatabaseClient DbClient = this.Database.GetClient())
            {
                DbClient.AddParameter("id", this.ID);
                // Items are found through character_tbl, so they have to be deleted while the
                // character rows still exist.
                DbClient.ExecuteUpdate("DELETE FROM item_tbl WHERE character_id IN (SELECT id FROM character_tbl WHERE account_id=@id);");
                DbClient.ExecuteUpdate("DELETE FROM character_tbl WHERE account_id=@id;");
                DbClient.ExecuteUpdate("DELETE FROM account_tbl WHERE id=@id;");
            }
        }
    }
}
