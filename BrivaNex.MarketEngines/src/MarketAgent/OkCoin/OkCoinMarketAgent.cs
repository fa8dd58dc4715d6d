/*
 * Connects the trading layer to the OKCoin market API. getorder.do finds an order by its id
 * whatever its state, so orders that are no longer open can be fetched, and refreshing an order
 * with a known id reads it directly instead of searching the open-orders list.
 */
using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.TradeMgmt;

namespace BrivaNex.MarketEngines.MarketAgent.OkCoin
{
    public class OkCoinMarketAgent : AbstractMarketAgent, IMarketAgent
    {
        public OkCoinMarketAgent(Market market, MarketAccount marketAccount, MarketSetting marketSetting, MarketArea marketArea)
            : base(market, marketAccount, marketSetting, marketArea)
        {
            MarketAPI = new OkCoinMarketAPI(market, marketAccount, marketSetting);
            CanGetUnOpenOrder = true;
        }

        public override bool FetchOrderIdAndStatus(MarketOrder order, bool openOnly, int maxSearchCount)
        {
            if (!string.IsNullOrEmpty(order.OrderId))
            {
                MarketOrder serverMarketOrder = GetOrder(order.TradePair, order.OrderId);
                if (serverMarketOrder != null)
                {
                    order.Status = serverMarketOrder.Status;
                    order.Amount = serverMarketOrder.Amount;
                    if (serverMarketOrder.DealPrice > 0)
                    {
                        order.DealPrice = serverMarketOrder.DealPrice;
                    }
                    return true;
                }
                return false;
            }
            else
            {
                return base.FetchOrderIdAndStatus(order, openOnly, maxSearchCount);
            }
        }
    }
}
