/*
 * Runs ConnectorScenario against huobi inside a StandIn scope and checks the returned ErrorMsg:
 * the server's message text, code 65, and get_account_info as the failing method.
 */
using BrivaNex.MarketEngines.Model;
using BrivaNex.Tests.Support;
using Xunit;

namespace BrivaNex.Tests
{
    public class HuoBiConnectorTests
    {
        [Fact]
        public void TradesThroughTheAgentAndReportsAWrongSignature()
        {
            using (new StandIn(StandIn.State(StandIn.MarketState("huobi", "BTC/CNY", 4000))))
            {
                ErrorMsg error = ConnectorScenario.Run("huobi", "BTC/CNY", 4000);
                Assert.Equal("签名错误", error.Message);
                Assert.Equal("65", error.Code);
                Assert.Equal("get_account_info", error.Method);
            }
        }
    }
}
