// PLACEHOLDER - replaced by the connector's helper
using System; using System.Collections.Generic; using BrivaNex.MarketEngines.Model;
namespace BrivaNex.MarketEngines.MarketAgent.CoinSave
{
    public class CoinSaveMarketAPI : MarketAPIBase, IMarketAPI
    {
        public CoinSaveMarketAPI(Market market, MarketAccount marketAccount, MarketSetting marketSetting) : base(market, marketAccount, marketSetting) { }
        protected override string TradePairSplitStr { get { return "_"; } }
        public IList<TradePair> SupportedTradePairs { get { return new List<TradePair> { new TradePair(CurrencyType.BTC, CurrencyType.CNY) }; } }
        public bool CanGetAllTickers { get { return false; } }
        public MarketTicker GetTicker(TradePair tradePair, out ErrorMsg errorMsg) { throw new NotImplementedException(); }
        public IList<MarketTicker> GetAllTickers(out ErrorMsg errorMsg) { throw new NotImplementedException(); }
        public AccountInfo GetAccountInfo(out ErrorMsg errorMsg) { throw new NotImplementedException(); }
        public IList<BTCTransaction> GetBTCTransactions(string type, int limitCount, out ErrorMsg errorMsg) { throw new NotImplementedException(); }
        public MarketOrder GetOrder(TradePair tradePair, string orderId, out ErrorMsg errorMsg) { throw new NotImplementedException(); }
        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, out ErrorMsg errorMsg) { throw new NotImplementedException(); }
        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, int maxCount, out ErrorMsg errorMsg) { throw new NotImplementedException(); }
        public MarketDepth GetMarketDepth(TradePair tradePair, out ErrorMsg errorMsg) { throw new NotImplementedException(); }
        public MarketTrade GetMarketTrade(TradePair tradePair, out ErrorMsg errorMsg) { throw new NotImplementedException(); }
        public bool BuyOrder(MarketOrder order, out ErrorMsg errorMsg) { throw new NotImplementedException(); }
        public bool SellOrder(MarketOrder order, out ErrorMsg errorMsg) { throw new NotImplementedException(); }
        public bool CancelOrder(MarketOrder order, out ErrorMsg errorMsg) { throw new NotImplementedException(); }
        public bool Login(ref MarketSession marketSession, out ErrorMsg errorMsg) { throw new NotImplementedException(); }
    }
}
