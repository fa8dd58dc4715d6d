/*
 * The application-wide rate store that MarketArea.RefreshRealExchangeRateFun fills and the agents
 * read. Currencies are keyed by ExchangeRateHelper.GetCurrencyString, so two codes it makes equal
 * have rate 1, and a pair stored only the other way round answers with its inverse. An unknown
 * pair answers null.
 */
using System;
using System.Collections.Generic;
using BrivaNex.MarketEngines.Model;

namespace BrivaNex.MarketEngines.CurrencyExchangeRate
{
    public static class ExchangeRateMgmt
    {
        private static readonly Dictionary<string, ExchangeRate> rates = new Dictionary<string, ExchangeRate>();

        private static string GetKey(CurrencyType fromCurrency, CurrencyType toCurrency)
        {
            return ExchangeRateHelper.GetCurrencyString(fromCurrency) + "/" + ExchangeRateHelper.GetCurrencyString(toCurrency);
        }

        public static ExchangeRate GetExchangeRate(CurrencyType fromCurrency, CurrencyType toCurrency)
        {
            if (ExchangeRateHelper.GetCurrencyString(fromCurrency) == ExchangeRateHelper.GetCurrencyString(toCurrency))
            {
                return new ExchangeRate() { Rate = 1, LastUpdatedDate = DateTime.Now };
            }
            lock (rates)
            {
                ExchangeRate rate;
                if (rates.TryGetValue(GetKey(fromCurrency, toCurrency), out rate))
                {
                    return rate;
                }
                if (rates.TryGetValue(GetKey(toCurrency, fromCurrency), out rate))
                {
                    return new ExchangeRate() { Rate = 1 / rate.Rate, LastUpdatedDate = rate.LastUpdatedDate };
                }
                return null;
            }
        }

        public static void SetExchangeRate(CurrencyType fromCurrency, CurrencyType toCurrency, ExchangeRate rate)
        {
            lock (rates)
            {
                rates.Remove(GetKey(toCurrency, fromCurrency));
                rates[GetKey(fromCurrency, toCurrency)] = rate;
            }
        }
    }
}
