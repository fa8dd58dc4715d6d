using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.TradeMgmt;

namespace BrivaNex.MarketEngines.MarketAgent.BtcE
{
    public class BtcEMarketAgent : AbstractMarketAgent, IMarketAgent
    {
        public BtcEMarketAgent(Market market, MarketAccount marketAccount, MarketSetting marketSetting, MarketArea marketArea)
            : base(market, marketAccount, marketSetting, marketArea)
        {
            MarketAPI = new BtcEMarketAPI(market, marketAccount, marketSetting);
            // BtcEMarketAPI.GetOrders reads ActiveOrders, so an order that is no longer open cannot be fetched
            CanGetUnOpenOrder = false;
        }
    }
}
