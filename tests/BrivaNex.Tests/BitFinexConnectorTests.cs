using System.Linq;
using BrivaNex.MarketEngines.MarketAgent;
using BrivaNex.MarketEngines.Model;
using BrivaNex.Tests.Support;
using Xunit;

namespace BrivaNex.Tests
{
    public class BitFinexConnectorTests
    {
        [Fact]
        public void TradesThroughTheAgentAndReportsAWrongSignature()
        {
            using (new StandIn(StandIn.State(StandIn.MarketState("bitfinex", "BTC/USD", 400))))
            {
                ErrorMsg error = ConnectorScenario.Run("bitfinex", "BTC/USD", 400);
                Assert.Equal("Invalid X-BFX-SIGNATURE.", error.Message);
                Assert.Equal("balances", error.Method);

                // The walk leaves a filled and a cancelled order, newest first: only a list of all orders holds them, and only for their pair.
                IMarketAgent agent = StandIn.NewAgent("bitfinex");
                TradePair pair = TradePair.FromString("BTC/USD");
                Assert.Empty(agent.GetOrders(true, pair));
                Assert.Equal(new[] { "closed", "cancelled" }, agent.GetOrders(false, pair).Select(o => o.Status));
                Assert.Single(agent.GetOrders(false, pair, 1));
                Assert.Empty(agent.GetOrders(false, TradePair.FromString("LTC/USD")));
            }
        }
    }
}
