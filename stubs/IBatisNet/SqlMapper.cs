/*
 * STAND-IN for the iBATIS.NET DataMapper (no registry serves it here). Runs the statements of the
 * configured sqlMap files through System.Data.SQLite. A call made while the thread has a local
 * session runs on that session's connection; otherwise it opens a connection of its own and
 * closes it afterwards. Rows map to the statement's resultClass: a scalar class takes the first
 * column, any other class gets each column in the writable property of the same name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Reflection;
using System.Threading;
using IBatisNet.Common;
using IBatisNet.DataMapper.MappedStatements;

namespace IBatisNet.DataMapper
{
    /// <summary>
    /// Insert returns SQLite's last inserted rowid for every insert statement, whereas iBATIS.NET
    /// returns a generated key only when the statement has a selectKey element, and null without
    /// one.
    /// </summary>
    internal sealed class SqlMapper : ISqlMapper
    {
        private readonly IDictionary<string, MappedStatement> statements;
        private readonly ThreadLocal<SqlMapSession> localSession = new ThreadLocal<SqlMapSession>();

        public SqlMapper(DataSource dataSource, IDictionary<string, MappedStatement> statements)
        {
            DataSource = dataSource;
            this.statements = statements;
        }

        public DataSource DataSource { get; private set; }

        public SqlMapSession LocalSession
        {
            get { return localSession.Value; }
        }

        public SqlMapSession OpenConnection()
        {
            if (localSession.Value != null)
            {
                throw new InvalidOperationException("This thread already has an open session.");
            }
            SqlMapSession session = new SqlMapSession(DataSource);
            session.OpenConnection();
            localSession.Value = session;
            return session;
        }

        public void CloseConnection()
        {
            SqlMapSession session = localSession.Value;
            localSession.Value = null;
            if (session != null)
            {
                session.CloseConnection();
            }
        }

        public IMappedStatement GetMappedStatement(string id)
        {
            return Find(id);
        }

        public object Insert(string statementName, object parameterObject)
        {
            return Run(statementName, parameterObject, (statement, command) =>
            {
                command.ExecuteNonQuery();
                return (object)((SQLiteConnection)command.Connection).LastInsertRowId;
            });
        }

        public int Update(string statementName, object parameterObject)
        {
            return Run(statementName, parameterObject, (statement, command) => command.ExecuteNonQuery());
        }

        public int Delete(string statementName, object parameterObject)
        {
            return Run(statementName, parameterObject, (statement, command) => command.ExecuteNonQuery());
        }

        public IList QueryForList(string statementName, object parameterObject)
        {
            return new ArrayList(Query(statementName, parameterObject, 0, int.MaxValue));
        }

        public IList<T> QueryForList<T>(string statementName, object parameterObject)
        {
            return QueryForList<T>(statementName, parameterObject, 0, int.MaxValue);
        }

        public IList<T> QueryForList<T>(string statementName, object parameterObject, int skipResults, int maxResults)
        {
            return Query(statementName, parameterObject, skipResults, maxResults).ConvertAll(row => (T)row);
        }

        public T QueryForObject<T>(string statementName, object parameterObject)
        {
            List<object> rows = Query(statementName, parameterObject, 0, 1);
            return rows.Count == 0 ? default(T) : (T)rows[0];
        }

        public IDictionary<K, V> QueryForDictionary<K, V>(string statementName, object parameterObject, string keyProperty)
        {
            MappedStatement statement = Find(statementName);
            Dictionary<K, V> result = new Dictionary<K, V>();
            foreach (object row in Query(statementName, parameterObject, 0, int.MaxValue))
            {
                result.Add((K)To(statement.ValueOf(row, keyProperty), typeof(K)), (V)row);
            }
            return result;
        }

        private MappedStatement Find(string id)
        {
            MappedStatement statement;
            if (!statements.TryGetValue(id, out statement))
            {
                throw new ArgumentException("No statement named " + id + " in the configured sqlMap files.");
            }
            return statement;
        }

        private List<object> Query(string statementName, object parameterObject, int skipResults, int maxResults)
        {
            return Run(statementName, parameterObject, (statement, command) =>
            {
                List<object> rows = new List<object>();
                using (IDataReader reader = command.ExecuteReader())
                {
                    for (int skipped = 0; skipped < skipResults && reader.Read(); skipped++)
                    {
                    }
                    while (rows.Count < maxResults && reader.Read())
                    {
                        rows.Add(MapRow(reader, statement.ResultClass));
                    }
                }
                return rows;
            });
        }

        private TResult Run<TResult>(string statementName, object parameterObject, Func<MappedStatement, IDbCommand, TResult> work)
        {
            MappedStatement statement = Find(statementName);
            SqlMapSession session = LocalSession;
            bool ownSession = session == null;
            if (ownSession)
            {
                session = new SqlMapSession(DataSource);
            }
            try
            {
                session.OpenConnection();
                Scope.RequestScope request = statement.GetRequestScope(statement, parameterObject, session);
                statement.Create(request, session, statement, parameterObject);
                using (IDbCommand command = request.IDbCommand)
                {
                    return work(statement, command);
                }
            }
            finally
            {
                if (ownSession)
                {
                    session.CloseConnection();
                }
            }
        }

        private static object MapRow(IDataRecord record, Type resultClass)
        {
            if (resultClass == null)
            {
                throw new InvalidOperationException("A statement that returns rows needs a resultClass.");
            }
            if (IsScalar(resultClass))
            {
                return To(record.GetValue(0), resultClass);
            }
            object result = Activator.CreateInstance(resultClass);
            for (int i = 0; i < record.FieldCount; i++)
            {
                PropertyInfo property = resultClass.GetProperty(record.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null && property.CanWrite && !record.IsDBNull(i))
                {
                    property.SetValue(result, To(record.GetValue(i), property.PropertyType), null);
                }
            }
            return result;
        }

        private static bool IsScalar(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
        }

        /// <summary>
        /// SQLite gives long, double, string or byte[]; this converts to the member's type, and a
        /// NULL to null or the type's default.
        /// </summary>
        private static object To(object value, Type type)
        {
            if (value == null || value == DBNull.Value)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            return target.IsInstanceOfType(value) ? value : Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
