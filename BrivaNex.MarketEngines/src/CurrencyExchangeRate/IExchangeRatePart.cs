/*
 * A rate source with a Code and a currency list; success comes back as a bool and the rate through
 * the out parameter.
 */
using System.Collections.Generic;
using BrivaNex.MarketEngines.Model;

namespace BrivaNex.MarketEngines.CurrencyExchangeRate
{
    public interface IExchangeRatePart
    {
        string Code { get; set; }

        IList<CurrencyType> AllCurrency { get; set; }

        bool GetExchangeRate(CurrencyType fromCurrency, CurrencyType toCurrency, out double rate);
    }
}
