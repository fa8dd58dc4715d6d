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
            MarketAPI = new HuoBiMarketAPI(market, marketAccount, marketSetting);
            CanGetUnOpenOrder = false;
        }
        public override bool FetchOrderIdAndStatus(MarketOrder order, bool openOnly, int maxSearchCount)
        {
            if (!string.IsNullOrEmpty(order.OrderId))
            {
                MarketOrder t_spider_order = this.GetOrder(order.TradePair, order.OrderId);
                if (t_spider_order != null)
                {
                    order.Status = t_spider_order.Status;
                    order.Amount = t_spider_order.Amount;
                    if (t_spider_order.DealPrice > 0)
                    {
                        order.DealPrice = t_spider_order.DealPrice;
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
                return base.FetchOrderIdAndStatus(order, openOnly, maxSearchCount);
            }
        }
    }
}
