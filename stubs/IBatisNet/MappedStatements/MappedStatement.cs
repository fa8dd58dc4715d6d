/*
 * STAND-IN for the iBATIS.NET DataMapper (no registry serves it here). One select, insert, update
 * or delete of an sqlMap file. It serves as its own IStatement, ISql and IPreparedCommand, as no
 * statement here has dynamic SQL or a parameter map: the SQL is prepared once, when the file is
 * read, and each run only binds the parameter object's values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using IBatisNet.DataMapper.Configuration.Statements;
using IBatisNet.DataMapper.Scope;

namespace IBatisNet.DataMapper.MappedStatements
{
    internal sealed class MappedStatement : IMappedStatement, IStatement, ISql, IPreparedCommand
    {
        private readonly PreparedStatement prepared;

        public MappedStatement(string id, string sql, Type resultClass)
        {
            Id = id;
            ResultClass = resultClass;

            List<string> names = new List<string>();
            string preparedSql = Regex.Replace(sql, "#([^#]+)#", m =>
            {
                string name = m.Groups[1].Value.Trim();
                if (!names.Contains(name))
                {
                    names.Add(name);
                }
                return "@" + name;
            });
            prepared = new PreparedStatement(preparedSql, names);
        }

        public string Id { get; private set; }

        /// <summary>
        /// The type each row maps to; null where the file gives no resultClass.
        /// </summary>
        public Type ResultClass { get; private set; }

        public IStatement Statement
        {
            get { return this; }
        }

        public IPreparedCommand PreparedCommand
        {
            get { return this; }
        }

        public ISql Sql
        {
            get { return this; }
        }

        public RequestScope GetRequestScope(IMappedStatement mappedStatement, object parameterObject, SqlMapSession session)
        {
            return new RequestScope(prepared);
        }

        public void Create(RequestScope request, SqlMapSession session, IStatement statement, object parameterObject)
        {
            IDbCommand command = session.CreateCommand(CommandType.Text);
            command.CommandText = request.PreparedStatement.PreparedSql;
            foreach (string name in request.PreparedStatement.ParameterNames)
            {
                IDbDataParameter parameter = session.CreateDataParameter();
                parameter.ParameterName = "@" + name;
                parameter.Value = ValueOf(parameterObject, name) ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            request.IDbCommand = command;
        }

        /// <summary>
        /// The value of a public property of source, or of a key when source is an IDictionary.
        /// </summary>
        internal object ValueOf(object source, string name)
        {
            IDictionary dictionary = source as IDictionary;
            if (dictionary != null && dictionary.Contains(name))
            {
                return dictionary[name];
            }
            PropertyInfo property = source == null || dictionary != null ? null : source.GetType().GetProperty(name);
            if (property == null)
            {
                throw new ArgumentException("Statement " + Id + ": the parameter object has no property or key " + name);
            }
            return property.GetValue(source, null);
        }
    }
}
