/*
 * Runs ConnectorScenario against cryptsy on BTC/USD inside a StandIn scope and checks that the
 * returned ErrorMsg holds the server's authorization message and getinfo as the failing method.
 */
using BrivaNex.MarketEngines.Model;
using BrivaNex.Tests.Support;
using Xunit;

namespace BrivaNex.Tests
{
    public class CryptsyConnectorTests
    {
        [Fact]
        public void TradesThroughTheAgentAndReportsAWrongSignature()
        {
            using (new StandIn(StandIn.State(StandIn.MarketState("cryptsy", "BTC/USD", 600))))
            {
                ErrorMsg error = ConnectorScenario.Run("cryptsy", "BTC/USD", 600);
                Assert.Equal("Unable to Authorize Request - Check Your Post Data", error.Message);
                Assert.Equal("getinfo", error.Method);
            }
        }
    }
}
