/*
 * Connects the trading layer to the BitFinex market API. The constructor installs that API and
 * allows orders that are not open to be fetched. Refreshing an order uses a direct lookup by id
 * whenever one is known.
 */
using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.TradeMgmt;
using BrivaNex.MarketEngines.ValidNum;

namespace BrivaNex.MarketEngines.MarketAgent.BitFinex
{
    public class BitFinexMarketAgent : AbstractMarketAgent, IMarketAgent
    {

        public BitFinexMarketAgent (Market market, MarketAccount marketAccount, MarketSetting marketSetting, MarketArea marketArea)
            : base (market, marketAccount, marketSetting, marketArea)
        {
            MarketAPI = new BitFinexMarketAPI (market, marketAccount, marketSetting);
            CanGetUnOpenOrder = true;
        }

        public override bool FetchOrderIdAndStatus (MarketOrder order, bool openOnly, int maxSearchCount)
        {
            // When an id is present, Status and Amount come from the looked-up order, and
            // DealPrice is copied only when positive. A missing order returns false without
            // touching the original. An order with no id goes to the base class search.
            if (!string.IsNullOrEmpty (order.OrderId))
            {
                MarketOrder serverMarketOrder = GetOrder (order.TradePair, order.OrderId);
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
                else
                {
                    return false;
                }
            }
            else
            {
                return base.FetchOrderIdAndStatus (order, openOnly, maxSearchCount);
            }
        }
    }
}
