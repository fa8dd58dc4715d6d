/*
 * STAND-IN for the iBATIS.NET DataMapper (no registry serves it here). One connection to the
 * configured SQLite database, and the provider's commands, parameters and adapters made for it.
 */
using System.Data;
using System.Data.SQLite;
using IBatisNet.Common;

namespace IBatisNet.DataMapper
{
    public sealed class SqlMapSession
    {
        internal SqlMapSession(DataSource dataSource)
        {
            Connection = new SQLiteConnection(dataSource.ConnectionString);
        }

        public IDbConnection Connection { get; private set; }

        /// <summary>
        /// Opens the connection when it is not open yet.
        /// </summary>
        public void OpenConnection()
        {
            if (Connection.State != ConnectionState.Open)
            {
                Connection.Open();
            }
        }

        public IDbCommand CreateCommand(CommandType commandType)
        {
            IDbCommand command = Connection.CreateCommand();
            command.CommandType = commandType;
            return command;
        }

        public IDbDataParameter CreateDataParameter()
        {
            return new SQLiteParameter();
        }

        public IDbDataAdapter CreateDataAdapter(IDbCommand command)
        {
            return new SQLiteDataAdapter((SQLiteCommand)command);
        }

        internal void CloseConnection()
        {
            Connection.Dispose();
        }
    }
}
