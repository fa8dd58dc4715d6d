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
            }
        }
    }
}
