/*
 * The walk every connector test takes through MarketAgentFactory's agent against the stand-in
 * started with StandIn.MarketState(code, pair, price): login, ticker, depth, trades, balances, a
 * buy that rests and is found again, its cancel giving the funds back, a buy that crosses and
 * fills moving both balances. Returns the ErrorMsg that an account call with a wrong secret ends
 * in, for the caller to compare with what its connector makes.
 */
using System;
using BrivaNex.MarketEngines.MarketAgent;
using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.ValidNum;
using Xunit;

namespace BrivaNex.Tests.Support
{
    public static class ConnectorScenario
    {
        /// <summary>
        /// The viewer, if given, goes to both agents built here, and code, pair and price must
        /// match those given to MarketState or the price checks fail.
        /// </summary>
        public static ErrorMsg Run(string code, string pair, double price, IValidNumViewer viewer = null)
        {
            TradePair tradePair = TradePair.FromString(pair);
            CurrencyType first = tradePair.FirstCurrency, second = tradePair.SecondCurrency;
            IMarketAgent agent = StandIn.NewAgent(code, viewer: viewer);

            Assert.True(agent.Login(), "login");
            Assert.True(agent.MarketSession.LoginFlag);

            MarketTicker ticker = agent.GetTicker(tradePair);
            Assert.NotNull(ticker);
            // The ticker's last price is the third trade MarketState wrote, price × 1.005.
            Assert.Equal(price * 1.005, ticker.Last, 6);

            Assert.True(agent.RefreshMarketDepth(tradePair), "depth in order");
            MarketDepth depth = agent.MarketDepthDic[tradePair];
            // Asks come back lowest first and bids highest first, in the order MarketState wrote
            // them.
            Assert.Equal(price * 1.01, depth.Asks[0].Price, 6);
            Assert.Equal(price * 1.03, depth.Asks[depth.Asks.Count - 1].Price, 6);
            Assert.Equal(price * 0.99, depth.Bids[0].Price, 6);
            Assert.Equal(price * 0.97, depth.Bids[depth.Bids.Count - 1].Price, 6);

            MarketTrade trade = agent.GetMarketTrade(tradePair);
            Assert.Equal(3, trade.TradeList.Count);
            Assert.Equal(price, trade.TradeList[0].Price, 6);
            Assert.Equal(price * 1.005, trade.TradeList[2].Price, 6);

            AccountInfo account = agent.GetAccountInfo();
            Assert.Equal(10, account.GetFreeAmount(first), 6);
            Assert.Equal(100000, account.GetFreeAmount(second), 6);

            // At price × 0.9, below the best ask at price × 1.01, the buy cannot fill and rests,
            // freezing its cost: at 4000 that is 3600 frozen and 96400 free.
            MarketOrder resting = new MarketOrder() { TradePair = tradePair, Price = price * 0.9, AmountOriginal = 1 };
            Assert.True(agent.Buy(resting), "resting buy");
            Assert.False(string.IsNullOrEmpty(resting.OrderId));
            account = agent.GetAccountInfo();
            Assert.Equal(100000 - price * 0.9, account.GetFreeAmount(second), 6);
            Assert.Equal(price * 0.9, account.GetFrozenAmount(second), 6);

            // A new order carrying only the id, side, price and amount must be matched to the
            // resting one.
            MarketOrder found = new MarketOrder() { TradePair = tradePair, OrderId = resting.OrderId, Type = "bid", Price = resting.Price, AmountOriginal = 1 };
            Assert.True(agent.FetchOrderIdAndStatus(found, true, 10), "found again");
            Assert.Equal("open", found.Status);

            // Cancelling must move the whole frozen cost back to the free balance.
            Assert.True(agent.Cancel(resting), "cancel");
            account = agent.GetAccountInfo();
            Assert.Equal(100000, account.GetFreeAmount(second), 6);
            Assert.Equal(0, account.GetFrozenAmount(second), 6);

            // price × 1.015 is above the best ask at price × 1.01, whose amount of 1 covers 0.5,
            // so the order fills there at once: at 4000 the cost is 0.5 × 4040 = 2020.
            MarketOrder crossing = new MarketOrder() { TradePair = tradePair, Price = price * 1.015, AmountOriginal = 0.5 };
            Assert.True(agent.Buy(crossing), "crossing buy");
            Assert.Equal("closed", crossing.Status);
            account = agent.GetAccountInfo();
            Assert.Equal(10.5, account.GetFreeAmount(first), 6);
            Assert.Equal(100000 - 0.5 * price * 1.01, account.GetFreeAmount(second), 6);
            Assert.Equal(0, account.GetFrozenAmount(second), 6);

            // NewAgent puts this secret in both the secret key and the password, so whichever one
            // the connector uses is wrong.
            IMarketAgent wrong = StandIn.NewAgent(code, secret: "not-the-secret", viewer: viewer);
            // The login result is not checked here; the failure is read from the account call's
            // status.
            wrong.Login();
            Assert.Null(wrong.GetAccountInfo());
            Assert.False(wrong.StatusOfGetAccountInfo.Available);
            return wrong.StatusOfGetAccountInfo.LastErrorMsg;
        }
    }
}
