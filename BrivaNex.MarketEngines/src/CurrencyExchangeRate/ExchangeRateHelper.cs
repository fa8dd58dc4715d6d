/*
 * Gets the rate between two currencies from a fixed, ordered list of sources, trying each up to
 * three times and stopping at the first positive rate. GetCurrencyString normalizes currency
 * codes, and the getters also call it when they build their requests.
 */
using System.Collections.Generic;
using BrivaNex.MarketEngines.Model;

namespace BrivaNex.MarketEngines.CurrencyExchangeRate
{
    public class ExchangeRateHelper
    {
        /// <summary>
        /// Static and shared by every call. Its order is the fallback order, so a later source is
        /// asked only when every earlier one failed.
        /// </summary>
        private static IList<IExchangeRateGetter> ExchangeRateGetterList = new List<IExchangeRateGetter>()
        { 
            new YahooExchangeRateGetter(), new YahooExchangeRateGetter2(), new IP138ExchangeRateGetter()
        };

        /// <summary>
        /// Compares by Code: RUR yields the RUB string and CNH yields the CNY string, while any
        /// other currency keeps its own ToString().
        /// </summary>
        public static string GetCurrencyString(CurrencyType currency)
        {
            if (currency.Code == CurrencyType.RUR.Code)
            {
                return CurrencyType.RUB.ToString();
            }

            if (currency.Code == CurrencyType.CNH.Code)
            {
                return CurrencyType.CNY.ToString();
            }
            return currency.ToString();
        }

        //获取汇率
        public static double GetCurrencyRate(CurrencyType firstCurrency, CurrencyType secondCurrency)
        {
            // Compares the normalized strings, so RUR against RUB returns 1.0 without a request.
            if (GetCurrencyString(firstCurrency) == GetCurrencyString(secondCurrency))
            {
                return 1.0; 
            }
            double rate = 0.0;
            int errorTryCount = 0;
            foreach (IExchangeRateGetter exchangeRateGetter in ExchangeRateGetterList)
            {
                // Reset for each source; an exception or a rate of zero or below uses up one of
                // the three attempts.
                errorTryCount = 0;
                while (errorTryCount < 3)
                {
                    errorTryCount++;
                    try
                    {
                        rate = exchangeRateGetter.GetExchangeRate(firstCurrency, secondCurrency);
                        if (rate > 0.0)
                        {
                            break;
                        }
                    }
                    catch
                    {
                    }
                }
                if (rate > 0.0)
                {
                    break;
                }
            }
            // A value of zero or below means no source gave a positive rate.
            return rate;
        }
    }
}
