/*
 * Builds one MySQL connection string from Configuration\Database.conf, with a default for each
 * missing key, and gives every GetClient call a SqlDatabaseClient on its own newly opened
 * connection.
 */
using MySqlConnector;
using JoltEnvironment.Sql;

namespace Shared
{
    public class DatabaseManager
    {
        private string ConnectionString;

        public DatabaseManager()
        {
            // The file is looked up under the program's own folder, not the working directory.
            Configuration Config = new Configuration(@"Configuration\Database.conf");
            // uint.Parse throws when Database.Port is not a non-negative whole number, so a bad
            // port stops construction.
            this.ConnectionString = new MySqlConnectionStringBuilder
            {
                Server   = Config.Get("Database.Host", "127.0.0.1"),
                Port     = uint.Parse(Config.Get("Database.Port", "3306")),
                UserID   = Config.Get("Database.Username", "game"),
                Password = Config.Get("Database.Password", "game"),
                Database = Config.Get("Database.Name", "game")
            }.ConnectionString;
        }

        /// <summary>
        /// Returns a client on a newly opened connection; dispose it to close the connection.
        /// </summary>
        public SqlDatabaseClient GetClient()
        {
            MySqlConnection Connection = new MySqlConnection(this.ConnectionString);
            Connection.Open();
            return new SqlDatabaseClient(Connection);
        }
    }
}
