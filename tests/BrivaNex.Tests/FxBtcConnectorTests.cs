using BrivaNex.MarketEngines.Model;
using BrivaNex.Tests.Support;
using Xunit;

namespace BrivaNex.Tests
{
    public class FxBtcConnectorTests
    {
        [Fact]
        public void TradesThroughTheAgentAndReportsAWrongPassword()
        {
            using (new StandIn(StandIn.State(StandIn.MarketState("fxbtc", "BTC/CNY", 4200))))
            {
                ErrorMsg error = ConnectorScenario.Run("fxbtc", "BTC/CNY", 4200);
                Assert.Equal("Invalid token", error.Message);
                Assert.Equal("get_info", error.Method);
            }
        }
    }
}
