/*
 * Declares the contract of a market agent: run control, market data properties, refresh and query
 * calls, trading, safe-price and fee helpers, and per-call API status with matching checks. Unlike
 * IMarketAPI, its query and trading calls have no out ErrorMsg parameter.
 */
using System;
using System.Collections.Generic;
using BrivaNex.MarketEngines.Model;
using System.Timers;
using BrivaNex.MarketEngines.TradeMgmt;
using BrivaNex.Utility;

namespace BrivaNex.MarketEngines.MarketAgent
{
    /// <summary>
    /// 市场代理类
    /// </summary>
    public interface IMarketAgent
    {
        /// <summary>
        /// Both events use plain EventHandler, so they carry no payload beyond EventArgs.
        /// </summary>
        event EventHandler AfterStop;
        event EventHandler AfterStart;

        MarketArea marketArea { get; set; }

        IList<TradePair> SupportedTradePairs { get; }

        DataRefreshFlagCounterDic DataRefreshFlagCounterDic { get; }

        TradePair HedgeTradePair { get; }

        CurrencyType HedgeCurrency { get; set; }

        CurrencyType CurCurrencyType { get; set; }

        AutoJobStatus Status { get; set; }

        string StatusString { get; }

        bool CanGetUnOpenOrder { get; set; }

        SampledDepthData GetSampledDepthData();

        double GetCurrencyFreeAmount(CurrencyType currency);

        double GetCurrencyFrozenAmount(CurrencyType currency);

        #region 运行控制
        /// <summary>
        /// Start takes an untyped object argument. Stop takes a flag and ForceStop takes none, so
        /// callers have two ways to end a run.
        /// </summary>
        void Start(object arg);
        void Stop(bool needRealStopedCallBack);
        void ForceStop();
        void Pause();
        void Continue();
        #endregion

        #region 市场数据
        Market Market { get; set; }

        MarketAccount MarketAccount { get; set; }

        MarketSetting MarketSetting { get; set; }

        MarketDataDic<MarketTicker> MarketTickerDic { get; set; }

        MarketDataDic<MarketDepth> MarketDepthDic { get; set; }

        MarketDepth MarketDepthForHedge { get; set; }

        AccountInfo AccountInfo { get; set; }

        MarketSession MarketSession { get; set; }

        MarketDataDic<MarketTrade> MarketTradeDic { get; set; }
        #endregion

        /// <summary>
        /// Takes a MarketArea in addition to the three context values that
        /// IMarketAPI.SetMarketContext takes.
        /// </summary>
        void SetMarketContext(MarketArea marketArea, Market market, MarketAccount marketAccount, MarketSetting marketSetting);

        bool IsMarketHasAccountInfo();

        #region 刷新
        /// <summary>
        /// Refresh calls return only a bool. The data they concern is exposed by the properties
        /// with matching names above, such as MarketDepthDic.
        /// </summary>
        bool Login();
        bool RefreshSession();
        bool RefreshAccountInfo();
        bool RefreshMarketDepth(TradePair tradePair);
        bool RefreshMarketTrade(TradePair tradePair);
        bool RefreshMarketTicker(TradePair tradePair);
        #endregion

        #region 查询
        /// <summary>
        /// These mirror IMarketAPI's queries without the out ErrorMsg parameter.
        /// </summary>
        AccountInfo GetAccountInfo();
        MarketTicker GetTicker(TradePair tradePair);
        IList<BTCTransaction> GetBTCTransactions(string type, int limitCount);
        /// <summary>
        /// Returns a bool and takes the openOnly flag used by GetOrders, plus a search count.
        /// </summary>
        bool FetchOrderIdAndStatus(MarketOrder order, bool openOnly, int maxSearchCount);
        MarketOrder GetOrder(TradePair tradePair, string orderId);
        IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair);
        IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, int maxCount);
        MarketDepth GetMarketDepth(TradePair tradePair);
        MarketTrade GetMarketTrade(TradePair tradePair);
        #endregion

        #region 交易
        /// <summary>
        /// Buy, Sell and Cancel match IMarketAPI's BuyOrder, SellOrder and CancelOrder but return
        /// only a bool.
        /// </summary>
        bool Buy(MarketOrder order);
        bool Sell(MarketOrder order);
        bool Cancel(MarketOrder order);
        #endregion

        #region 安全价格
        /// <summary>
        /// Each side has three forms: one by TradePair, one with explicit safety inputs and a
        /// MarketDepth, and a ForHedge form with the same inputs but no depth argument. All of them
        /// report safeQty and depthNum through out parameters.
        /// </summary>
        double GetSafeSellPrice(TradePair tradePair, double qty, out double safeQty, out int depthNum);
        double GetSafeSellPrice(double qtyExcluedInSellMarket, double qty, double safeRate, double minSafeQty, MarketDepth marketDepth, out double safeQty, out int depthNum);
        double GetSafeSellPriceForHedge(double qtyExcluedInSellMarket, double qty, double safeRate, double minSafeQty, out double safeQty, out int depthNum);
        double GetSafeBuyPrice(TradePair tradePair, double qty, out double safeQty, out int depthNum);
        double GetSafeBuyPrice(double qtyExcluedOfBuyMarket, double qty, double safeRate, double minSafeQty, MarketDepth marketDepth, out double safeQty, out int depthNum);
        double GetSafeBuyPriceForHedge(double qtyExcluedOfBuyMarket, double qty, double safeRate, double minSafeQty, out double safeQty, out int depthNum);
        #endregion

        double GetTradeQtyWithInTime(TradePair tradePair, double withinSecondes, string type);

        bool CanMakeHedgeTrade();

        bool CanCalHedgePair();

        /// <summary>
        /// Fees are computed from an amount alone, while MarketSetting holds separate buy and sell
        /// rates and rate types.
        /// </summary>
        double GetBuyFee(double amount);

        double GetSellFee(double amount);

        void Join();

        void SetNewMarketDataForCal();

        /// <summary>
        /// Takes the local currency; the hedge currency is the separate HedgeCurrency property.
        /// </summary>
        MarketOrder NewHedgeOrder(CurrencyType localCurrency);

        #region 接口状态
        /// <summary>
        /// There are eleven status properties, and each has a CheckOf method with the same suffix
        /// below.
        /// </summary>
        APIFunStatus StatusOfLogin { get; set; }
        APIFunStatus StatusOfGetAccountInfo { get; set; }
        APIFunStatus StatusOfGetBTCTransactions { get; set; }
        APIFunStatus StatusOfGetOrder { get; set; }
        APIFunStatus StatusOfGetOrders { get; set; }
        APIFunStatus StatusOfGetTicker { get; set; }
        APIFunStatus StatusOfGetMarketDepth { get; set; }
        APIFunStatus StatusOfGetMarketTrade { get; set; }
        APIFunStatus StatusOfBuyOrder { get; set; }
        APIFunStatus StatusOfSellOrder { get; set; }
        APIFunStatus StatusOfCancelOrder { get; set; }
        #endregion

        #region 接口检查
        /// <summary>
        /// Each check returns a bool and pairs with a StatusOf property above.
        /// </summary>
        bool CheckOfLogin();
        bool CheckOfGetAccountInfo();
        bool CheckOfGetBTCTransactions();
        bool CheckOfGetOrder();
        bool CheckOfGetOrders();
        bool CheckOfGetMarketDepth();
        bool CheckOfGetMarketTrade();
        bool CheckOfBuyOrder();
        bool CheckOfSellOrder();
        bool CheckOfCancelOrder();
        bool CheckOfGetTicker();
        #endregion
    }
}
