// PLACEHOLDER - replaced by the connector's helper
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
        }
    }
}
