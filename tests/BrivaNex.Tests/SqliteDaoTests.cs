/*
 * SqliteDao over System.Data.SQLite, on a database beside the test assembly. Each instance made
 * with the connection string alone closes after one operation.
 */
using System;
using System.Collections;
using System.Data.Common;
using BrivaNex.Common;
using Xunit;

namespace BrivaNex.Tests
{
    public class SqliteDaoTests
    {
        private const string Db = "Data Source=|DataDirectory|SqliteDaoTests.db";

        public SqliteDaoTests()
        {
            // xUnit makes a new instance for each test, so every test starts from a fresh Coin
            // table holding BTC 1.5 and LTC 30.
            new SqliteDao(Db).ExecuteSql(new ArrayList { "DROP TABLE IF EXISTS Coin", "CREATE TABLE Coin (Code TEXT, Amount REAL)", "INSERT INTO Coin VALUES ('BTC', 1.5), ('LTC', 30)" });
        }

        [Fact]
        public void RunsStatementsAndReadsScalarsTablesAndFirstRows()
        {
            new SqliteDao(Db).ExecuteSql("UPDATE Coin SET Amount = 2.5 WHERE Code = 'BTC'");

            Assert.Equal(2, new SqliteDao(Db).GetIntValue("SELECT COUNT(*) FROM Coin"));
            // After the update BTC holds 2.5, so the sum is 2.5 + 30 = 32.5.
            Assert.Equal(32.5, new SqliteDao(Db).GetDoubleValue("SELECT SUM(Amount) FROM Coin"));
            // SUM over no rows gives SQL NULL, and GetDoubleValue must turn that into 0.
            Assert.Equal(0, new SqliteDao(Db).GetDoubleValue("SELECT SUM(Amount) FROM Coin WHERE Amount > 100"));
            // Only LTC passes, since BTC now holds 2.5.
            Assert.Equal("LTC", new SqliteDao(Db).GetValue("SELECT Code FROM Coin WHERE Amount > 3"));
            Assert.Null(new SqliteDao(Db).GetValue("SELECT Code FROM Coin WHERE Amount > 100"));
            Assert.Equal(2, new SqliteDao(Db).GetDataTable("SELECT * FROM Coin").Rows.Count);
            // ORDER BY Code puts BTC first, so its updated 2.5 is read.
            Assert.Equal(2.5, new SqliteDao(Db).GetDataFirstRow("SELECT Amount FROM Coin ORDER BY Code")["Amount"]);
            Assert.Null(new SqliteDao(Db).GetDataFirstRow("SELECT Amount FROM Coin WHERE Amount > 100"));
            using (DbDataReader reader = new SqliteDao(Db).GetDataReader("SELECT Code FROM Coin ORDER BY Code"))
            {
                Assert.True(reader.Read());
                Assert.Equal("BTC", reader.GetString(0));
            }
        }

        [Fact]
        public void ParametersApplyToEveryLaterStatement()
        {
            // This instance stays open across the calls below until CloseCon, so the parameter
            // added once is still bound for both statements.
            SqliteDao dao = new SqliteDao(false, false, Db);
            dao.AddParameter("@code", "LTC");
            dao.ExecuteSql("UPDATE Coin SET Amount = Amount + 1 WHERE Code = @code");
            // LTC goes from 30 to 31.
            Assert.Equal(31, dao.GetIntValue("SELECT Amount FROM Coin WHERE Code = @code"));
            dao.CloseCon();
        }

        [Fact]
        public void RollsBackATransactionAndAFailedBatch()
        {
            SqliteDao dao = new SqliteDao(false, true, Db);
            dao.ExecuteSql("DELETE FROM Coin");
            // The same instance sees its own uncommitted delete.
            Assert.Equal(0, dao.GetIntValue("SELECT COUNT(*) FROM Coin"));
            dao.RollbackTranAndClose();
            // A fresh instance still counts both rows after the rollback.
            Assert.Equal(2, new SqliteDao(Db).GetIntValue("SELECT COUNT(*) FROM Coin"));

            SqliteDao batch = new SqliteDao(true, true, Db);
            Assert.ThrowsAny<Exception>(() => batch.ExecuteSql(new ArrayList { "DELETE FROM Coin", "INSERT INTO Missing VALUES (1)" }));
            // The missing table makes the second statement fail, and the count of 2 shows that the
            // first DELETE was undone as well.
            Assert.Equal(2, new SqliteDao(Db).GetIntValue("SELECT COUNT(*) FROM Coin"));
        }
    }
}
