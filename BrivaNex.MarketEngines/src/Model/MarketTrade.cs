/*
 * Holds the trades of one TradePair together with the time they were last updated.
 */
using System;
using System.Collections.Generic;

namespace BrivaNex.MarketEngines.Model
{
    public class MarketTrade
    {
        public DateTime LastUpdatedDate
        {
            get { return lastUpdatedDate; }
            set { lastUpdatedDate = value; }
        }

        public IList<MarketTradeUnit> TradeList
        {
            get { return tradeList; }
            set { tradeList = value; }
        }

        public TradePair TradePair
        {
            get;
            set;
        }

        /// <summary>
        /// Starts at DateTime.MinValue until assigned, and tradeList starts null, so readers of
        /// TradeList must allow for a null list.
        /// </summary>
        private DateTime lastUpdatedDate = DateTime.MinValue;
        private IList<MarketTradeUnit> tradeList;
        public MarketTrade()
        {
        }
    }
}
