using System;
using System.Collections.Generic;
using System.Linq;
using BrivaNex.MarketEngines.MarketAgent;
using BrivaNex.MarketEngines.Model;
using BrivaNex.Tests.Support;
using BrivaNex.Utility;
using Xunit;

namespace BrivaNex.Tests
{
    public class TradingRuleTests
    {
        [Fact]
        public void SafePricesReachDeepEnoughForTheQuantityAndRecentTrades()
        {
            using (new StandIn(StandIn.State(StandIn.MarketState("bitstamp", "BTC/USD", 600))))
            {
                IMarketAgent agent = StandIn.NewAgent("bitstamp");
                TradePair pair = agent.HedgeTradePair;
                Assert.True(agent.RefreshMarketDepth(pair));
                Assert.True(agent.RefreshMarketTrade(pair));

                // 0.85 traded over the 90 seconds between the first and the last trade, scaled to SafeTime (5 s).
                Assert.InRange(agent.GetTradeQtyWithInTime(pair, 5, MarketTradeUnit.MarketTradeUnitType.Buy), 0.046, 0.048);

                double safeQty;
                int depthNum;
                // 1.5 plus the 20 % safety rate plus the recent quantity needs the second level on each side.
                Assert.Equal(612.01, agent.GetSafeBuyPrice(pair, 1.5, out safeQty, out depthNum), 6);
                Assert.Equal(2, depthNum);
                Assert.InRange(safeQty, 1.846, 1.848);
                // Likewise, 587.99 is 0.01 below the second bid at 600 × 0.98 = 588.
                Assert.Equal(587.99, agent.GetSafeSellPrice(pair, 1.5, out safeQty, out depthNum), 6);
                Assert.Equal(2, depthNum);
                // More than the whole book gives no price.
                Assert.Equal(0, agent.GetSafeSellPrice(pair, 10, out safeQty, out depthNum));
                Assert.Equal(0, depthNum);
            }
        }

        [Fact]
        public void RecentQuantityTakesOneSideOfTheLastHundredTradesOverTheirOwnSpan()
        {
            IMarketAgent agent = StandIn.NewAgent("okcoin");
            TradePair pair = TradePair.FromString("BTC/CNY");
            DateTime start = DateTime.Now.AddMinutes(-10);
            // One trade a second, buys of 1 and sells of 3 in turn: the last 100 span 99 seconds.
            agent.MarketTradeDic[pair] = new MarketTrade()
            {
                TradeList = Enumerable.Range(0, 150).Select(i => new MarketTradeUnit() { Date = start.AddSeconds(i), Amount = i % 2 == 0 ? 1 : 3, Type = i % 2 == 0 ? MarketTradeUnit.MarketTradeUnitType.Buy : MarketTradeUnit.MarketTradeUnitType.Sell }).ToList()
            };
            // Indices 50 to 149 hold 50 buys of 1 and 50 sells of 3; scaled to 5 seconds, the buys
            // give 5 × 50 / 99 ≈ 2.53.
            Assert.Equal(5 * 50 / 99.0, agent.GetTradeQtyWithInTime(pair, 5, MarketTradeUnit.MarketTradeUnitType.Buy), 9);
            Assert.Equal(5 * 150 / 99.0, agent.GetTradeQtyWithInTime(pair, 5, MarketTradeUnit.MarketTradeUnitType.Sell), 9);
        }

        [Fact]
        public void HedgeDepthPricesAtOrBelowOneHundredAreNotShifted()
        {
            IMarketAgent agent = StandIn.NewAgent("bitstamp");
            agent.MarketDepthForHedge = new MarketDepth()
            {
                Asks = new List<MarketDepthUnit>() { new MarketDepthUnit() { Price = 0.02, Amount = 5 }, new MarketDepthUnit() { Price = 0.03, Amount = 10 } },
                Bids = new List<MarketDepthUnit>() { new MarketDepthUnit() { Price = 0.019, Amount = 5 }, new MarketDepthUnit() { Price = 0.018, Amount = 10 } }
            };
            double safeQty;
            int depthNum;
            // Quantity 6 with no safety rate; the minimum safe quantity 2 does not apply.
            Assert.Equal(0.03, agent.GetSafeBuyPriceForHedge(0, 6, 0, 2, out safeQty, out depthNum));
            Assert.Equal(6, safeQty);
            Assert.Equal(0.018, agent.GetSafeSellPriceForHedge(0, 6, 0, 2, out safeQty, out depthNum));
            // The minimum safe quantity and the excluded quantity raise what must be covered.
            Assert.Equal(0.02, agent.GetSafeBuyPriceForHedge(1, 0.5, 0, 2, out safeQty, out depthNum));
            Assert.Equal(3, safeQty);
        }

        [Fact]
        public void FeesFollowTheirTypeAndHedgingNeedsARunningLoggedInAgentWithWorkingOrders()
        {
            using (new StandIn(StandIn.State(StandIn.MarketState("bitstamp", "BTC/USD", 600))))
            {
                IMarketAgent agent = StandIn.NewAgent("bitstamp");
                // The buy fee is a percent, so 0.2 % of 1000 is 2, while the sell fee is a flat
                // 0.5 whatever the value.
                Assert.Equal(2, agent.GetBuyFee(1000), 9);
                Assert.Equal(0.5, agent.GetSellFee(1000), 9);

                Assert.False(agent.CanCalHedgePair());
                Assert.False(agent.CanMakeHedgeTrade());
                agent.Status = AutoJobStatus.Running;
                Assert.False(agent.CanCalHedgePair());
                Assert.False(agent.CanMakeHedgeTrade());
                // A session whose LoginFlag is false keeps both checks false even while Running.
                agent.MarketSession = new MarketSession() { LoginFlag = false };
                Assert.False(agent.CanCalHedgePair());
                Assert.False(agent.CanMakeHedgeTrade());
                Assert.True(agent.Login());
                // Running plus a logged-in session is enough to calculate, but trading also needs
                // both order checks to have passed.
                Assert.True(agent.CanCalHedgePair());
                Assert.False(agent.CanMakeHedgeTrade());
                Assert.True(agent.CheckOfBuyOrder());
                Assert.False(agent.CanMakeHedgeTrade());
                Assert.True(agent.CheckOfSellOrder());
                Assert.True(agent.CanMakeHedgeTrade());
            }
        }
    }
}
