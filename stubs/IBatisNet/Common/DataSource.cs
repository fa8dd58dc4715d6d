/*
 * STAND-IN for the iBATIS.NET DataMapper (no registry serves it here). The database that
 * sqlmap.config names.
 */
namespace IBatisNet.Common
{
    public sealed class DataSource
    {
        internal DataSource(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// As written in sqlmap.config; System.Data.SQLite expands |DataDirectory| to the
        /// application's folder.
        /// </summary>
        public string ConnectionString { get; private set; }
    }
}
