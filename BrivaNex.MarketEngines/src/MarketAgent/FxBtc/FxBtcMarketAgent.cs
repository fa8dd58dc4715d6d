/*
 * Builds the FxBtc market agent: the shared base gets the market, account, settings and area, and
 * an FxBtcMarketAPI for the same market, account and settings makes the calls.
 */
using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.TradeMgmt;

namespace BrivaNex.MarketEngines.MarketAgent.FxBtc
{
    public class FxBtcMarketAgent : AbstractMarketAgent, IMarketAgent
    {
        public FxBtcMarketAgent(Market market, MarketAccount marketAccount, MarketSetting marketSetting, MarketArea marketArea)
            : base(market, marketAccount, marketSetting, marketArea)
        {
            MarketAPI = new FxBtcMarketAPI(market, marketAccount, marketSetting);
            // FxBtcMarketAPI.GetOrders reads get_orders, which lists open orders only
            CanGetUnOpenOrder = false;
        }
    }
}
