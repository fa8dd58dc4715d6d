/*
 * Requests a plain-text quote with a GET, joining both normalized codes and the =X suffix into one
 * symbol, then parses the whole body as a double.
 */
using BrivaNex.Utility;
using BrivaNex.MarketEngines.Model;

namespace BrivaNex.MarketEngines.CurrencyExchangeRate
{
    public class YahooExchangeRateGetter : IExchangeRateGetter
    {

        #region IExchangeRateGetter 成员

        public double GetExchangeRate(CurrencyType firstCurrency, CurrencyType secondCurrency)
        {
            string exchangeRateUrl = string.Format("http://download.finance.yahoo.com/d/quotes.html?s={0}{1}=X&f=l1",
                                                        ExchangeRateHelper.GetCurrencyString(firstCurrency),
                                                        ExchangeRateHelper.GetCurrencyString(secondCurrency));
            string resultText = WebPageGetter.GetWebPage(exchangeRateUrl, "get", false);
            // A body that is not a number throws, which ExchangeRateHelper treats as one failed
            // attempt.
            return double.Parse(resultText);
        }

        #endregion
    }
}
