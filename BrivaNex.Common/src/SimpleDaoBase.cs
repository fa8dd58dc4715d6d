/*
 * Runs raw SQL through one connection and one reusable command that are independent of any
 * particular provider; subclasses supply the concrete connection and data adapter. The constructor
 * opens the connection at once and, if asked, starts a transaction and attaches it to the command.
 * Each query or execute method sets the shared command's text, runs it, and then calls
 * AutoCloseCon in a finally block; GetDataReader instead leaves the closing to the reader it returns.
 * When auto-close is on, that call commits any pending transaction (a failed batch rolls it back
 * first) and disposes the connection, command and adapter. Parameters added through
 * AddParameter stay on the shared command until cleared, so they apply to every later statement.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;

namespace BrivaNex.Common
{
    public abstract class SimpleDaoBase : IDisposable
    {
        DbConnection mCon;
        DbDataAdapter mAdapter;
        DbCommand mCom;
        DbTransaction mTran;

        private bool mIsHaveTransaction;//用于标志，是否有事物
        /// <summary>
        /// When true, each operation ends by committing and closing, which leaves the instance
        /// usable for a single operation.
        /// </summary>
        private bool mIsAutoClose;
        /// <summary>
        /// Both constructors overwrite this initial value with their conString argument before the
        /// connection opens.
        /// </summary>
        private String mConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=Qiyeshuju.mdb;Persist Security Info=False";//默认的数据库连接字符串

        #region 构造函数
        public SimpleDaoBase(bool isAutoClose, bool isHaveTransaction, String conString)
        {
            this.mIsHaveTransaction = isHaveTransaction;
            this.mIsAutoClose = isAutoClose;
            this.mConnectionString = conString;

            // OpenCon calls the subclass's GetDbConnection before the subclass constructor body
            // has run, so overrides must not depend on subclass fields.
            OpenCon();
            this.mCom = this.mCon.CreateCommand();
            this.mCom.Connection = mCon;

            if (this.mIsHaveTransaction)
            {
                // The transaction is begun on the already open connection and attached to the
                // shared command, so every statement run through mCom joins it.
                this.mTran = this.mCon.BeginTransaction();
                this.mCom.Transaction = this.mTran;
            }
        }

        /// <summary>
        /// Defaults to auto-close without a transaction.
        /// </summary>
        public SimpleDaoBase(String conString)
            : this(true, false, conString)
        { }
        #endregion

        #region 属性
        /// <summary>
        /// 是否有事物
        /// </summary>
        public bool IsHaveTransaction
        {
            get { return mIsHaveTransaction; }
            // Read only in the constructor, so changing it afterwards neither begins nor ends a
            // transaction.
            set { mIsHaveTransaction = value; }
        }
        /// <summary>
        /// 是否自动提交，并关闭数据库
        /// </summary>
        public bool IsAutoClose
        {
            get { return mIsAutoClose; }
            // Can be switched off after construction to keep the connection open across several
            // calls; the caller must then finish with CommitTranAndCloseCon or CloseCon.
            set { mIsAutoClose = value; }
        }
        /// <summary>
        /// 该对象要连接的数据库字符串
        /// </summary>
        public String ConnectionDBString
        {
            get { return mConnectionString; }
            // Used only by OpenCon, so changing it does not affect a connection that is already
            // open.
            set { mConnectionString = value; }
        }
        /// <summary>
        /// Database连接对象
        /// </summary>
        public DbConnection Con
        {
            set { mCon = value; }
            get { return mCon; }
        }
        /// <summary>
        /// Database负责的命令
        /// </summary>
        public DbCommand Com
        {
            set { mCom = value; }
            get { return mCom; }
        }
        #endregion

        #region 执行SQL
        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="sqlList">传入的SQL数组</param>
        public void ExecuteSql(ArrayList sqlList)
        {
            string sql = "";

            try
            {
                //执行传入的sql数组
                for (int i = 0; i < sqlList.Count; i++)
                {
                    // Each item is converted with ToString and run in list order on the same
                    // command; an empty list runs nothing but still triggers auto-close.
                    sql = sqlList[i].ToString();
                    WriteSqlLog(sql);
                    mCom.CommandText = sql;
                    mCom.ExecuteNonQuery();						//执行SQL
                }
            }
            catch
            {
                // With auto-close on, a failed statement rolls back the pending transaction, so
                // the statements that had already succeeded are not stored.
                if (mIsAutoClose)
                    RollbackTranAndClose();
                throw;
            }
            finally
            {
                AutoCloseCon();
            }
        }
        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="Sql">传入的SQL语句</param>
        public void ExecuteSql(string Sql)
        {
            WriteSqlLog(Sql);
            mCom.CommandText = Sql;

            try { mCom.ExecuteNonQuery(); }
            finally { AutoCloseCon(); }
        }
        /// <summary>
        /// 返回SqlDataReader
        /// </summary>
        /// <param name="Sql">传入的SQL语句</param>
        /// <returns></returns>
        public DbDataReader GetDataReader(string Sql)
        {
            WriteSqlLog(Sql);
            // Recreates the command when it is missing, as after CloseCon, but this works only
            // once a connection has been set again through Con or OpenCon.
            if (this.mCom == null)
            {
                mCom = mCon.CreateCommand();
                mCom.Connection = mCon;
            }
            mCom.CommandText = Sql;

            // With auto-close on, the reader closes the connection when the caller closes it, so
            // it stays readable until then.
            try { return mCom.ExecuteReader(mIsAutoClose ? CommandBehavior.CloseConnection : CommandBehavior.Default); }
            catch { AutoCloseCon(); throw; }

        }
        #endregion

        /// <summary>
        /// 返回传入SQL结果集第一条记录的第一个字段的值
        /// </summary>
        /// <param name="Sql">传入的SQL语句</param>
        /// <returns></returns>
        public double GetDoubleValue(string Sql)
        {
            Object result;
            result = GetObjectValue(Sql);

            // No row gives null and a SQL NULL gives DBNull, and both map to 0; otherwise the
            // value's text is parsed, so 12.5 yields 12.5 and non-numeric text throws
            // FormatException.
            if (result == null || result == DBNull.Value)
                return 0;
            else
                return double.Parse(result.ToString());
        }
        /// <summary>
        /// 返回传入SQL结果集第一条记录的第一个字段的值
        /// </summary>
        /// <param name="Sql">传入的SQL语句</param>
        /// <returns></returns>
        public float GetFloatValue(string Sql)
        {
            object obj = GetObjectValue(Sql);

            if (obj == null || obj == DBNull.Value)
                return 0;
            else
                return float.Parse(obj.ToString());
        }
        /// <summary>
        /// 返回传入SQL结果集第一条记录的第一个字段的值
        /// </summary>
        /// <param name="Sql">传入的SQL语句</param>
        /// <returns></returns>
        public int GetIntValue(string Sql)
        {
            object obj = GetObjectValue(Sql);
            // An integer column parses directly, but a decimal such as 3.5 produces text that
            // int.Parse rejects with FormatException.
            if (obj == null || obj == DBNull.Value)
                return 0;
            else
                return int.Parse(obj.ToString());
        }
        /// <summary>
        /// 返回传入SQL结果集第一条记录的第一个字段的值
        /// </summary>
        /// <param name="Sql">传入的SQL语句</param>
        /// <returns></returns>
        public object GetObjectValue(string Sql)
        {
            try
            {
                WriteSqlLog(Sql);

                mCom.CommandText = Sql;						//赋SQL语句给mCom的CommandText
                // ExecuteScalar returns the first column of the first row, or null when there are
                // no rows; all the typed getters go through here and so also trigger auto-close.
                return mCom.ExecuteScalar();					//返回结果集的第一行第一列
            }
            finally { AutoCloseCon(); }
        }
        /// <summary>
        /// 返回传入SQL结果集第一条记录的第一个字段的值
        /// </summary>
        /// <param name="Sql">传入的SQL语句</param>
        /// <returns></returns>
        public string GetValue(string Sql)
        {
            object result;
            result = GetObjectValue(Sql);

            // Returns null rather than an empty string, both for no row and for SQL NULL.
            if (result == null || result == DBNull.Value)
                return null;
            else
                return result.ToString();
        }
        /// <summary>
        /// 返回DateSet
        /// </summary>
        /// <param name="Sql">传入的SQL语句</param>
        /// <returns></returns>
        public DataSet GetDataSet(string Sql)
        {

            DataSet mDataSet = new DataSet();
            WriteSqlLog(Sql);

            mCom.CommandText = Sql;
            //创建SQL的DataAdapter
            if (this.mAdapter == null)
                mAdapter = this.GetDbDataAdapter();

            try
            {
                // The adapter is created once and reused, and each call points its SelectCommand
                // at the shared command, so parameters left on mCom also apply here.
                this.mAdapter.SelectCommand = mCom;
                this.mAdapter.Fill(mDataSet);
                return mDataSet;
            }
            finally { AutoCloseCon(); }
        }

        /// <summary>
        /// 获取DataTable
        /// </summary>
        /// <param name="Sql">Sql语句</param>
        /// <returns></returns>
        public DataTable GetDataTable(string Sql)
        {
            DataTable mDataTable = new DataTable();

            WriteSqlLog(Sql);

            mCom.CommandText = Sql;
            //创建SQL的DataAdapter
            if (this.mAdapter == null)
                this.mAdapter = GetDbDataAdapter();

            try
            {
                this.mAdapter.SelectCommand = mCom;
                // Filling a fresh DataTable takes only the first result set.
                this.mAdapter.Fill(mDataTable);
                return mDataTable;
            }
            finally { AutoCloseCon(); }
        }

        /// <summary>
        /// 清除所有的参数
        /// </summary>
        public void ClearAllParameter()
        {
            // Parameters persist on the shared command between calls, so clear them before a
            // statement that needs different ones.
            this.Com.Parameters.Clear();
        }
        /// <summary>
        /// 获取DataTable
        /// </summary>
        /// <param name="Sql">Sql语句</param>
        /// <param name="paras">配置的参数</param>
        /// <returns></returns>
        private DataTable GetDataTable(string Sql, DbParameterCollection paras)
        {
            DataTable mDataTable = new DataTable();

            WriteSqlLog(Sql);

            mCom.CommandText = Sql;
            //创建SQL的DataAdapter
            if (this.mAdapter == null)
                this.mAdapter = GetDbDataAdapter();

            try
            {
                this.mAdapter.SelectCommand = mCom;
                this.mAdapter.Fill(mDataTable);
                return mDataTable;
            }
            finally { AutoCloseCon(); }
        }
        /// <summary>
        /// 获取行中第一条数据
        /// </summary>
        /// <param name="Sql"></param>
        /// <returns></returns>
        public DataRow GetDataFirstRow(string Sql)
        {
            DataTable dt = GetDataTable(Sql);
            // Returns null when the query yields no rows instead of throwing.
            if (dt != null && dt.Rows.Count > 0)
                return dt.Rows[0];
            return null;
        }
        /// <summary>
        /// 获取DataSet并重定义表名
        /// </summary>
        /// <param name="Sql">传入的SQL语句</param>
        /// <param name="TableName">表名Sql</param>
        /// <param name="dataSet">dataSet对象</param>
        /// <returns></returns>
        public void GetDataSet(string Sql, string TableName, DataSet dataSet)
        {
            WriteSqlLog(Sql);

            mCom.CommandText = Sql;
            //创建SQL的DataAdapter
            if (this.mAdapter == null)
                this.mAdapter = GetDbDataAdapter();

            try
            {
                this.mAdapter.SelectCommand = mCom;
                // Rows go into the table named TableName inside the caller's DataSet; if that
                // table already exists, Fill adds the rows to it.
                this.mAdapter.Fill(dataSet, TableName);
            }
            finally { AutoCloseCon(); }
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public void CloseCon()
        {
            // Closes before disposing and nulls each field, so calling CloseCon again does nothing
            // further; afterwards the instance has no connection or command until they are set
            // again.
            if (mCon != null && mCon.State == ConnectionState.Open)
                mCon.Close();

            if (mCom != null)
            {
                mCom.Dispose();
                mCom = null;
            }
            if (mAdapter != null)
            {
                mAdapter.Dispose();
                mAdapter = null;
            }
            if (mCon != null)
            {
                mCon.Dispose();
                mCon = null;
            }
        }
        /// <summary>
        /// 提交事物并关闭连接
        /// </summary>
        public void CommitTranAndCloseCon()
        {
            // Commits first, so the transaction finishes on the connection while it is still open,
            // and only then closes.
            CommitTran();
            CloseCon();
        }
        /// <summary>
        /// 自动关闭
        /// </summary>
        void AutoCloseCon()
        {
            // Called from the finally block of every operation; with auto-close off, it leaves the
            // connection and the transaction untouched.
            if (mIsAutoClose)
                CommitTranAndCloseCon();
        }
        /// <summary>
        /// 打开连接
        /// </summary>
        public void OpenCon()
        {
            // Creates a new provider connection on every call and opens it with the current
            // ConnectionDBString; the command is not touched here.
            mCon = GetDbConnection();

            mCon.ConnectionString = mConnectionString;
            mCon.Open();
        }
        /// <summary>
        /// 提交事物
        /// </summary>
        public void CommitTran()
        {
            // Committing with no pending transaction does nothing, and clearing mTran lets
            // BeginTran start a new transaction afterwards.
            if (mTran != null)
            {
                mTran.Commit();
                mTran = null;
            }
        }
        /// <summary>
        /// 开始事物
        /// </summary>
        public void BeginTran()
        {
            // Starts a transaction only when none is pending, so repeated calls keep the first
            // one; the shared command joins it.
            if (mTran == null)
            {
                mTran = mCon.BeginTransaction();
                mCom.Transaction = mTran;
            }
        }
        /// <summary>
        /// 事物回滚
        /// </summary>
        public void RollbackTran()
        {
            if (mTran != null)
            {
                // Does nothing when no transaction is pending, and unlike RollbackTranAndClose it
                // leaves the connection open.
                mTran.Rollback();
                mTran = null;
            }
        }
        /// <summary>
        /// 事物回滚并关闭连接
        /// </summary>
        public void RollbackTranAndClose()
        {
            if (mTran != null)
            {
                mTran.Rollback();
                mTran = null;
            }
            CloseCon();
        }
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="sql">sql</param>
        private void WriteSqlLog(String sql)
        {
        }

        /// <summary>
        /// 使字符串符合sql规范，就是单引号使用双单引号代表一个单引号
        /// </summary>
        /// <param name="str">传入待转换的字符串</param>
        /// <returns>转换好的字符串，可直接放到sql语句中</returns>
        public String SpecialChar(String str)
        {
            // Doubling each quote keeps the text inside a quoted SQL literal, so it's becomes
            // it''s; a null str throws NullReferenceException.
            return str.Replace("'", "''");
        }
        /// <summary>   
        /// 获取参数   
        /// </summary>   
        public DbParameter CreateParameter()
        {
            return mCom.CreateParameter();
        }
        /// <summary>   
        /// 加载参数   
        /// </summary>   
        /// <param name="value">参数值</param>   
        public int AddParameter(Object value)
        {
            // Returns the index at which the value was added to the shared command's parameters.
            return mCom.Parameters.Add(value);
        }
        /// <summary>   
        /// 加载参数   
        /// </summary>   
        /// <param name="value">参数值</param>   
        public int AddParameter(DbParameter para)
        {
            return Com.Parameters.Add(para);
        }
        /// <summary>   
        /// 加载参数   
        /// </summary>   
        /// <param name="parameterName">参数名</param>   
        /// <param name="value">参数值</param>   
        public DbParameter AddParameter(string parameterName, Object value)
        {
            // Creating the parameter through the command gives it the provider's own type; it is
            // added to the shared command and returned, so callers can set Direction or read its
            // value after execution.
            DbParameter para = CreateParameter();
            para.ParameterName = parameterName;
            para.Value = value;
            mCom.Parameters.Add(para);
            return para;
        }
        /// <summary>   
        /// 加载参数   
        /// </summary>   
        /// <param name="parameterName">参数名</param>   
        /// <param name="dbType">参数数据类型</param>   
        public DbParameter AddParameter(string parameterName, DbType dbType)
        {
            DbParameter para = CreateParameter();
            para.ParameterName = parameterName;
            para.DbType = dbType;
            mCom.Parameters.Add(para);
            return para;
        }
        /// <summary>   
        /// 加载参数   
        /// </summary>   
        /// <param name="parameterName">参数名</param>   
        /// <param name="dbType">参数数据类型</param>   
        /// <param name="size">参数数据宽度</param>   
        public DbParameter AddParameter(string parameterName, DbType dbType, int size)
        {
            DbParameter para = CreateParameter();
            para.ParameterName = parameterName;
            para.DbType = dbType;
            para.Size = size;
            mCom.Parameters.Add(para);
            return para;
        }
        /// <summary>   
        /// 加载参数   
        /// </summary>   
        /// <param name="parameterName">参数名</param>   
        /// <param name="dbType">参数数据类型</param>   
        /// <param name="size">参数数据宽度</param>   
        /// <param name="sourceColumn">该列作为数据源column</param>   
        public DbParameter AddParameter(string parameterName, DbType dbType, int size, string sourceColumn)
        {
            DbParameter para = CreateParameter();
            para.ParameterName = parameterName;
            para.DbType = dbType;
            para.Size = size;
            // SourceColumn ties the parameter to a DataTable column of that name when an adapter
            // uses it.
            para.SourceColumn = sourceColumn;
            mCom.Parameters.Add(para);
            return para;
        }

        /// <summary>
        /// 释放SqlDao资源
        /// </summary>
        public void Dispose()
        {
            // 必须为true
            Dispose(true);
        }

        /// <summary>
        /// 保证多次调用此方法安全
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // Both paths reach CloseCon, which nulls whatever it disposes, so a second Dispose
            // finds nothing left to release.
            if (disposing)
            {
                // 清理托管资源
                this.CloseCon();
            }

            this.CloseCon();
        }

        /// <summary>
        /// Must return a new, unopened connection, because OpenCon sets its connection string and
        /// opens it.
        /// </summary>
        protected abstract DbConnection GetDbConnection();

        /// <summary>
        /// Must return an adapter for the same provider; its SelectCommand is set to the shared
        /// command before each Fill.
        /// </summary>
        protected abstract DbDataAdapter GetDbDataAdapter();
    }
   
}
