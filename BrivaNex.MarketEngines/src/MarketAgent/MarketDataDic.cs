/*
 * Stores per-trade-pair data keyed by TradePair, so lookups depend on TradePair equality, which
 * compares the pairs' ToString text. DataRefreshFlagCounterDic specialises the store with three
 * int counters per pair: ticker, depth and trade. Ini creates a zeroed entry for each pair,
 * AddCounterValue changes one counter in place, and IsCounterMoreThanZero tests it. Unknown pairs
 * are ignored by the update and read as false.
 */
using System.Collections.Generic;
using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.CurrencyExchangeRate;
using BrivaNex.Utility;
using System.Windows.Forms;

namespace BrivaNex.MarketEngines.MarketAgent
{
    /// <summary>
    /// 市场公共信息数据(Key 是 交易对 , Value是数据值)
    /// </summary>
    public class MarketDataDic<T> : Dictionary<TradePair, T>
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="key">交易对</param>
        /// <returns>交易对信息数据</returns>
        public T GetData(TradePair key)
        {
            // A missing key gives default(T) instead of throwing; for reference types such as
            // DataRefreshFlagCounter that is null.
            if (this.ContainsKey(key))
                return this[key];
            else
                return default(T);
        }

        public void SetData(TradePair key, T data)
        {
            // Indexer assignment adds a new pair or overwrites the value of an existing one.
            this[key] = data;
        }
    }

    /// <summary>
    /// 市场公共信息数据(Key 是 交易对 , Value是数据刷新计数器对象)
    /// </summary>
    public class DataRefreshFlagCounterDic : MarketDataDic<DataRefreshFlagCounterDic.DataRefreshFlagCounter>
    {
        /// <summary>
        /// 类型
        /// </summary>
        public enum FlagCounterType
        {
            Depth,
            Trade,
            Ticker 
        }

        /// <summary>
        /// 实体      
        /// </summary>
        public class DataRefreshFlagCounter
        {
            public int RefreshTickerCounter;
            public int RefreshDepthCounter;
            public int RefreshTradeCounter;
        }

        public void Ini(IList<TradePair> tradePairList)
        { 
            foreach(TradePair tp in tradePairList)
            {
                // Add throws ArgumentException if the pair is already present, so calling Ini
                // twice or with a repeated pair fails part way.
                Add(tp, new DataRefreshFlagCounter()); 
            }
        }

        public bool IsCounterMoreThanZero(TradePair key, FlagCounterType flagCounterType)
        {
            DataRefreshFlagCounter value = GetData(key);
            // A pair with no entry counts as having no pending refresh.
            if (value == null) return false;
            switch (flagCounterType)
            {
                case FlagCounterType.Depth:
                    return value.RefreshDepthCounter > 0;
                 
                case FlagCounterType.Trade:
                    return value.RefreshTradeCounter > 0; 
                 
                case FlagCounterType.Ticker:
                    return value.RefreshTickerCounter > 0;
            }
            return false;
        }

        public void AddCounterValue(TradePair key,FlagCounterType flagCounterType, int value)
        {
            DataRefreshFlagCounter item = GetData(key);
            if (item != null)
            {
                switch (flagCounterType)
                {
                    case FlagCounterType.Depth:
                        // The counter object is a reference held in the dictionary, so changing it
                        // here changes the stored entry. A negative value lowers the counter:
                        // adding 2 and then -2 to Depth brings it back to 0, and
                        // IsCounterMoreThanZero returns false again.
                        item.RefreshDepthCounter += value;
                        break;
                    case FlagCounterType.Trade:
                        item.RefreshTradeCounter += value;
                        break;
                    case FlagCounterType.Ticker:
                        item.RefreshTickerCounter += value;
                        break;
                }
            }
        }
    }
}
