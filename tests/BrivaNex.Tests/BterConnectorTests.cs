/*
 * Runs ConnectorScenario on bter inside a StandIn scope and expects the sign error from getfunds,
 * then places two bids and reads the open orders back per pair.
 */
using BrivaNex.MarketEngines.MarketAgent;
using BrivaNex.MarketEngines.Model;
using BrivaNex.Tests.Support;
using Xunit;

namespace BrivaNex.Tests
{
    public class BterConnectorTests
    {
        [Fact]
        public void TradesThroughTheAgentAndReportsAWrongSign()
        {
            using (new StandIn(StandIn.State(StandIn.MarketState("bter", "BTC/CNY", 3000))))
            {
                ErrorMsg error = ConnectorScenario.Run("bter", "BTC/CNY", 3000);
                Assert.Equal("Error: invalid key or sign, please re-generate it from your account", error.Message);
                Assert.Equal("getfunds", error.Method);

                IMarketAgent agent = StandIn.NewAgent("bter");
                TradePair pair = TradePair.FromString("BTC/CNY");
                // Two bids are open, yet GetOrders with 1 as its last argument returns a single
                // order, and a pair with no orders gives an empty list, not null.
                Assert.True(agent.Buy(new MarketOrder() { TradePair = pair, Price = 2500, AmountOriginal = 1 }) && agent.Buy(new MarketOrder() { TradePair = pair, Price = 2400, AmountOriginal = 1 }));
                Assert.Single(agent.GetOrders(true, pair, 1));
                Assert.Empty(agent.GetOrders(true, TradePair.FromString("LTC/CNY")));
            }
        }
    }
}
