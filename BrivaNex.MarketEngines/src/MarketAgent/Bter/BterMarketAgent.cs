/*
 * Binds a BterMarketAPI to the shared agent logic and marks that orders no longer open cannot be
 * listed. When an order already has an id, its status, remaining amount and, if positive, deal
 * price are refreshed from a single-order lookup; otherwise the base class search locates it.
 */
using Newtonsoft.Json.Linq;
using BrivaNex.Utility;
using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.TradeMgmt;

namespace BrivaNex.MarketEngines.MarketAgent.Bter
{
    public class BterMarketAgent : AbstractMarketAgent, IMarketAgent
    {
        public BterMarketAgent(Market market, MarketAccount marketAccount, MarketSetting marketSetting, MarketArea marketArea)
            : base(market, marketAccount, marketSetting, marketArea)
        {
            MarketAPI = new BterMarketAPI(market, marketAccount, marketSetting);
            CanGetUnOpenOrder = false;
        }

        /// <summary>
        /// Returns false, leaving the order untouched, when the lookup by id yields null. A zero
        /// deal price is skipped so an earlier value is kept.
        /// </summary>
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
