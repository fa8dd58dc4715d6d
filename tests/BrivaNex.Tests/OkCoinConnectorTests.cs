using BrivaNex.MarketEngines.Model;
using BrivaNex.Tests.Support;
using Xunit;

namespace BrivaNex.Tests
{
    public class OkCoinConnectorTests
    {
        [Fact]
        public void TradesThroughTheAgentAndReportsAWrongSignature()
        {
            using (new StandIn(StandIn.State(StandIn.MarketState("okcoin", "BTC/CNY", 4000))))
            {
                ErrorMsg error = ConnectorScenario.Run("okcoin", "BTC/CNY", 4000);
                Assert.Equal("10007", error.Code);
                Assert.Equal("签名不匹配", error.Message);
                Assert.Equal("userinfo", error.Method);
            }
        }
    }
}
