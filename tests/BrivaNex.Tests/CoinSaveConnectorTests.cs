/*
 * Runs ConnectorScenario against coinsave inside a StandIn scope and checks that the returned
 * ErrorMsg carries the server's message text and balance as the failing method.
 */
using BrivaNex.MarketEngines.Model;
using BrivaNex.Tests.Support;
using Xunit;

namespace BrivaNex.Tests
{
    public class CoinSaveConnectorTests
    {
        [Fact]
        public void TradesThroughTheAgentAndReportsAWrongSignature()
        {
            using (new StandIn(StandIn.State(StandIn.MarketState("coinsave", "BTC/CNY", 4000))))
            {
                ErrorMsg error = ConnectorScenario.Run("coinsave", "BTC/CNY", 4000);
                Assert.Equal("签名错误", error.Message);
                Assert.Equal("balance", error.Method);
            }
        }
    }
}
