/*
 * Wraps one iBATIS ISqlMapper and exposes it in three ways. First, thin pass-throughs for mapped
 * insert, update, delete and query. Second, helpers that turn a mapped statement into a plain
 * IDbCommand and run it into a scalar or a DataSet, copying output parameters back into a
 * Hashtable. Third, raw SQL helpers plus SqlBulkCopy on the mapper's local session connection. The
 * ADO.NET helpers share one rule: if the mapper has no local session, they open one and close it
 * afterwards; otherwise they reuse the caller's session and leave it open. Failures are rethrown
 * as an Exception that names the statement id or SQL and keeps the original as the inner
 * exception.
 */
using IBatisNet.DataMapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using IBatisNet.Common;
using IBatisNet.Common.Logging;
using IBatisNet.DataMapper.MappedStatements;
using IBatisNet.DataMapper.Scope;
using System.Data.SqlClient;
using BrivaNex.Utility;

namespace BrivaNex.Common
{
    public sealed class BrivaNexDaoUtility
    {
        /// <summary>
        /// The only state in the class, and every member reads it at call time, so replacing it
        /// with SetSqlMapper redirects all later calls, including those from services that reach it
        /// through GetSqlMapper.
        /// </summary>
        private ISqlMapper sqlMap;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="_sqlMap"></param>
        public BrivaNexDaoUtility(ISqlMapper _sqlMap)
        {
            this.sqlMap = _sqlMap;
            LogManager.GetLogger("aaa");
        }


        /// <summary>
        /// 运行时设置，服务层重新赋值Dao层
        /// </summary>
        /// <param name="_sqlMap"></param>
        public void SetSqlMapper(ISqlMapper _sqlMap)
        {
            this.sqlMap = _sqlMap;
        }
        /// <summary>
        /// 获取sql关系于IBatisNet.DataMapper,一般不推荐使用
        /// </summary>
        /// <returns></returns>
        public ISqlMapper GetSqlMapper()
        {
            return sqlMap;
        }




        /// <summary>
        /// 连接
        /// </summary>
        public string ConnectionString
        {
            get
            {
                // Read from the mapper's data source on every access, so it follows a mapper
                // swapped in with SetSqlMapper.
                return sqlMap.DataSource.ConnectionString;
            }
        }
        /// <summary>
        /// 弱类型插入
        /// </summary>
        /// <param name="statementName"></param>
        /// <param name="paramObj"></param>
        /// <returns></returns>
        public object InsertWeak(string statementName, object paramObj)
        {
            // The weak methods accept any statement name and any parameter object and return the
            // mapper's own result unchanged.
            return sqlMap.Insert(statementName, paramObj);
        }
        /// <summary>
        /// 弱类型更新
        /// </summary>
        /// <param name="statementName"></param>
        /// <param name="paramObj"></param>
        /// <returns></returns>
        public int UpdateWeak(string statementName, object paramObj)
        {
            return sqlMap.Update(statementName, paramObj);

        }

        /// <summary>
        /// 弱类型删除
        /// </summary>
        /// <param name="statementName"></param>
        /// <param name="paramObj"></param>
        /// <returns></returns>
        public int DeleteWeak(string statementName, object paramObj)
        {
            return sqlMap.Delete(statementName, paramObj);
        }


        /// <summary>
        /// 查询列表
        /// </summary>
        /// <param name="statementName"></param>
        /// <param name="paramObj"></param>
        /// <returns></returns>
        public IList QueryForList(string statementName, object paramObj)
        {
            // Returns an untyped list of mapped objects; the generic overload below maps each row
            // to U instead.
            return sqlMap.QueryForList(statementName, paramObj);
        }
        /// <summary>
        /// 查询列表2
        /// </summary>
        /// <typeparam name="U"></typeparam>
        /// <param name="statementName"></param>
        /// <param name="paramObj"></param>
        /// <returns></returns>
        public IList<U> QueryForList<U>(string statementName, object paramObj)
        {
            return sqlMap.QueryForList<U>(statementName, paramObj);
        }


        /// <summary>
        /// 查询列表  dictionary
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tag"></param>
        /// <param name="paramObject"></param>
        /// <param name="keyProperty">作为Key的字段</param>
        /// <returns></returns>
        public IDictionary<string, T> SelectForDictionary<T>(string tag, Object paramObject,string keyProperty)
        {
            // Each result object becomes a dictionary value keyed by its keyProperty member, and
            // the key is typed as string.
            return sqlMap.QueryForDictionary<string, T>(tag, paramObject, keyProperty);
        }

