/*
 * Declares the calls a single market adapter offers: market context, tickers, account data,
 * orders, depth, trades, trading and login. Each call returns its result and reports problems
 * through an out ErrorMsg.
 */
using System.Collections.Generic;
using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.TradeMgmt;

namespace BrivaNex.MarketEngines.MarketAgent
{
    public interface IMarketAPI
    {
        /*-----------------市场数据-----------------*/
        /// <summary>
        /// 市场
        /// </summary>
        Market Market { get; set; }

        /// <summary>
        /// 市场帐户
        /// </summary>
        MarketAccount MarketAccount { get; set; }

        /// <summary>
        /// 市场设置
        /// </summary>
        MarketSetting MarketSetting { get; set; }

        IList<TradePair> SupportedTradePairs { get; }
        /// <summary>
        /// Takes the same three values that the properties above expose.
        /// </summary>
        void SetMarketContext(Market market, MarketAccount marketAccount, MarketSetting marketSetting);
        
        #region 行情
        MarketTicker GetTicker(TradePair tradePair, out ErrorMsg errorMsg);
        #endregion

        #region 全部行情
        /// <summary>
        /// A flag paired with GetAllTickers below.
        /// </summary>
        bool CanGetAllTickers { get; }
        IList<MarketTicker> GetAllTickers(out ErrorMsg errorMsg);
        #endregion


        #region 帐户信息
        AccountInfo GetAccountInfo(out ErrorMsg errorMsg);
        #endregion

        #region 交易记录
        IList<BTCTransaction> GetBTCTransactions(string type, int limitCount, out ErrorMsg errorMsg);
        #endregion

        #region 获取订单
        MarketOrder GetOrder(TradePair tradePair, string orderId, out ErrorMsg errorMsg);
        #endregion

        #region 获取订单列表
        IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, out ErrorMsg errorMsg);

        /// <summary>
        /// Takes the same openOnly flag and TradePair as the overload above, plus a count.
        /// </summary>
        IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, int maxCount, out ErrorMsg errorMsg);
        #endregion

        #region 市场深度
        MarketDepth GetMarketDepth(TradePair tradePair, out ErrorMsg errorMsg);
        #endregion

        #region 市场市价
        MarketTrade GetMarketTrade(TradePair tradePair, out ErrorMsg errorMsg);
        #endregion

        #region 买入
        /// <summary>
        /// Buy, sell and cancel take a whole MarketOrder and return only a bool, with details in
        /// the out ErrorMsg.
        /// </summary>
        bool BuyOrder(MarketOrder order, out ErrorMsg errorMsg);
        #endregion

        #region 卖出
        bool SellOrder(MarketOrder order, out ErrorMsg errorMsg);
        #endregion

        #region 取消订单
        bool CancelOrder(MarketOrder order, out ErrorMsg errorMsg);
        #endregion

        #region 登录
        /// <summary>
        /// Because of ref, an implementation can replace the caller's MarketSession object, not
        /// just change it.
        /// </summary>
        bool Login(ref MarketSession marketSession, out ErrorMsg errorMsg);
        #endregion
    }
}
