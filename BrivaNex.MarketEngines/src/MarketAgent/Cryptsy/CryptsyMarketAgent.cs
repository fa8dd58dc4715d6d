/*
 * Builds the Cryptsy market agent: the base class receives the market, account, settings and area,
 * and this agent wires in a CryptsyMarketAPI and marks unfilled orders as not retrievable.
 */
using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.TradeMgmt;

namespace BrivaNex.MarketEngines.MarketAgent.Cryptsy
{
    /// <summary>
    /// Cryptsy市场的代理
    /// </summary>
    public class CryptsyMarketAgent : AbstractMarketAgent, IMarketAgent
    {
        public CryptsyMarketAgent(Market market, MarketAccount marketAccount, MarketSetting marketSetting, MarketArea marketArea)
            : base(market, marketAccount, marketSetting, marketArea)
        {
            MarketAPI = new CryptsyMarketAPI(market, marketAccount, marketSetting);
            //Cryptsy不支持接口获取未成交单，只能每次交易后，手动管理这些未成交单
            CanGetUnOpenOrder = false;
        }
    }
}