        /// <summary>
        /// 获取Sql语句
        /// </summary>
        /// <param name="statementName"></param>
        /// <param name="paramObject"></param>
        /// <returns></returns>
        public string GetSql(string tag, Object paramObject)
        {
            // Builds a request scope for this parameter object and returns the SQL text the mapper
            // prepared from it; nothing is executed.
            IBatisNet.DataMapper.Configuration.Statements.IStatement statement = sqlMap.GetMappedStatement(tag).Statement;
            IMappedStatement mappedStatement = sqlMap.GetMappedStatement(tag);
            RequestScope request = statement.Sql.GetRequestScope(mappedStatement, paramObject,sqlMap.LocalSession);
            return request.PreparedStatement.PreparedSql;
        }

        /// <summary>
        /// 获取DbCommand
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="paramObject"></param>
        /// <returns></returns>
        public IDbCommand GetDbCommand(string tag, object paramObject)
        {
            // Needs an open local session, because the new command and its parameters are created
            // from sqlMap.LocalSession; QueryScalar and GetDataSet make sure of this before
            // calling.
            IBatisNet.DataMapper.Configuration.Statements.IStatement stat = sqlMap.GetMappedStatement(tag).Statement;

            IMappedStatement mapStat = sqlMap.GetMappedStatement(tag);

            RequestScope request = stat.Sql.GetRequestScope(mapStat, paramObject, sqlMap.LocalSession);

            // Create fills request.IDbCommand with the statement's text and bound parameters,
            // which the steps below copy.
            mapStat.PreparedCommand.Create(request, sqlMap.LocalSession, stat, paramObject);

            // Copying onto a command created from the session gives the caller a command
            // independent of the request scope, with each parameter's direction, type, size,
            // precision, scale, source column and value kept, so output values can be read back
            // after execution.
            IDbCommand cmd = sqlMap.LocalSession.CreateCommand(CommandType.Text);
            cmd.CommandText = request.IDbCommand.CommandText;
            cmd.CommandType = request.IDbCommand.CommandType;

            IDbDataParameter para;
            foreach (IDbDataParameter parameter in request.IDbCommand.Parameters)
            {
                para = sqlMap.LocalSession.CreateDataParameter();
                para.Direction = parameter.Direction;
                para.DbType = parameter.DbType;
                para.Size = parameter.Size;
                para.Precision = parameter.Precision;
                para.Scale = parameter.Scale;
                para.SourceColumn = parameter.SourceColumn;
                para.SourceVersion = parameter.SourceVersion;
                para.ParameterName = parameter.ParameterName;
                para.Value = parameter.Value;

                cmd.Parameters.Add(para);

            }

            return cmd;

        }


        /// <summary>
        /// 得到结果集第一行第一列
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="paramObject"></param>
        /// <returns></returns>
        public object QueryScalar(string tag, object paramObject)
        {

            // Passing a null Hashtable means output parameters are not collected.
            return QueryScalar(tag, paramObject, null);
        }

        /// <summary>
        /// 得到结果集第一行第一列
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="paramObject"></param>
        /// <returns></returns>
        public object QueryScalar(string tag, object paramObject, Hashtable outValues)
        {

            // isNeedClose records whether this call created the session, so only a session opened
            // here is closed in finally, and a caller's session, such as one inside a transaction,
            // stays open.
            bool isNeedClose = false;
            if (sqlMap.LocalSession == null)
            {
                isNeedClose = true;
                sqlMap.OpenConnection();
            }

            // A session whose connection is closed is reopened here but is not closed again
            // afterwards.
            if (sqlMap.LocalSession.Connection.State == ConnectionState.Closed)
            {
                sqlMap.LocalSession.OpenConnection();
            }


            try
            {

                IDbCommand cmd = GetDbCommand(tag, paramObject);
                object ret = cmd.ExecuteScalar();

                if (outValues != null)
                {
                    GetParameterOutValues(cmd, outValues);
                }
                return ret;

            }
            catch (Exception ex)
            {
                // Wraps any failure with the statement id in the message and keeps the original as
                // the inner exception.
                throw new Exception("Can't QueryScalar, tag = " + tag, ex);
            }
            finally
            {
                if (isNeedClose)
                {
                    sqlMap.CloseConnection();
                }
            }

        }






