/*
 * Runs ConnectorScenario against bitstamp's BTC/USD market at 600 and checks the error it reports:
 * the message "Invalid signature" for the method "balance".
 */
using BrivaNex.MarketEngines.Model;
using BrivaNex.Tests.Support;
using Xunit;

namespace BrivaNex.Tests
{
    public class BitStampConnectorTests
    {
        [Fact]
        public void TradesThroughTheAgentAndReportsAWrongSignature()
        {
            using (new StandIn(StandIn.State(StandIn.MarketState("bitstamp", "BTC/USD", 600))))
            {
                ErrorMsg error = ConnectorScenario.Run("bitstamp", "BTC/USD", 600);
                Assert.Equal("Invalid signature", error.Message);
                Assert.Equal("balance", error.Method);
            }
        }
    }
}
