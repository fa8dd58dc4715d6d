/*
 * Test helpers: starts the exchange stand-in in-process with a test's own state, points
 * BRIVANEX_API_SERVER at it, and builds agents the way the program does, through
 * MarketAgentFactory, with credentials stored through UserInfo.EnText.
 */
using System;
using System.Globalization;
using BrivaNex.MarketEngines.MarketAgent;
using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.TradeMgmt;
using BrivaNex.MarketEngines.ValidNum;
using BrivaNex.Stubs.ExchangeServer;
using Market = BrivaNex.MarketEngines.Model.Market;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrivaNex.Tests.Support
{
    public sealed class StandIn : IDisposable
    {
        public StandInServer Server { get; private set; }
        public string Url { get; private set; }

        public StandIn(string stateJson)
        {
            Server = new StandInServer(stateJson);
            Url = Server.Start();
            Environment.SetEnvironmentVariable("BRIVANEX_API_SERVER", Url);
        }

        public Exchange this[string code]
        {
            get { return Server.State.GetExchange(code); }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("BRIVANEX_API_SERVER", null);
            Server.Dispose();
        }

        /// <summary>
        /// One market's state: the account TestState.Account describes, 10 of the first currency and
        /// 100000 of the second, three asks above and three bids below price, and three trades.
        /// </summary>
        public static string MarketState(string code, string pair, double price, string extra = "")
        {
            string first = pair.Split('/')[0], second = pair.Split('/')[1];
            Func<double, string> p = f => (price * f).ToString("0.##", CultureInfo.InvariantCulture);
            return "\"" + code + "\": {" + extra +
                "\"account\": {\"accessKey\": \"key-" + code + "\", \"secretKey\": \"secret-" + code + "\", \"userName\": \"" + code + "@example.com\", \"password\": \"pwd-" + code + "\", \"tradePassword\": \"trade-" + code + "\"}," +
                "\"balances\": {\"" + first + "\": 10, \"" + second + "\": 100000}," +
                "\"books\": {\"" + pair + "\": {\"asks\": [[" + p(1.01) + ", 1], [" + p(1.02) + ", 2], [" + p(1.03) + ", 3]], \"bids\": [[" + p(0.99) + ", 1], [" + p(0.98) + ", 2], [" + p(0.97) + ", 3]]}}," +
                "\"trades\": {\"" + pair + "\": [[" + p(1) + ", 0.5, \"buy\", 120], [" + p(0.995) + ", 0.25, \"sell\", 60], [" + p(1.005) + ", 0.1, \"buy\", 30]]}}";
        }

        /// <summary>Wraps market states into a whole state file with a small rate table.</summary>
        public static string State(params string[] marketStates)
        {
            return "{\"rates\": {\"USD/CNY\": 6.2, \"EUR/USD\": 1.25, \"GBP/USD\": 1.6, \"USD/RUB\": 35, \"USD/JPY\": 110, \"AUD/USD\": 0.9, \"USD/CAD\": 1.1, \"USD/HKD\": 7.75}," +
                "\"markets\": {" + string.Join(",", marketStates) + "}}";
        }

        /// <summary>
        /// A Market with every Need flag that the account in MarketState can fill, an account whose
        /// credentials are encrypted with the user's client key, and fast refresh settings. A
        /// secret given here replaces both the secret key and the password.
        /// </summary>
        public static IMarketAgent NewAgent(string code, string secret = null, IValidNumViewer viewer = null, MarketArea area = null)
        {
            UserInfo user = new UserInfo() { UserId = "tester", ClientKey = "client-key-of-tester" };
            Market market = new Market() { MarketCode = code, MarketName = code, NeedAccess = 1, NeedSecret = 1, NeedUserName = 1, NeedPwd = 1, NeedTradePwd = 1 };
            MarketAccount account = new MarketAccount()
            {
                MarketCode = code,
                JLUserId = user.UserId,
                User = user,
                AccessKey = user.EnText("key-" + code),
                SecretKey = user.EnText(secret ?? "secret-" + code),
                UserName = user.EnText(code + "@example.com"),
                Pwd = user.EnText(secret ?? "pwd-" + code),
                TradePwd = user.EnText("trade-" + code)
            };
            MarketSetting setting = new MarketSetting()
            {
                MarketCode = code,
                IntervalOfRefreshAccountInfo = 0.5,
                IntervalOfRefreshDepthData = 0.5,
                IntervalOfRefreshSession = 60,
                IntervalOfRefreshTicker = 0.5,
                IntervalOfRefreshTradeData = 0.5,
                BuyFeeRateType = MarketSetting.FeeRateType.Percent,
                BuyFeeRate = 0.2,
                SellFeeRateType = MarketSetting.FeeRateType.Amount,
                SellFeeRate = 0.5
            };
            return MarketAgentFactory.NewMarketAgent(market, account, setting, area ?? new MarketArea(), viewer);
        }
    }
}
