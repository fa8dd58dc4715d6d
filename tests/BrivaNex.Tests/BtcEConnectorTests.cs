/*
 * Drives one btc-e agent inside a StandIn scope through login, ticker, depth, trades and balances.
 * It then places a resting bid that is found open, cancelled and refunded, and a crossing bid that
 * fills at once. Last, an agent built with a wrong secret records its getInfo failure in
 * StatusOfGetAccountInfo.
 */
using BrivaNex.MarketEngines.MarketAgent;
using BrivaNex.MarketEngines.Model;
using BrivaNex.Tests.Support;
using Xunit;

namespace BrivaNex.Tests
{
    /// <summary>
    /// The walk of ConnectorScenario written out, because getInfo reports only the funds free for
    /// trading: what an open order reserves shows nowhere but in that order, never as frozen.
    /// </summary>
    public class BtcEConnectorTests
    {
        [Fact]
        public void TradesThroughTheAgentAndReportsAWrongSign()
        {
            using (new StandIn(StandIn.State(StandIn.MarketState("btc-e", "BTC/USD", 800))))
            {
                TradePair pair = TradePair.FromString("BTC/USD");
                IMarketAgent agent = StandIn.NewAgent("btc-e");
                Assert.True(agent.Login() && agent.MarketSession.LoginFlag);

                MarketTicker ticker = agent.GetTicker(pair);
                // The state built around 800 gives last 804, buy 792 and sell 808, and the depth
                // levels checked at index 0 and 2 move outward by 16 on each side: asks 808 to
                // 824, bids 792 to 776.
                Assert.Equal(new[] { 804.0, 792, 808 }, new[] { ticker.Last, ticker.Buy, ticker.Sell });
                Assert.True(agent.RefreshMarketDepth(pair));
                MarketDepth depth = agent.MarketDepthDic[pair];
                Assert.Equal(new[] { 808.0, 824, 792, 776 }, new[] { depth.Asks[0].Price, depth.Asks[2].Price, depth.Bids[0].Price, depth.Bids[2].Price });
                MarketTrade trade = agent.GetMarketTrade(pair);
                Assert.Equal(new[] { 3, 800.0, 804 }, new[] { trade.TradeList.Count, trade.TradeList[0].Price, trade.TradeList[2].Price });
                AccountInfo account = agent.GetAccountInfo();
                Assert.Equal(new[] { 10.0, 100000 }, new[] { account.GetFreeAmount(pair.FirstCurrency), account.GetFreeAmount(pair.SecondCurrency) });

                MarketOrder resting = new MarketOrder() { TradePair = pair, Price = 720, AmountOriginal = 1 };
                Assert.True(agent.Buy(resting) && !string.IsNullOrEmpty(resting.OrderId));
                // Free USD drops by price times amount, 1 × 720, from 100000 to 99280 as soon as
                // the bid rests, and the cancel brings it back to exactly 100000.
                Assert.Equal(100000 - 720, agent.GetAccountInfo().GetFreeAmount(pair.SecondCurrency), 6);
                // A new order object holding only the id, side, price and amount is enough for
                // FetchOrderIdAndStatus to fill in its Status.
                MarketOrder found = new MarketOrder() { TradePair = pair, OrderId = resting.OrderId, Type = "bid", Price = 720, AmountOriginal = 1 };
                Assert.True(agent.FetchOrderIdAndStatus(found, true, 10));
                Assert.Equal("open", found.Status);
                Assert.True(agent.Cancel(resting));
                Assert.Equal("cancelled", agent.GetOrder(pair, resting.OrderId).Status);
                Assert.Equal(100000, agent.GetAccountInfo().GetFreeAmount(pair.SecondCurrency), 6);

                // 812 is above the best ask of 808, so the bid closes at once; the account then
                // shows 10 + 0.5 = 10.5 BTC and 100000 − 404 USD, where 404 = 0.5 × 808, the ask
                // price and not the 812 limit.
                MarketOrder crossing = new MarketOrder() { TradePair = pair, Price = 812, AmountOriginal = 0.5 };
                Assert.True(agent.Buy(crossing));
                Assert.Equal("closed", crossing.Status);
                account = agent.GetAccountInfo();
                Assert.Equal(new[] { 10.5, 100000 - 404 }, new[] { account.GetFreeAmount(pair.FirstCurrency), account.GetFreeAmount(pair.SecondCurrency) });

                // With a secret the server rejects, GetAccountInfo returns null instead of
                // throwing, and the server's message and the method name are kept in LastErrorMsg.
                IMarketAgent wrong = StandIn.NewAgent("btc-e", secret: "not-the-secret");
                Assert.Null(wrong.GetAccountInfo());
                Assert.False(wrong.StatusOfGetAccountInfo.Available);
                Assert.Equal("invalid sign", wrong.StatusOfGetAccountInfo.LastErrorMsg.Message);
                Assert.Equal("getInfo", wrong.StatusOfGetAccountInfo.LastErrorMsg.Method);
            }
        }
    }
}
