// Replacement for the outside library JoltEnvironment.Sql, which no package registry serves:
// only the members that the servers call, handing on to MySqlConnector.
using System;
using System.Data;
using System.Collections.Generic;
using MySqlConnector;

namespace JoltEnvironment.Sql
{
    public class SqlDatabaseClient : IDisposable
    {
        private MySqlConnection Connection;
        private Dictionary<string, object> Parameters = new Dictionary<string, object>();

        public SqlDatabaseClient(MySqlConnection Connection)
        {
            this.Connection = Connection;
        }

        /// <summary>
        /// Binds @Name for this and every later statement on this client.
        /// </summary>
        public void AddParameter(string Name, object Value)
        {
            this.Parameters[Name] = Value;
        }

        public void ExecuteQuery(string Sql)
        {
            this.CreateCommand(Sql).ExecuteNonQuery();
        }
        public void ExecuteUpdate(string Sql)
        {
            this.ExecuteQuery(Sql);
        }

        /// <returns>The first row, or null when there is none.</returns>
        public DataRow ReadDataRow(string Sql)
        {
            DataTable Table = this.ReadDataTable(Sql);
            return Table.Rows.Count > 0 ? Table.Rows[0] : null;
        }
        public DataTable ReadDataTable(string Sql)
        {
            DataTable Table = new DataTable();
            new MySqlDataAdapter(this.CreateCommand(Sql)).Fill(Table);
            return Table;
        }

        private MySqlCommand CreateCommand(string Sql)
        {
            MySqlCommand Command = new MySqlCommand(Sql, this.Connection);
            foreach (KeyValuePair<string, object> Parameter in this.Parameters)
            {
                Command.Parameters.AddWithValue("@" + Parameter.Key, Parameter.Value);
            }
            return Command;
        }

        public void Dispose()
        {
            this.Connection.Dispose();
        }
    }
}
