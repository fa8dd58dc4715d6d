/*
 * Runs ConnectorScenario against chbtc inside a StandIn scope and checks the returned ErrorMsg:
 * code 1003, the server's own message text, and getAccountInfo as the failing method.
 */
using BrivaNex.MarketEngines.Model;
using BrivaNex.Tests.Support;
using Xunit;

namespace BrivaNex.Tests
{
    public class ChBtcConnectorTests
    {
        [Fact]
        public void TradesThroughTheAgentAndReportsAWrongSignature()
        {
            using (new StandIn(StandIn.State(StandIn.MarketState("chbtc", "BTC/CNY", 4000))))
            {
                ErrorMsg error = ConnectorScenario.Run("chbtc", "BTC/CNY", 4000);
                Assert.Equal("1003", error.Code);
                Assert.Equal("验证不通过", error.Message);
                Assert.Equal("getAccountInfo", error.Method);
            }
        }
    }
}
