/*
 * The caller's part, in short: given a market code it builds the user, account, market and
 * setting, makes the agent through MarketAgentFactory inside a MarketArea, starts the area and its
 * rate refresher, prints what they refreshed, places a buy under the market and cancels it, then
 * stops. With "db" it runs a few statements through SqliteDao and BrivaNexDaoAgent.DaoDefault.
 *   BrivaNex.Example <market code> [accessKey secretKey userName password tradePassword]
 *   BrivaNex.Example db
 * Credentials default to the ones the exchange stand-in's state.json holds for that market.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using BrivaNex.Common;
using BrivaNex.MarketEngines.CurrencyExchangeRate;
using BrivaNex.MarketEngines.MarketAgent;
using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.TradeMgmt;
using BrivaNex.MarketEngines.ValidNum;

namespace BrivaNex.Example
{
    /// <summary>
    /// Drives one market agent for a market code, or the data access classes when the argument is
    /// db, and prints what came back; Main's return value is the exit code.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The credentials each market's connector signs or logs in with, which become the Market's Need flags.
        /// </summary>
        private static readonly Dictionary<string, string> Needs = new Dictionary<string, string>
        {
            { "bitstamp", "access secret user" },
            { "bitfinex", "access secret" },
            { "btc-e", "access secret" },
            { "bter", "access secret" },
            { "btcchina", "access secret" },
            { "fxbtc", "user pwd" },
            { "btctrade", "user pwd tradepwd" },
            { "chbtc", "access secret" },
            { "coinsave", "access secret" },
            { "cryptsy", "access secret" },
            { "huobi", "access secret" },
            { "okcoin", "access secret" }
        };

        /// <summary>
        /// Exit codes are 2 with no argument, 1 when no agent can be made and 0 otherwise; only an
        /// exact first argument of db runs the database part.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: BrivaNex.Example <market code> [accessKey secretKey userName password tradePassword] | db");
                return 2;
            }
            return args[0] == "db" ? RunDb() : RunMarket(args);
        }

        private static int RunMarket(string[] args)
        {
            string code = args[0];
            // Credentials come from the command line only when all five follow the code, which
            // takes six arguments or more, and extra ones are ignored; with fewer, say three, the
            // given ones are dropped and five are built from the code, so okcoin gives key-okcoin
            // and secret-okcoin first.
            string[] credentials = args.Length >= 6 ? args.Skip(1).ToArray()
                : new[] { "key-" + code, "secret-" + code, code + "@example.com", "pwd-" + code, "trade-" + code };
            string needs;
            Needs.TryGetValue(code, out needs);
            // A code missing from Needs gets an empty string, so every Need flag below becomes 0.
            needs = needs ?? "";

            UserInfo user = new UserInfo() { UserId = "demo", ClientKey = Guid.NewGuid().ToString() };
            MarketAccount account = new MarketAccount()
            {
                MarketCode = code,
                JLUserId = user.UserId,
                User = user,
                AccessKey = user.EnText(credentials[0]),
                SecretKey = user.EnText(credentials[1]),
                UserName = user.EnText(credentials[2]),
                Pwd = user.EnText(credentials[3]),
                TradePwd = user.EnText(credentials[4])
            };
            // The flags come from substring tests, so tradepwd also sets NeedPwd: btctrade gets
            // NeedUserName, NeedPwd and NeedTradePwd, while fxbtc, with only "user pwd", gets
            // NeedTradePwd 0.
            Market market = new Market()
            {
                MarketCode = code,
                MarketName = code,
                NeedAccess = needs.Contains("access") ? 1 : 0,
                NeedSecret = needs.Contains("secret") ? 1 : 0,
                NeedUserName = needs.Contains("user") ? 1 : 0,
                NeedPwd = needs.Contains("pwd") ? 1 : 0,
                NeedTradePwd = needs.Contains("tradepwd") ? 1 : 0
            };
            MarketSetting setting = new MarketSetting()
            {
                MarketCode = code,
                JLUserId = user.UserId,
                IntervalOfRefreshAccountInfo = 2,
                IntervalOfRefreshDepthData = 2,
                IntervalOfRefreshSession = 600,
                IntervalOfRefreshTicker = 2,
                IntervalOfRefreshTradeData = 2,
                BuyFeeRateType = MarketSetting.FeeRateType.Percent,
                BuyFeeRate = 0.2,
                SellFeeRateType = MarketSetting.FeeRateType.Percent,
                SellFeeRate = 0.2
            };

            MarketArea area = new MarketArea();
            IMarketAgent agent;
            try
            {
                // Any exception while the agent is built, such as for an unknown code, is printed
                // with the codes Needs knows, and the run ends with 1 before anything starts.
                agent = MarketAgentFactory.NewMarketAgent(market, account, setting, area, new ConsoleValidNumViewer());
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot make an agent for \"{0}\": {1}", code, ex.Message);
                Console.WriteLine("Known market codes: {0}, or db", string.Join(", ", Needs.Keys));
                return 1;
            }
            TradePair pair = agent.HedgeTradePair;
            // Both counters of the hedge pair are raised by one before the agent joins the area;
            // the pair comes from the agent, not from the arguments.
            agent.DataRefreshFlagCounterDic.AddCounterValue(pair, DataRefreshFlagCounterDic.FlagCounterType.Depth, 1);
            agent.DataRefreshFlagCounterDic.AddCounterValue(pair, DataRefreshFlagCounterDic.FlagCounterType.Trade, 1);
            area.AddMarketAgent(agent);

            Console.WriteLine("Starting {0} on {1} ...", code, pair);
            // The area and its rate thread are started separately and are stopped separately
            // below: the area by Stop, and the rate thread through RefreshRateStopFlag.
            area.Start();
            area.ThreadRefreshRmbUsdRate.Start();
            // This polls every 200 ms for at most 30 seconds until the ticker, depth, account info
            // and the rate from the second currency to CNY are all present; anything still missing
            // at the deadline prints as none or not yet known.
            DateTime deadline = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < deadline && (agent.MarketTickerDic.GetData(pair) == null || agent.MarketDepthDic.GetData(pair) == null
                || agent.AccountInfo == null || ExchangeRateMgmt.GetExchangeRate(pair.SecondCurrency, CurrencyType.CNY) == null))
            {
                Thread.Sleep(200);
            }

            MarketTicker ticker = agent.MarketTickerDic.GetData(pair);
            Console.WriteLine(ticker == null ? "Ticker: none" : string.Format("Ticker: last {0} buy {1} sell {2} high {3} low {4} volume {5}", ticker.Last, ticker.Buy, ticker.Sell, ticker.High, ticker.Low, ticker.Volume));
            // The depth is read once, so the lines printed and the buy price below come from the
            // same data.
            MarketDepth depth = agent.MarketDepthDic.GetData(pair);
            if (depth != null)
            {
                Console.WriteLine("Best asks: " + string.Join("  ", depth.Asks.Take(3).Select(u => u.Amount + " @ " + u.Price)));
                Console.WriteLine("Best bids: " + string.Join("  ", depth.Bids.Take(3).Select(u => u.Amount + " @ " + u.Price)));
            }
            if (agent.AccountInfo != null)
            {
                foreach (FinanceDataUnit unit in agent.AccountInfo.Values)
                {
                    Console.WriteLine("Balance {0}: free {1} frozen {2}", unit.Currency, unit.FreeAmount, unit.FrozenAmount);
                }
            }
            ExchangeRate rate = ExchangeRateMgmt.GetExchangeRate(pair.SecondCurrency, CurrencyType.CNY);
            Console.WriteLine("Rate {0} -> CNY: {1}", pair.SecondCurrency, rate == null ? "not yet known" : rate.Rate.ToString());

            // A buy of 0.01 is tried only when there is a bid; its price is 90% of the first bid
            // rounded to two decimals, so 612.37 gives 551.133 and then 551.13.
            if (depth != null && depth.Bids.Count > 0)
            {
                MarketOrder order = new MarketOrder() { TradePair = pair, MarketCode = code, Price = Math.Round(depth.Bids[0].Price * 0.9, 2), AmountOriginal = 0.01 };
                // OrderId and Status are read from the same order object after Buy returns; Cancel
                // is tried only when Buy returned true.
                bool bought = agent.Buy(order);
                Console.WriteLine("Buy 0.01 at {0}: {1}, order id {2}, status {3}", order.Price, bought, order.OrderId, order.Status);
                if (bought)
                {
                    Console.WriteLine("Cancel: {0}, status {1}", agent.Cancel(order), order.Status);
                }
            }
            // A null status prints as not called.
            PrintStatus("Login", agent.StatusOfLogin);
            PrintStatus("GetAccountInfo", agent.StatusOfGetAccountInfo);
            PrintStatus("GetTicker", agent.StatusOfGetTicker);
            PrintStatus("GetMarketDepth", agent.StatusOfGetMarketDepth);
            PrintStatus("GetMarketTrade", agent.StatusOfGetMarketTrade);
            PrintStatus("GetOrder", agent.StatusOfGetOrder);
            PrintStatus("GetOrders", agent.StatusOfGetOrders);
            PrintStatus("BuyOrder", agent.StatusOfBuyOrder);
            PrintStatus("CancelOrder", agent.StatusOfCancelOrder);

            // The AfterStop handler is attached before Stop so the signal cannot be missed; after
            // at most 30 seconds the status is printed and 0 is returned either way.
            ManualResetEvent stopped = new ManualResetEvent(false);
            area.AfterStop += (sender, e) => stopped.Set();
            area.RefreshRateStopFlag = true;
            area.Stop(true);
            stopped.WaitOne(TimeSpan.FromSeconds(30));
            Console.WriteLine("Area {0}", area.Status);
            return 0;
        }

        /// <summary>
        /// An unavailable API shows its last error's message in brackets, or empty brackets when
        /// none was kept.
        /// </summary>
        private static void PrintStatus(string name, APIFunStatus status)
        {
            Console.WriteLine("API {0}: {1}", name, status == null ? "not called"
                : status.Available ? "available" : "unavailable (" + (status.LastErrorMsg == null ? "" : status.LastErrorMsg.Message) + ")");
        }

        /// <summary>
        /// DaoDefault and both SqliteDao objects share one connection string, so every statement
        /// here hits one database; the table is created only if absent and then emptied, so each
        /// run ends with the same two rows.
        /// </summary>
        private static int RunDb()
        {
            BrivaNexDaoUtility daoDefault = BrivaNexDaoAgent.DaoDefault;
            string conString = daoDefault.ConnectionString;
            Console.WriteLine("DaoDefault connection: {0}", conString);
            daoDefault.ExecuteNonQuery("create table if not exists demo_rate (pair text, rate real)");
            daoDefault.ExecuteNonQuery("delete from demo_rate");

            // The inserts through this dao end with CommitTranAndCloseCon before disposal, and the
            // reads that follow go through a second dao and DaoDefault.
            using (SqliteDao dao = new SqliteDao(false, true, conString))
            {
                foreach (KeyValuePair<string, double> rate in new Dictionary<string, double> { { "USD/CNY", 6.2 }, { "EUR/USD", 1.25 } })
                {
                    // The parameters are cleared first, so each insert carries only its own @pair
                    // and @rate.
                    dao.ClearAllParameter();
                    dao.AddParameter("@pair", rate.Key);
                    dao.AddParameter("@rate", rate.Value);
                    dao.ExecuteSql("insert into demo_rate (pair, rate) values (@pair, @rate)");
                }
                dao.CommitTranAndCloseCon();
            }
            using (SqliteDao dao = new SqliteDao(conString))
            {
                // Sorted by pair, EUR/USD prints before USD/CNY; the DaoDefault query below sorts
                // by rate descending, so USD/CNY at 6.2 comes first there, and the count is 2.
                foreach (DataRow row in dao.GetDataTable("select pair, rate from demo_rate order by pair").Rows)
                {
                    Console.WriteLine("SqliteDao row: {0} {1}", row["pair"], row["rate"]);
                }
            }

            Console.WriteLine("DaoDefault count: {0}", daoDefault.QueryScalar("select count(*) from demo_rate"));
            foreach (DataRow row in daoDefault.Query("select pair, rate from demo_rate order by rate desc").Rows)
            {
                Console.WriteLine("DaoDefault row: {0} {1}", row["pair"], row["rate"]);
            }
            return 0;
        }

        /// <summary>
        /// Saves the captcha picture to a file and reads the code typed in.
        /// </summary>
        private class ConsoleValidNumViewer : IValidNumViewer
        {
            /// <summary>
            /// The picture is written to captcha.png in the current directory, replacing any
            /// earlier one; the method then waits for one console line and returns DoValid's result
            /// and msg.
            /// </summary>
            public bool ShowValidWinAndDoValid(IValidNumHandle validNumHandle, out string msg)
            {
                string file = Path.Combine(Directory.GetCurrentDirectory(), "captcha.png");
                validNumHandle.GetValidPic().Save(file, ImageFormat.Png);
                Console.Write("{0} asks for the code in {1}: ", validNumHandle.Market.MarketCode, file);
                return validNumHandle.DoValid(Console.ReadLine(), out msg);
            }
        }
    }
}
