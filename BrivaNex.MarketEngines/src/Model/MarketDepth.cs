/*
 * Holds one snapshot of order book depth for a trade pair: bid and ask unit lists plus the time
 * the snapshot was made.
 */
using System;
using System.Collections.Generic;

namespace BrivaNex.MarketEngines.Model
{
    public class MarketDepth
    {
        /// <summary>
        /// MinValue stands for a depth whose time was never set; BtcEMarketAPI sets it to
        /// DateTime.Now when it builds one.
        /// </summary>
        private DateTime lastUpdatedDate = DateTime.MinValue;
        /// <summary>
        /// 产生市场深度的时间
        /// </summary>
        public DateTime LastUpdatedDate
        {
            get { return lastUpdatedDate; }
            set { lastUpdatedDate = value; }
        }

        /// <summary>
        /// Bids and asks stay null until assigned; nothing here creates empty lists.
        /// </summary>
        private IList<MarketDepthUnit> bids;
        /// <summary>
        /// 买单
        /// </summary>
        public IList<MarketDepthUnit> Bids
        {
            get { return bids; }
            set { bids = value; }
        }

        private IList<MarketDepthUnit> asks;
        /// <summary>
        /// 卖单
        /// </summary>
        public IList<MarketDepthUnit> Asks
        {
            get { return asks; }
            set { asks = value; }
        }
        /// <summary>
        /// 交易币种对
        /// </summary>
        public TradePair TradePair { get; set; }
    }
}
