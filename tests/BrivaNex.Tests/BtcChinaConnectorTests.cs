using BrivaNex.MarketEngines.Model;
using BrivaNex.Tests.Support;
using Xunit;

namespace BrivaNex.Tests
{
    public class BtcChinaConnectorTests
    {
        [Fact]
        public void TradesThroughTheAgentAndReportsAWrongSignature()
        {
            using (new StandIn(StandIn.State(StandIn.MarketState("btcchina", "BTC/CNY", 3000))))
            {
                ErrorMsg error = ConnectorScenario.Run("btcchina", "BTC/CNY", 3000);
                Assert.Contains("(401)", error.Message);
                Assert.Equal("getAccountInfo", error.Method);
            }
        }
    }
}
