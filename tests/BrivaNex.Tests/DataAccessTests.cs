/*
 * BrivaNex.Common's data access over the IBatisNet stand-in and SQLite: the default utility that
 * BrivaNexDaoAgent builds from config/sqlmap.config, the tests' own mapper (DataAccess/) swapped in
 * with SetSqlMapper, and a domain service that reaches it through DaoDefault.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using BrivaNex.Common;
using IBatisNet.DataMapper;
using IBatisNet.DataMapper.Configuration;
using Xunit;

namespace BrivaNex.Tests
{
    /// <summary>
    /// The resultClass of DataAccess/Item.xml.
    /// </summary>
    public class Item
    {
        /// <summary>
        /// Id is a long because SQLite hands INTEGER values back as Int64, which is why the tests
        /// compare ids with 1L and 4L.
        /// </summary>
        public long Id { get; set; }
        public string Name { get; set; }
        public double Price { get; set; }
    }

    public class DataAccessTests
    {
        /// <summary>
        /// Built once, when the class is first used, from the tests' own config, and shared by
        /// every test that calls WithTestMapper.
        /// </summary>
        private static readonly ISqlMapper TestMapper = new DomSqlMapBuilder().Configure("DataAccess/sqlmap.config");

        /// <summary>
        /// Supplies only the DAO and the four statement ids. Insert, Update, Delete, Select and
        /// SelectOne come from the base class and run against DaoDefault, so this service reaches
        /// the test table only while WithTestMapper has swapped the mapper in.
        /// </summary>
        private sealed class ItemService : BrivaNexDomainServiceBase<Item>
        {
            protected override BrivaNexDaoUtility Dao { get { return BrivaNexDaoAgent.DaoDefault; } }
            protected override string insertCmdId { get { return "InsertItem"; } }
            protected override string deleteCmdId { get { return "DeleteItem"; } }
            protected override string updateCmdId { get { return "UpdateItem"; } }
            protected override string selectCmdId { get { return "SelectItems"; } }

            public IList<Item> PricedFrom(double min) { return Select(new Hashtable { { "MinPrice", min } }); }
            /// <summary>
            /// The skip and max arguments page the result: PricedFrom(0, 1, 2) skips one row and
            /// returns at most two.
            /// </summary>
            public IList<Item> PricedFrom(double min, int skip, int max) { return Select(new Hashtable { { "MinPrice", min } }, skip, max); }
            public Item FirstPricedFrom(double min) { return SelectOne(new Hashtable { { "MinPrice", min } }); }
        }

        /// <summary>
        /// Runs a test on DaoDefault with the tests' mapper and an empty Item table, then sets the
        /// default mapper back.
        /// </summary>
        private static void WithTestMapper(Action<BrivaNexDaoUtility> test)
        {
            // The mapper is swapped on the shared DaoDefault object itself, so both the lambda's
            // dao and ItemService see it; finally puts the old mapper back even when the test
            // throws, so later tests reach the configured database again.
            BrivaNexDaoUtility dao = BrivaNexDaoAgent.DaoDefault;
            ISqlMapper defaultMapper = dao.GetSqlMapper();
            dao.SetSqlMapper(TestMapper);
            try
            {
                // Dropping and recreating the table resets AUTOINCREMENT, so the first insert in
                // each test gets Id 1, which the tests rely on.
                dao.ExecuteNonQuery("DROP TABLE IF EXISTS Item");
                dao.ExecuteNonQuery("CREATE TABLE Item (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Price REAL)");
                test(dao);
            }
            finally
            {
                dao.SetSqlMapper(defaultMapper);
            }
        }

        [Fact]
        public void DaoDefaultRunsRawSqlOnTheConfiguredDatabase()
        {
            BrivaNexDaoUtility dao = BrivaNexDaoAgent.DaoDefault;
            Assert.NotNull(dao);
            dao.ExecuteNonQuery("DROP TABLE IF EXISTS RawTest");
            dao.ExecuteNonQuery("CREATE TABLE RawTest (Name TEXT, Amount REAL)");
            // ExecuteNonQuery returns the affected row count, 2 for one INSERT with two value
            // rows, and SUM over REAL comes back as the double 4.0.
            Assert.Equal(2, dao.ExecuteNonQuery("INSERT INTO RawTest VALUES ('a', 1.5), ('b', 2.5)"));
            Assert.Equal(4.0, dao.QueryScalar("SELECT SUM(Amount) FROM RawTest"));
            Assert.Equal(new[] { "a", "b" }, dao.Query("SELECT Name FROM RawTest ORDER BY Name").Rows.Cast<DataRow>().Select(r => r["Name"]));
            dao.ExecuteNonQuery("DROP TABLE RawTest");
            // The default configuration's database file, BrivaNex.db, lies in the application base
            // directory.
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BrivaNex.db")));
        }

        [Fact]
        public void WeakStatementsAndListsRunOnTheSwappedMapper()
        {
            WithTestMapper(dao =>
            {
                // InsertWeak returns the new row id as a long, 1 for pen in the fresh table; the
                // tests reuse it as the Id for the update and the delete.
                object pen = dao.InsertWeak("InsertItem", new Hashtable { { "Name", "pen" }, { "Price", 2.0 } });
                dao.InsertWeak("InsertItem", new Hashtable { { "Name", "ink" }, { "Price", 5.0 } });
                Assert.Equal(1L, pen);
                Assert.Equal(1, dao.UpdateWeak("UpdateItem", new Hashtable { { "Id", pen }, { "Price", 3.0 } }));

                // MinPrice 0 matches every row, and the rows come back pen first, so after the
                // update the prices read 3 then 5.
                Hashtable all = new Hashtable { { "MinPrice", 0 } };
                Assert.Equal(new[] { 3.0, 5.0 }, dao.QueryForList<Item>("SelectItems", all).Select(i => i.Price));
                Assert.Equal(new[] { "ink" }, dao.QueryForList("SelectItems", new Hashtable { { "MinPrice", 4 } }).Cast<Item>().Select(i => i.Name));
                // The third argument names the property used as the dictionary key, so "pen" finds
                // the updated row.
                Assert.Equal(3.0, dao.SelectForDictionary<Item>("SelectItems", all, "Name")["pen"].Price);

                Assert.Equal(1, dao.DeleteWeak("DeleteItem", new Hashtable { { "Id", pen } }));
                Assert.Equal(new[] { "ink" }, dao.QueryForList<Item>("SelectItems", all).Select(i => i.Name));
            });
        }

        [Fact]
        public void StatementsByIdRunAsCommands()
        {
            WithTestMapper(dao =>
            {
                dao.ExecuteNonQuery("INSERT INTO Item (Name, Price) VALUES ('pen', 2), ('ink', 5)");
                Hashtable p = new Hashtable { { "MinPrice", 3 } };
                // GetSql returns the statement text with the @MinPrice placeholder left in, not
                // the bound value.
                Assert.Equal("SELECT COUNT(*) FROM Item WHERE Price >= @MinPrice", dao.GetSql("CountItems", p));

                // System.Data.SQLite takes input parameters only, so no output value comes back.
                Hashtable outValues = new Hashtable();
                // Only ink, priced 5, reaches the minimum of 3, and SQLite returns COUNT(*) as a
                // long, hence 1L.
                Assert.Equal(1L, dao.QueryScalar("CountItems", p, outValues));
                Assert.Equal("ink", dao.GetDataSet("SelectItems", p, outValues).Tables[0].Rows[0]["Name"]);
                Assert.Equal(new object[] { 1L, 2L }, dao.GetDataTable("SelectItems", new Hashtable { { "MinPrice", 0 } }, outValues).Rows.Cast<DataRow>().Select(r => r["Id"]));
                Assert.Empty(outValues);
            });
        }

        [Fact]
        public void DomainServiceRunsItsFourStatements()
        {
            WithTestMapper(dao =>
            {
                ItemService service = new ItemService();
                service.Insert(new List<Item> { new Item { Name = "pen", Price = 2 }, new Item { Name = "ink", Price = 5 }, new Item { Name = "pad", Price = 7 } });
                // The list insert took ids 1 to 3, so the single insert of cap returns 4.
                Assert.Equal(4L, service.Insert(new Item { Name = "cap", Price = 1 }));

                IList<Item> items = service.PricedFrom(0);
                Assert.Equal(new[] { "pen", "ink", "pad", "cap" }, items.Select(i => i.Name));
                Assert.Equal(new[] { "ink", "pad" }, service.PricedFrom(0, 1, 2).Select(i => i.Name));
                Assert.Equal("pad", service.FirstPricedFrom(6).Name);
                // SelectOne returns null, not an exception, when no row matches.
                Assert.Null(service.FirstPricedFrom(100));

                // items holds the rows read back with their Ids, which Update uses to find them;
                // after the changes the prices are pen 8, ink 8, pad 7, cap 9, so MinPrice 8
                // leaves pen, ink and cap.
                items[3].Price = 9;
                Assert.Equal(1, service.Update(items[3]));
                items[0].Price = 8;
                items[1].Price = 8;
                service.Update(new List<Item> { items[0], items[1] });
                Assert.Equal(new[] { "pen", "ink", "cap" }, service.PricedFrom(8).Select(i => i.Name));

                // Deleting pen alone, then ink and pad in one list call, leaves only cap.
                Assert.Equal(1, service.Delete(items[0]));
                service.Delete(new List<Item> { items[1], items[2] });
                Assert.Equal(new[] { "cap" }, service.PricedFrom(0).Select(i => i.Name));
            });
        }

        [Fact]
        public void FailingStatementsNameTheStatement()
        {
            WithTestMapper(dao =>
            {
                Hashtable p = new Hashtable { { "Id", 1 } };
                // Assert.Throws needs the exact Exception type; the message names the statement id
                // or the raw SQL, and the SQLite error, naming the missing table, is kept as
                // InnerException.
                Exception scalar = Assert.Throws<Exception>(() => dao.QueryScalar("SelectMissing", p));
                Exception table = Assert.Throws<Exception>(() => dao.GetDataTable("SelectMissing", p));
                Exception raw = Assert.Throws<Exception>(() => dao.ExecuteNonQuery("DELETE FROM NoSuchTable"));

                Assert.Contains("tag = SelectMissing", scalar.Message);
                Assert.Contains("tag = SelectMissing", table.Message);
                Assert.Contains("sql = DELETE FROM NoSuchTable", raw.Message);
                Assert.Contains("NoSuchTable", scalar.InnerException.Message);
                // No LocalSession remains on the mapper after the failures, so a failed statement
                // leaves no session open for the next call.
                Assert.Null(dao.GetSqlMapper().LocalSession);
            });
        }
    }
}
