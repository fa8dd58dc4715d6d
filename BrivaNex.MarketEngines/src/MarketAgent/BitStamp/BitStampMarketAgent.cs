using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.TradeMgmt;

namespace BrivaNex.MarketEngines.MarketAgent.BitStamp
{
    public class BitStampMarketAgent : AbstractMarketAgent, IMarketAgent
    {
        public BitStampMarketAgent(Market market, MarketAccount marketAccount, MarketSetting marketSetting, MarketArea marketArea)
            : base(market, marketAccount, marketSetting, marketArea)
        {
            MarketAPI = new BitStampMarketAPI(market, marketAccount, marketSetting);
            // BitStampMarketAPI.GetOrders reads open_orders, so an order that is no longer open cannot be fetched
            CanGetUnOpenOrder = false;
        }
    }
}
