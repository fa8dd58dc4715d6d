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
            }
        }
    }
}
