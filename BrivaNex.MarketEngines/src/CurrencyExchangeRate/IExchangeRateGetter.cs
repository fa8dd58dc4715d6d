/*
 * One rate source; exceptions or non-positive results count as failures in ExchangeRateHelper.
 */
using BrivaNex.MarketEngines.Model;

namespace BrivaNex.MarketEngines.CurrencyExchangeRate
{
    public interface IExchangeRateGetter
    {
        double GetExchangeRate(CurrencyType firstCurrency, CurrencyType secondCurrency);
    }
}
