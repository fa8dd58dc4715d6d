/*
 * Offers one market agent's prices as exchange rates: the rate from one currency to the other is
 * the last price of that pair in the agent's refreshed tickers, or its inverse for the reversed
 * pair.
 */
using System.Collections.Generic;
using BrivaNex.MarketEngines.MarketAgent;
using BrivaNex.MarketEngines.Model;

namespace BrivaNex.MarketEngines.CurrencyExchangeRate
{
    public class MarketExchangeRatePart : IExchangeRatePart
    {
        private readonly IMarketAgent marketAgent;

        public MarketExchangeRatePart(IMarketAgent marketAgent)
        {
            this.marketAgent = marketAgent;
            Code = marketAgent.Market.MarketCode;
            // Each currency of the supported pairs is listed once, in order of first appearance:
            // pairs BTC/CNY then LTC/CNY give BTC, CNY, LTC.
            AllCurrency = new List<CurrencyType>();
            foreach (TradePair tradePair in marketAgent.SupportedTradePairs)
            {
                if (!AllCurrency.Contains(tradePair.FirstCurrency))
                {
                    AllCurrency.Add(tradePair.FirstCurrency);
                }
                if (!AllCurrency.Contains(tradePair.SecondCurrency))
                {
                    AllCurrency.Add(tradePair.SecondCurrency);
                }
            }
        }

        public string Code { get; set; }

        public IList<CurrencyType> AllCurrency { get; set; }

        public bool GetExchangeRate(CurrencyType fromCurrency, CurrencyType toCurrency, out double rate)
        {
            // The pair as asked is tried first; a missing ticker or a Last of zero or less counts
            // as no rate.
            MarketTicker ticker = marketAgent.MarketTickerDic.GetData(new TradePair(fromCurrency, toCurrency));
            if (ticker != null && ticker.Last > 0)
            {
                rate = ticker.Last;
                return true;
            }
            // Reversed pair: a ticker LTC/CNY with Last 40, asked for CNY to LTC, gives 1 / 40 =
            // 0.025; the Last > 0 check keeps this from dividing by zero.
            ticker = marketAgent.MarketTickerDic.GetData(new TradePair(toCurrency, fromCurrency));
            if (ticker != null && ticker.Last > 0)
            {
                rate = 1 / ticker.Last;
                return true;
            }
            // Neither direction has a usable price: rate is 0, and the caller must go by the false
            // result.
            rate = 0;
            return false;
        }
    }
}
