/*
 * STAND-IN for the iBATIS.NET DataMapper (no registry serves it here). A statement's SQL, which
 * prepares a request scope for one parameter object.
 */
using IBatisNet.DataMapper.MappedStatements;
using IBatisNet.DataMapper.Scope;

namespace IBatisNet.DataMapper.Configuration.Statements
{
    public interface IStatement
    {
        ISql Sql { get; }
    }

    public interface ISql
    {
        /// <summary>
        /// Prepares the SQL text; needs no session, so GetSql may call it with none open.
        /// </summary>
        RequestScope GetRequestScope(IMappedStatement mappedStatement, object parameterObject, SqlMapSession session);
    }
}
