/*
 * Checks three sources of exchange rates. Hedge orders read the static ExchangeRateMgmt store, a
 * MarketArea thread refreshes that store from the rate sites until its stop flag is set, and
 * MarketExchangeRatePart answers only from a ticker its agent has already refreshed. The store is
 * static, so a rate set in one test stays for the others; each test that reads USD/CNY first
 * stores its own value.
 */
using System;
using System.Threading;
using BrivaNex.MarketEngines.CurrencyExchangeRate;
using BrivaNex.MarketEngines.MarketAgent;
using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.TradeMgmt;
using BrivaNex.Tests.Support;
using Xunit;

namespace BrivaNex.Tests
{
    public class ExchangeRateTests
    {
        [Fact]
        public void HedgeOrdersTakeTheStoredRateToTheLocalCurrency()
        {
            IMarketAgent agent = StandIn.NewAgent("bitstamp");
            ExchangeRateMgmt.SetExchangeRate(CurrencyType.USD, CurrencyType.CNY, new ExchangeRate() { Rate = 6.1, LastUpdatedDate = DateTime.Now.AddHours(-1) });

            agent.HedgeCurrency = CurrencyType.USD;
            // With USD as the hedge currency, a CNY order takes the stored 6.1 and a USD order
            // takes 1; with a CNY hedge the rate inverts to 1/6.1 ≈ 0.1639; with a CNH hedge, a
            // CNY order gets 1.
            Assert.Equal(6.1, agent.NewHedgeOrder(CurrencyType.CNY).RateToLocal, 9);
            Assert.Equal(1, agent.NewHedgeOrder(CurrencyType.USD).RateToLocal);
            agent.HedgeCurrency = CurrencyType.CNY;
            Assert.Equal(1 / 6.1, agent.NewHedgeOrder(CurrencyType.USD).RateToLocal, 9);
            agent.HedgeCurrency = CurrencyType.CNH;
            Assert.Equal(1, agent.NewHedgeOrder(CurrencyType.CNY).RateToLocal);
            // No HKD to AUD rate was ever stored, so the store answers null.
            Assert.Null(ExchangeRateMgmt.GetExchangeRate(CurrencyType.HKD, CurrencyType.AUD));
        }

        [Fact]
        public void TheAreaFillsTheStoreFromTheRateSitesUntilTold()
        {
            using (new StandIn(StandIn.State()))
            {
                // The seeded 6.1 is an hour old, so finding 6.2 later shows the thread really
                // replaced it.
                ExchangeRateMgmt.SetExchangeRate(CurrencyType.USD, CurrencyType.CNY, new ExchangeRate() { Rate = 6.1, LastUpdatedDate = DateTime.Now.AddHours(-1) });
                MarketArea area = new MarketArea();
                area.AddMarketAgent(StandIn.NewAgent("bitstamp", area: area));
                area.AddMarketAgent(StandIn.NewAgent("btcchina", area: area));
                area.ThreadRefreshRmbUsdRate.Start();

                DateTime deadline = DateTime.Now.AddSeconds(30);
                // A rate counts as fresh when stored within the last minute; the loop polls every
                // 100 ms for at most 30 seconds until both USD and EUR are fresh.
                Func<CurrencyType, bool> fresh = from => { ExchangeRate rate = ExchangeRateMgmt.GetExchangeRate(from, CurrencyType.CNY); return rate != null && rate.LastUpdatedDate > DateTime.Now.AddMinutes(-1); };
                while (DateTime.Now < deadline && !(fresh(CurrencyType.USD) && fresh(CurrencyType.EUR)))
                {
                    Thread.Sleep(100);
                }
                // The stop flag ends the refresh loop, and Join with a 10 second limit fails the
                // test if the thread keeps running.
                area.RefreshRateStopFlag = true;
                Assert.True(area.ThreadRefreshRmbUsdRate.Join(10000), "stops when told");
                Assert.Equal(6.2, ExchangeRateMgmt.GetExchangeRate(CurrencyType.USD, CurrencyType.CNY).Rate, 6);
                Assert.Equal(7.75, ExchangeRateMgmt.GetExchangeRate(CurrencyType.EUR, CurrencyType.CNY).Rate, 6);
            }
        }

        [Fact]
        public void AMarketPartAnswersFromTheAgentsRefreshedTicker()
        {
            using (new StandIn(StandIn.State(StandIn.MarketState("bitstamp", "BTC/USD", 600))))
            {
                IMarketAgent agent = StandIn.NewAgent("bitstamp");
                MarketExchangeRatePart part = new MarketExchangeRatePart(agent);
                double rate;
                // No ticker has been refreshed yet, so the part has nothing to answer from and
                // returns false.
                Assert.False(part.GetExchangeRate(CurrencyType.BTC, CurrencyType.USD, out rate));

                Assert.True(agent.RefreshMarketTicker(agent.HedgeTradePair));
                Assert.True(part.GetExchangeRate(CurrencyType.BTC, CurrencyType.USD, out rate));
                // The refreshed BTC/USD ticker gives 603, the reverse direction gives its
                // reciprocal 1/603, and LTC/USD, a pair the agent's ticker does not cover, stays
                // false.
                Assert.Equal(603, rate, 6);
                Assert.True(part.GetExchangeRate(CurrencyType.USD, CurrencyType.BTC, out rate));
                Assert.Equal(1 / 603.0, rate, 9);
                Assert.False(part.GetExchangeRate(CurrencyType.LTC, CurrencyType.USD, out rate));
            }
        }
    }
}