        /// <summary>
        /// 得到结果数据集
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="paramObject"></param>
        /// <returns></returns>
        public DataSet GetDataSet(string tag, object paramObject)
        {
            // Defaults to a 30-second command timeout and does not collect output values.
            return GetDataSet(tag, paramObject, 30, null);
        }

        /// <summary>
        /// 得到结果数据集
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="paramObject"></param>
        /// <returns></returns>
        public DataSet GetDataSet(string tag, object paramObject, Hashtable outValues)
        {
            return GetDataSet(tag, paramObject, 30, outValues);
        }
        /// <summary>
        /// 得到结果数据集
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="paramObject"></param>
        /// <returns></returns>
        public DataSet GetDataSet(string tag, object paramObject, int timeOut, Hashtable outValues)
        {
            bool isNeedClose = false;

            DataSet ds = new DataSet();

            if (sqlMap.LocalSession == null)
            {
                isNeedClose = true;
                sqlMap.OpenConnection();
            }

            if (sqlMap.LocalSession.Connection.State == ConnectionState.Closed)
            {
                sqlMap.LocalSession.OpenConnection();
            }


            try
            {

                IDbCommand cmd = GetDbCommand(tag, paramObject);
                // CommandTimeout is in seconds, and by ADO.NET rules 0 means waiting without
                // limit.
                cmd.CommandTimeout = timeOut;

                // The adapter is created from the session so it matches the configured provider;
                // Fill puts each result set of the command into ds as its own table.
                IDbDataAdapter adapter = sqlMap.LocalSession.CreateDataAdapter(cmd);

                adapter.Fill(ds);

                if (outValues != null)
                {
                    // Output values are read only after Fill has consumed the results.
                    GetParameterOutValues(cmd, outValues);
                }

            }


            catch (Exception ex)
            {
                throw new Exception("Can't GetDataSet, tag = " + tag, ex);
            }
            finally
            {
                if (isNeedClose)
                {
                    sqlMap.CloseConnection();
                }
            }


            return ds;

        }
        /// <summary>
        /// 得到参数输出
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="outValues"></param>
        private void GetParameterOutValues(IDbCommand cmd, Hashtable outValues)
        {
            foreach (IDataParameter para in cmd.Parameters)
            {
                if (para.Direction == ParameterDirection.InputOutput ||
                    para.Direction == ParameterDirection.Output)
                {
                    // Drops the first character of the name, which is the provider prefix, so an
                    // output parameter named @total is stored under the key total.
                    outValues[para.ParameterName.Substring(1)] = para.Value;
                }

                if (para.Direction == ParameterDirection.ReturnValue)
                {
                    // A return value is stored under the fixed key ReturnValue, so an output
                    // parameter whose name after the prefix is also ReturnValue would share that
                    // key.
                    outValues["ReturnValue"] = para.Value;
                }
            }
        }

        /// <summary>
        /// 得到结果集
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="paramObject"></param>
        public DataTable GetDataTable(string tag, object paramObject)
        {
            DataSet ds = GetDataSet(tag, paramObject, null);
            // Only the first result set is returned; a statement that yields no result set leaves
            // Tables empty, and this index then throws.
            return ds.Tables[0];
        }

        /// <summary>
        /// 得到结果集
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="paramObject"></param>
        public DataTable GetDataTable(string tag, object paramObject, Hashtable outValues)
        {
            DataSet ds = GetDataSet(tag, paramObject, outValues);
            return ds.Tables[0];
        }
        /// <summary>
        /// 得到结果集
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="paramObject"></param>
        public DataTable GetDataTable(string tag, object paramObject, int timeOut, Hashtable outValues)
        {
            DataSet ds = GetDataSet(tag, paramObject, timeOut, outValues);
            return ds.Tables[0];
        }







        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public int ExecuteNonQuery(string sql)
        {
            // Raw SQL runs as CommandType.Text with no parameters and a 30-second default timeout.
            return ExecuteNonQuery(sql, 30);
        }
        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public int ExecuteNonQuery(string sql, int timeOut)
        {

            bool isNeedClose = false;
            if (sqlMap.LocalSession == null)
            {
                isNeedClose = true;
                // Follows the same session-ownership rule as QueryScalar: only a session opened
                // here is closed in finally.
                sqlMap.OpenConnection();
            }

            if (sqlMap.LocalSession.Connection.State == ConnectionState.Closed)
            {
                sqlMap.LocalSession.OpenConnection();
            }

            try
            {

                IDbCommand cmd = sqlMap.LocalSession.CreateCommand(CommandType.Text);
                cmd.CommandTimeout = timeOut;
                cmd.CommandText = sql;
                // Returns the affected row count reported by the provider.
                return cmd.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                throw new Exception("Can't ExecuteNonQuery, sql = " + sql, ex);
            }
            finally
            {
                if (isNeedClose)
                {
                    sqlMap.CloseConnection();
                }
            }

        }


