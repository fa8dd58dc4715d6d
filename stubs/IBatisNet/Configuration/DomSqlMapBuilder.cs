/*
 * STAND-IN for the iBATIS.NET DataMapper (no registry serves it here). Builds a mapper from an
 * sqlmap.config file, read relative to the application's folder:
 *   <sqlMapConfig>
 *     <database>
 *       <provider name="System.Data.SQLite" />
 *       <dataSource name="..." connectionString="Data Source=|DataDirectory|BrivaNex.db" />
 *     </database>
 *     <sqlMaps>
 *       <sqlMap resource="path/Map.xml" />
 *     </sqlMaps>
 *   </sqlMapConfig>
 * Each sqlMap file, also relative to the application's folder, holds select, insert, update and
 * delete elements with an id, an optional resultClass (int, long, double, decimal, string,
 * DateTime, or "Namespace.Type, Assembly") and the SQL, whose #Name# placeholders are bound from
 * the parameter object. Elements are matched by local name, so an XML namespace may be given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IBatisNet.Common;
using IBatisNet.DataMapper.MappedStatements;

namespace IBatisNet.DataMapper.Configuration
{
    public class DomSqlMapBuilder
    {
        private const string Provider = "System.Data.SQLite";

        private static readonly Dictionary<string, Type> Aliases = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "int", typeof(int) },
            { "long", typeof(long) },
            { "double", typeof(double) },
            { "decimal", typeof(decimal) },
            { "string", typeof(string) },
            { "DateTime", typeof(DateTime) }
        };

        private static readonly string[] StatementKinds = { "select", "insert", "update", "delete" };

        public ISqlMapper Configure(string resource)
        {
            XDocument config = Load(resource);

            string provider = (string)Named(config, "provider").Single().Attribute("name");
            if (provider != Provider)
            {
                throw new NotSupportedException(resource + ": provider " + provider + " is not supported; only " + Provider + " is.");
            }
            DataSource dataSource = new DataSource((string)Named(config, "dataSource").Single().Attribute("connectionString"));

            Dictionary<string, MappedStatement> statements = new Dictionary<string, MappedStatement>();
            foreach (XElement sqlMap in Named(config, "sqlMap"))
            {
                foreach (XElement element in Load((string)sqlMap.Attribute("resource")).Descendants().Where(e => StatementKinds.Contains(e.Name.LocalName)))
                {
                    string id = (string)element.Attribute("id");
                    statements.Add(id, new MappedStatement(id, element.Value.Trim(), TypeOf((string)element.Attribute("resultClass"))));
                }
            }
            return new SqlMapper(dataSource, statements);
        }

        private static XDocument Load(string resource)
        {
            return XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, resource));
        }

        private static IEnumerable<XElement> Named(XDocument document, string localName)
        {
            return document.Descendants().Where(e => e.Name.LocalName == localName);
        }

        private static Type TypeOf(string name)
        {
            Type type;
            if (name == null)
            {
                return null;
            }
            return Aliases.TryGetValue(name, out type) ? type : Type.GetType(name, true);
        }
    }
}
