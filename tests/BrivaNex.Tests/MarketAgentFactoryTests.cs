/*
 * Checks that StandIn.NewAgent returns, for each of twelve market codes, an agent of the matching
 * class whose Market.MarketCode equals the code and whose SupportedTradePairs is not empty. An
 * unknown code must throw an Exception whose message names it.
 */
using System;
using BrivaNex.MarketEngines.MarketAgent;
using BrivaNex.Tests.Support;
using Xunit;

namespace BrivaNex.Tests
{
    public class MarketAgentFactoryTests
    {
        /// <summary>
        /// Each InlineData row runs as its own test case, so a newly added market code needs a row
        /// here with its agent class.
        /// </summary>
        [Theory]
        [InlineData("btcchina", typeof(MarketEngines.MarketAgent.BtcChina.BtcChinaMarketAgent))]
        [InlineData("okcoin", typeof(MarketEngines.MarketAgent.OkCoin.OkCoinMarketAgent))]
        [InlineData("chbtc", typeof(MarketEngines.MarketAgent.ChBtc.ChBtcMarketAgent))]
        [InlineData("huobi", typeof(MarketEngines.MarketAgent.HuoBi.HuoBiMarketAgent))]
        [InlineData("btctrade", typeof(MarketEngines.MarketAgent.BtcTrade.BtcTradeMarketAgent))]
        [InlineData("fxbtc", typeof(MarketEngines.MarketAgent.FxBtc.FxBtcMarketAgent))]
        [InlineData("btc-e", typeof(MarketEngines.MarketAgent.BtcE.BtcEMarketAgent))]
        [InlineData("bter", typeof(MarketEngines.MarketAgent.Bter.BterMarketAgent))]
        [InlineData("bitstamp", typeof(MarketEngines.MarketAgent.BitStamp.BitStampMarketAgent))]
        [InlineData("cryptsy", typeof(MarketEngines.MarketAgent.Cryptsy.CryptsyMarketAgent))]
        [InlineData("bitfinex", typeof(MarketEngines.MarketAgent.BitFinex.BitFinexMarketAgent))]
        [InlineData("coinsave", typeof(MarketEngines.MarketAgent.CoinSave.CoinSaveMarketAgent))]
        public void MakesTheAgentTheCodeNames(string code, Type agentType)
        {
            IMarketAgent agent = StandIn.NewAgent(code);
            Assert.IsType(agentType, agent);
            Assert.Equal(code, agent.Market.MarketCode);
            Assert.NotEmpty(agent.SupportedTradePairs);
        }

        [Fact]
        public void ThrowsNamingAnUnknownCode()
        {
            // Assert.Throws demands the exact Exception type, so the factory throwing a more
            // specific exception type would fail this test.
            Exception ex = Assert.Throws<Exception>(() => StandIn.NewAgent("mtgox"));
            Assert.Contains("mtgox", ex.Message);
        }
    }
}