        /// <summary>
        /// 得到结果集第一行第一列
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public object QueryScalar(string sql)
        {
            return QueryScalar(sql, 30);
        }

        /// <summary>
        /// 得到结果集第一行第一列
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public object QueryScalar(string sql, int timeOut)
        {

            bool isNeedClose = false;
            if (sqlMap.LocalSession == null)
            {
                isNeedClose = true;
                sqlMap.OpenConnection();
            }

            if (sqlMap.LocalSession.Connection.State == ConnectionState.Closed)
            {
                sqlMap.LocalSession.OpenConnection();
            }


            try
            {

                IDbCommand cmd = sqlMap.LocalSession.CreateCommand(CommandType.Text);
                cmd.CommandTimeout = timeOut;
                cmd.CommandText = sql;

                // Returns the first column of the first row, or null when the query returns no
                // rows.
                return cmd.ExecuteScalar();

            }
            catch (Exception ex)
            {
                throw new Exception("Can't ExecuteScalar, sql = " + sql, ex);
            }
            finally
            {
                if (isNeedClose)
                {
                    sqlMap.CloseConnection();
                }
            }

        }


        /// <summary>
        /// 得到结果集
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable Query(string sql)
        {

            bool isNeedClose = false;
            DataSet ds = new DataSet();

            if (sqlMap.LocalSession == null)
            {
                isNeedClose = true;
                sqlMap.OpenConnection();
            }

            if (sqlMap.LocalSession.Connection.State == ConnectionState.Closed)
            {
                sqlMap.LocalSession.OpenConnection();
            }


            try
            {

                IDbCommand cmd = sqlMap.LocalSession.CreateCommand(CommandType.Text);
                // Unlike the other raw SQL helpers, this one sets no timeout, so the provider's
                // default applies.
                cmd.CommandText = sql;

                IDbDataAdapter adapter = sqlMap.LocalSession.CreateDataAdapter(cmd);

                adapter.Fill(ds);

            }


            catch (Exception ex)
            {
                throw new Exception("Can't Query, sql = " + sql, ex);
            }
            finally
            {
                if (isNeedClose)
                {
                    sqlMap.CloseConnection();
                }
            }


            // Like GetDataTable, this returns only the first result set and throws if there is
            // none.
            return ds.Tables[0];

        }






        /// <summary>
        /// 批量操作 影响事务
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="dt"></param>
        public void BulkInsert(string tableName, DataTable dt)
        {
            //批量插入，使用事务提供参数上的通用性
            SqlBulkCopy bulk = new SqlBulkCopy(sqlMap.LocalSession.Connection as SqlConnection);
            // Uses the local session's connection, so a session must already be open and its
            // connection must be a SqlConnection, otherwise the cast gives null; unlike the
            // helpers above, this method opens no session itself.
            bulk.DestinationTableName = tableName;
            // With 120000 rows, the server receives batches of 50000, 50000 and 20000.
            bulk.BatchSize =  50000;  //一次批量的插入的数据量
            // The timeout, in seconds, applies to the whole copy.
            bulk.BulkCopyTimeout = 180;

            for (int i = 0; i < dt.Columns.Count; i++)
            {
                // Maps each DataTable column to the destination column of the same name, so the
                // column names must match the target table; destination columns that are not
                // mapped are left out of the copy.
                bulk.ColumnMappings.Add(dt.Columns[i].ColumnName, dt.Columns[i].ColumnName);    //映射字段名 DataTable列名 ,数据库对应的列名 
            }
            bulk.WriteToServer(dt);
        }
   
    }
}
