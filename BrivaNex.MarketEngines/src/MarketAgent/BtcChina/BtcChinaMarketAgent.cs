/*
 * Connects the trading layer to the BtcChina market API. The constructor installs that API and
 * marks that orders which are not open can still be fetched. Refreshing an order prefers a direct
 * lookup by id over the base class search.
 */
using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.TradeMgmt;
using BrivaNex.MarketEngines.ValidNum;

namespace BrivaNex.MarketEngines.MarketAgent.BtcChina
{
    public class BtcChinaMarketAgent : AbstractMarketAgent, IMarketAgent
    {

        public BtcChinaMarketAgent (Market market, MarketAccount marketAccount, MarketSetting marketSetting, MarketArea marketArea)
            : base (market, marketAccount, marketSetting, marketArea)
        {
            MarketAPI = new BtcChinaMarketAPI (market, marketAccount, marketSetting);
            CanGetUnOpenOrder = true;
        }

        public override bool FetchOrderIdAndStatus (MarketOrder order, bool openOnly, int maxSearchCount)
        {
            // With a known id the order is read directly. Status and Amount are copied, and
            // DealPrice is copied only when positive, so a zero never overwrites a known price.
            // False means the lookup found nothing. An order without an id falls back to the base
            // search.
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
