/*
 * Market agent that sends its exchange calls through a CoinSaveMarketAPI built from the same
 * market, account and setting objects, and marks unopened-order queries as unsupported. When an
 * order already carries an id, FetchOrderIdAndStatus looks it up directly and copies the result
 * back onto the order. Otherwise it defers to the base search.
 */
namespace BrivaNex.MarketEngines.MarketAgent.CoinSave
{
    using BrivaNex.MarketEngines.Model;
    using BrivaNex.MarketEngines.TradeMgmt;
    using BrivaNex.Utility;

    public class CoinSaveMarketAgent : AbstractMarketAgent, IMarketAgent
    {
        #region 构造函数
        public CoinSaveMarketAgent(Market market, MarketAccount marketAccount, MarketSetting marketSetting, MarketArea marketArea)
            : base(market, marketAccount, marketSetting, marketArea)
        {
            this.MarketAPI = new CoinSaveMarketAPI(market, marketAccount, marketSetting);

            // 目前Coinsave还不支持查询未成功订单，只能查询成功的订单
            // http://coinsave.com/exchange/api/v1/orders/history
            this.CanGetUnOpenOrder = false;
        }
        #endregion

        /// <summary>
        /// 查找订单ID和当前订单状态
        /// </summary>
        /// <param name="orderStatus">订单状态</param>
        /// <param name="openOnly">只查询未操作的订单</param>
        /// <param name="maxSearchCount">最大查询次数</param>
        /// <returns></returns>
        public override bool FetchOrderIdAndStatus(MarketOrder order, bool openOnly, int maxSearchCount)
        {
            // 如果已经有ID，则直接按ID查询订单
            if (!string.IsNullOrEmpty(order.OrderId))
            {
                var dealOrder = this.GetOrder(order.TradePair, order.OrderId);
                if (dealOrder != null)
                {
                    order.Status = dealOrder.Status;
                    order.Amount = dealOrder.Amount;
                    // DealPrice is overwritten only when the fetched value is positive, so a zero
                    // from the server keeps the price already on the order.
                    if (dealOrder.DealPrice > 0)
                    {
                        order.DealPrice = dealOrder.DealPrice;
                    }
                    return true;
                }

                // An id that GetOrder cannot resolve returns false without falling back to the
                // base search.
                return false;
            }

            // Only orders with no id reach the base implementation.
            return base.FetchOrderIdAndStatus(order, openOnly, maxSearchCount);
        }
    }
}
