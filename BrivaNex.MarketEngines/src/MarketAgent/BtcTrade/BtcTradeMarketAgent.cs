/*
 * Wires the BtcTrade exchange into the shared agent base: the constructor passes the market
 * context to AbstractMarketAgent, builds a BtcTradeMarketAPI that uses the given captcha viewer
 * for login, and sets CanGetUnOpenOrder.
 */
using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.TradeMgmt;
using BrivaNex.MarketEngines.ValidNum;
using BrivaNex.Utility;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;

namespace BrivaNex.MarketEngines.MarketAgent.BtcTrade
{
    public class BtcTradeMarketAgent : AbstractMarketAgent, IMarketAgent
    {
        public BtcTradeMarketAgent(IValidNumViewer validNumViewer, Market market, MarketAccount marketAccount, MarketSetting marketSetting,MarketArea marketArea)
            : base(market, marketAccount, marketSetting, marketArea)
        {
            MarketAPI = new BtcTradeMarketAPI(market, marketAccount, marketSetting, validNumViewer);
            CanGetUnOpenOrder = true;
        }
    }
}
