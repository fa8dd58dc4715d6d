using BrivaNex.MarketEngines.MarketAgent;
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
                // A refused password leaves the connector without a token, so its account calls fail before they are sent.
                ErrorMsg error = ConnectorScenario.Run("fxbtc", "BTC/CNY", 4200);
                Assert.Equal(ErrorMsg.ClientUnKonwErrorCode, error.Code);
                Assert.Equal("GetAccountInfo", error.Method);

                IMarketAgent wrong = StandIn.NewAgent("fxbtc", secret: "not-the-password");
                Assert.False(wrong.Login());
                Assert.Equal("没有获取到token", wrong.StatusOfLogin.LastErrorMsg.Message);
            }
        }
    }
}
