/*
 * Exchange agent that plugs a ChBtcMarketAPI into the shared AbstractMarketAgent behaviour and
 * changes how an order's state is recovered. When the exchange order id is already known, it asks
 * the server for that order directly. Only when there is no id does it fall back to the base class
 * search.
 */
using BrivaNex.MarketEngines.Model;
using BrivaNex.Utility;
using BrivaNex.MarketEngines.TradeMgmt;

namespace BrivaNex.MarketEngines.MarketAgent.ChBtc
{
    /// <summary>
    /// ChBtc 交易所代理
    /// </summary>
    public class ChBtcMarketAgent : AbstractMarketAgent, IMarketAgent
    {
        public ChBtcMarketAgent(Market market, MarketAccount marketAccount, MarketSetting marketSetting, MarketArea marketArea)
            : base(market, marketAccount, marketSetting, marketArea)
        {
            // The API object gets the same market, account and setting that the base receives, but
            // not the area.
            this.MarketAPI = new ChBtcMarketAPI(market, marketAccount, marketSetting);
            CanGetUnOpenOrder = true;
        }

        /// <summary>
        /// 一开始交易就下单的市场, 重写该方法，通过比对订单委托量确定曾经所下订单id
        /// </summary>
        /// <param name="order"></param>
        /// <param name="openOnly"></param>
        /// <param name="maxSearchCount"></param>
        /// <returns></returns>
        public override bool FetchOrderIdAndStatus(MarketOrder order, bool openOnly, int maxSearchCount)
        {
            if (!string.IsNullOrEmpty(order.OrderId) )
            {
                MarketOrder serverMarketOrder = GetOrder(order.TradePair,  order.OrderId);
                if (serverMarketOrder != null)
                {
                    order.Status = serverMarketOrder.Status;
                    order.Amount = serverMarketOrder.Amount;
                    // A zero deal price from the server is not copied, so an earlier non-zero
                    // DealPrice on the local order is kept.
                    if (serverMarketOrder.DealPrice > 0)
                    {
                        order.DealPrice = serverMarketOrder.DealPrice;
                    }
                    return true;
                } 
                // With a known id and no server order, the result is false and the base search is
                // not tried.
                return false;
            }
            return base.FetchOrderIdAndStatus(order, openOnly, maxSearchCount);
        }

    }
}
