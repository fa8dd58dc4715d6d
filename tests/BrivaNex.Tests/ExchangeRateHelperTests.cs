using System;
using BrivaNex.MarketEngines.CurrencyExchangeRate;
using BrivaNex.MarketEngines.Model;
using BrivaNex.Tests.Support;
using Xunit;

namespace BrivaNex.Tests
{
    public class ExchangeRateHelperTests
    {
        [Fact]
        public void GetsARateThroughTheGettersAndOneForEqualCurrencies()
        {
            using (new StandIn(StandIn.State()))
            {
                Assert.Equal(6.2, ExchangeRateHelper.GetCurrencyRate(CurrencyType.USD, CurrencyType.CNY), 6);
                Assert.Equal(1.0, ExchangeRateHelper.GetCurrencyRate(CurrencyType.CNH, CurrencyType.CNY));
                Assert.Equal(6.2, new IP138ExchangeRateGetter().GetExchangeRate(CurrencyType.USD, CurrencyType.CNY), 6);
            }
        }

        [Fact]
        public void FallsBackToTheNextGetterWhenOneFails()
        {
            // The quotes site names a pair by two three-letter codes and =X, so DOGECNY=X is no
            // symbol there; the second site takes each currency in a field of its own.
            using (new StandIn("{\"rates\": {\"DOGE/CNY\": 0.0025}, \"markets\": {}}"))
            {
                Assert.ThrowsAny<Exception>(() => new YahooExchangeRateGetter().GetExchangeRate(CurrencyType.DOGE, CurrencyType.CNY));
                Assert.Equal(0.0025, ExchangeRateHelper.GetCurrencyRate(CurrencyType.DOGE, CurrencyType.CNY), 8);
            }
        }
    }
}
