/*
 * Holds one market's price snapshot and derives each price in yuan and in dollars from the stored
 * value, the quote currency and one exchange rate. Nothing is cached: every derived getter
 * recomputes from the current fields, so changing the rate or currency after the prices are set
 * changes all later reads. Only USD is tested, and any other Currency value is treated as already
 * in yuan.
 */
using System;

namespace BrivaNex.MarketEngines.Model
{
    public class MarketTicker
    {
        public string MarketCode { get; set; }
        public Double High { get; set; }
        public Double Low { get; set; }
        public Double Buy { get; set; }
        public Double Sell { get; set; }
        public Double Last { get; set; }
        /// <summary>
        /// Yuan per dollar: it multiplies the price in the Cny getters and divides it in the Usd
        /// getters.
        /// </summary>
        public double RmbUsdRate { get; set; }
        public CurrencyType Currency { get; set; }

        /// <summary>
        /// For a USD quote, a High of 100 at a rate of 6.5 gives 650.00, and Math.Round to two
        /// places rounds halves to even by default. Quotes in any other currency are returned
        /// unrounded.
        /// </summary>
        public Double HighCny
        {
            get
            {
                if (Currency == CurrencyType.USD)
                {
                    // While the rate is still 0, a USD quote converts to 0.
                    return Math.Round(High * RmbUsdRate, 2);
                }
                return High;
            }
        }
        /// <summary>
        /// The Low, Buy, Sell and Last Cny getters repeat the HighCny logic on their own field.
        /// </summary>
        public Double LowCny
        {
            get
            {
                if (Currency == CurrencyType.USD)
                {
                    return Math.Round(Low * RmbUsdRate, 2);
                }
                return Low;
            }
        }
        public Double BuyCny
        {
            get
            {
                if (Currency == CurrencyType.USD)
                {
                    return Math.Round(Buy * RmbUsdRate, 2);
                }
                return Buy;
            }
        }
        public Double SellCny
        {
            get
            {
                if (Currency == CurrencyType.USD)
                {
                    return Math.Round(Sell * RmbUsdRate, 2);
                }
                return Sell;
            }
        }
        public Double LastCny
        {
            get
            {
                if (Currency == CurrencyType.USD)
                {
                    return Math.Round(Last * RmbUsdRate, 2);
                }
                return Last;
            }
        }

        /// <summary>
        /// A USD quote is returned as stored and unrounded. Otherwise 650 at a rate of 6.5 gives
        /// 100.00.
        /// </summary>
        public Double HighUsd
        {
            get
            {
                if (Currency == CurrencyType.USD)
                {
                    return High;
                }
                // Guards the division, so an unset rate of 0 yields 0 rather than infinity or NaN.
                if (RmbUsdRate != 0)
                {
                    return Math.Round(High / RmbUsdRate, 2);
                }
                return 0;
            }
        }
        /// <summary>
        /// The Low, Buy, Sell and Last Usd getters repeat the HighUsd logic, with the same
        /// zero-rate fallback.
        /// </summary>
        public Double LowUsd
        {
            get
            {
                if (Currency == CurrencyType.USD)
                {
                    return Low;
                }
                if (RmbUsdRate != 0)
                {
                    return Math.Round(Low / RmbUsdRate, 2);
                }
                return 0;
            }
        }
        public Double BuyUsd
        {
            get
            {
                if (Currency == CurrencyType.USD)
                {
                    return Buy;
                }
                if (RmbUsdRate != 0)
                {
                    return Math.Round(Buy / RmbUsdRate, 2);
                }
                return 0;
            }
        }
        public Double SellUsd
        {
            get
            {
                if (Currency == CurrencyType.USD)
                {
                    return Sell;
                }
                if (RmbUsdRate != 0)
                {
                    return Math.Round(Sell / RmbUsdRate, 2);
                }
                return 0;
            }
        }
        public Double LastUsd
        {
            get
            {
                if (Currency == CurrencyType.USD)
                {
                    return Last;
                }
                if (RmbUsdRate != 0)
                {
                    return Math.Round(Last / RmbUsdRate, 2);
                }
                return 0;
            }
        }

        /// <summary>
        /// Volume has no currency conversion and is kept as set.
        /// </summary>
        public Double Volume { get; set; }
        public DateTime LastUpdatedDate { get; set; }
        public TradePair TradePair { get; set; }
    }
}
