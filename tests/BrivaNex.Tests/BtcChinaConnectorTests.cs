/*
 * Runs ConnectorScenario against a btcchina agent inside a StandIn scope and checks the ErrorMsg
 * it returns: the message carries "(401)" and the failing method is getAccountInfo. It then builds
 * a second agent and repeats login and a buy under the de-DE culture, where 2700.5 and 0.5 are
 * written with a comma when formatted by culture.
 */
using System.Globalization;
using System.Threading;
using BrivaNex.MarketEngines.MarketAgent;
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

                // A decimal comma in the machine's culture must not reach the signed parameters.
                IMarketAgent agent = StandIn.NewAgent("btcchina");
                // The culture is saved before the switch and put back in finally, because
                // CurrentCulture belongs to the runner's thread and would otherwise carry into
                // later tests.
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    Assert.True(agent.Login());
                    Assert.True(agent.Buy(new MarketOrder() { TradePair = TradePair.FromString("BTC/CNY"), Price = 2700.5, AmountOriginal = 0.5 }));
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }
            }
        }
    }
}
