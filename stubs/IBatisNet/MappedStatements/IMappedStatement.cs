/*
 * STAND-IN for the iBATIS.NET DataMapper (no registry serves it here). A statement of an sqlMap
 * file by id, and the step that turns a request scope into a command bound to the parameter
 * object.
 */
using IBatisNet.DataMapper.Configuration.Statements;
using IBatisNet.DataMapper.Scope;

namespace IBatisNet.DataMapper.MappedStatements
{
    public interface IMappedStatement
    {
        IStatement Statement { get; }

        IPreparedCommand PreparedCommand { get; }
    }

    public interface IPreparedCommand
    {
        /// <summary>
        /// Sets request.IDbCommand to a text command of the session carrying the prepared SQL and
        /// one parameter per placeholder, valued from the parameter object.
        /// </summary>
        void Create(RequestScope request, SqlMapSession session, IStatement statement, object parameterObject);
    }
}
