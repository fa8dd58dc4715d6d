/*
 * STAND-IN for the iBATIS.NET DataMapper (no registry serves it here). One run of a statement: the
 * prepared SQL, and the command that IPreparedCommand.Create fills for it.
 */
using System.Collections.Generic;
using System.Data;

namespace IBatisNet.DataMapper.Scope
{
    public sealed class RequestScope
    {
        internal RequestScope(PreparedStatement preparedStatement)
        {
            PreparedStatement = preparedStatement;
        }

        public PreparedStatement PreparedStatement { get; private set; }

        /// <summary>
        /// Null until IPreparedCommand.Create makes it from a session.
        /// </summary>
        public IDbCommand IDbCommand { get; internal set; }
    }

    public sealed class PreparedStatement
    {
        internal PreparedStatement(string preparedSql, IList<string> parameterNames)
        {
            PreparedSql = preparedSql;
            ParameterNames = parameterNames;
        }

        /// <summary>
        /// The statement's SQL with each #Name# placeholder turned into the parameter @Name.
        /// </summary>
        public string PreparedSql { get; private set; }

        /// <summary>
        /// Each placeholder's name once, in order of first appearance.
        /// </summary>
        internal IList<string> ParameterNames { get; private set; }
    }
}
