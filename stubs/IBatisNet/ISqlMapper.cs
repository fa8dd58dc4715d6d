/*
 * STAND-IN for the iBATIS.NET DataMapper (no registry serves it here). The mapper surface that
 * BrivaNexDaoUtility and BrivaNexDomainServiceBase call: mapped statements by id, the thread's
 * local session, and the data source's connection string.
 */
using System.Collections;
using System.Collections.Generic;
using IBatisNet.Common;
using IBatisNet.DataMapper.MappedStatements;

namespace IBatisNet.DataMapper
{
    public interface ISqlMapper
    {
        /// <summary>
        /// The database the configuration names.
        /// </summary>
        DataSource DataSource { get; }

        /// <summary>
        /// The session this thread opened with OpenConnection, or null when it has none.
        /// </summary>
        SqlMapSession LocalSession { get; }

        /// <summary>
        /// Opens a session with an open connection and keeps it as this thread's LocalSession.
        /// </summary>
        SqlMapSession OpenConnection();

        /// <summary>
        /// Closes this thread's session and forgets it.
        /// </summary>
        void CloseConnection();

        IMappedStatement GetMappedStatement(string id);

        /// <summary>
        /// Runs the statement and returns the rowid of the row it inserted.
        /// </summary>
        object Insert(string statementName, object parameterObject);

        /// <summary>
        /// Runs the statement and returns the number of rows it changed.
        /// </summary>
        int Update(string statementName, object parameterObject);

        int Delete(string statementName, object parameterObject);

        /// <summary>
        /// Each row mapped to the statement's resultClass.
        /// </summary>
        IList QueryForList(string statementName, object parameterObject);

        IList<T> QueryForList<T>(string statementName, object parameterObject);

        /// <summary>
        /// Skips the first skipResults rows and maps at most maxResults of the rest.
        /// </summary>
        IList<T> QueryForList<T>(string statementName, object parameterObject, int skipResults, int maxResults);

        /// <summary>
        /// The first row mapped, or default(T) when there is none.
        /// </summary>
        T QueryForObject<T>(string statementName, object parameterObject);

        /// <summary>
        /// Each row mapped to V, keyed by the value of its keyProperty member.
        /// </summary>
        IDictionary<K, V> QueryForDictionary<K, V>(string statementName, object parameterObject, string keyProperty);
    }
}
