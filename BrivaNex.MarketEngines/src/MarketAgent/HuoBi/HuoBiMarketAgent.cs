/*
 * Adapts the shared market agent to one exchange by attaching its API client and refreshing any
 * order that already carries an id through a direct server lookup. Orders without an id fall back
 * to the base search.
 */
using BrivaNex.MarketEngines.MarketAgent;
using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.TradeMgmt;

namespace BrivaNex.MarketEngines.MarketAgent.HuoBi
{
    public class HuoBiMarketAgent : AbstractMarketAgent,IMarketAgent
    {
        public HuoBiMarketAgent(Market market, MarketAccount marketAccount, MarketSetting marketSetting, MarketArea marketArea)
            : base(market, marketAccount, marketSetting, marketArea)
        {
            // The base constructor has already run with the same arguments before this API client
            // is assigned.
            MarketAPI = new HuoBiMarketAPI(market, marketAccount, marketSetting);
            CanGetUnOpenOrder = false;
        }
        public override bool FetchOrderIdAndStatus(MarketOrder order, bool openOnly, int maxSearchCount)
        {
            if (!string.IsNullOrEmpty(order.OrderId))
            {
                MarketOrder serverMarketOrder = this.GetOrder(order.TradePair, order.OrderId);
                if (serverMarketOrder != null)
                {
                    order.Status = serverMarketOrder.Status;
                    order.Amount = serverMarketOrder.Amount;
                    // A zero or negative deal price from the server is ignored, so the local
                    // DealPrice is kept; Status and Amount are always copied.
                    if (serverMarketOrder.DealPrice > 0)
                    {
                        order.DealPrice = serverMarketOrder.DealPrice;
                    }
                    return true;
                }
                else
                {
                    // A known id with no server record returns false without trying the base
                    // search.
                    return false;
                }
            }
            else
            {
                return base.FetchOrderIdAndStatus(order, openOnly, maxSearchCount);
            }
        }
    }
}
