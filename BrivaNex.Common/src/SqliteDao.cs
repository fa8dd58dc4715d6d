/*
 * Binds SimpleDaoBase to System.Data.SQLite by returning SQLite connections and adapters, while
 * all opening, transaction and query logic stays in the base.
 */
using BrivaNex.Common;

using System;
using System.Data.Common;
using System.Data.SQLite;

namespace BrivaNex.Common
{
    public class SqliteDao : SimpleDaoBase
    {

        public SqliteDao(bool isAutoClose, bool isHaveTransaction, String conString)
            : base(isAutoClose, isHaveTransaction, conString)
        { }

        /// <summary>
        /// Auto-closes after each operation and starts no transaction.
        /// </summary>
        public SqliteDao(String conString) :
            this(true, false, conString)
        { }


        protected override DbConnection GetDbConnection()
        {
            return new SQLiteConnection();
        }

        protected override DbDataAdapter GetDbDataAdapter()
        {
            return new SQLiteDataAdapter();
        }
    }
}
