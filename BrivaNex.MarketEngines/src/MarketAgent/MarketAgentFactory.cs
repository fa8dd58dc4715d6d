/*
 * Maps a market's code to the connector for that exchange. The same market, account, setting and
 * area objects are passed through to the chosen agent's constructor. Matching uses the exact
 * string, so codes must be lowercase as written here. Only the btctrade agent receives the
 * validation-number viewer; every other case ignores it.
 */
using BrivaNex.MarketEngines.MarketAgent.BitStamp;
using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.TradeMgmt;
using BrivaNex.MarketEngines.ValidNum;

namespace BrivaNex.MarketEngines.MarketAgent
{
    public class MarketAgentFactory
    {

        public static IMarketAgent NewMarketAgent (Market market, MarketAccount marketAccount, MarketSetting marketSetting, MarketArea marketArea, IValidNumViewer validNumViewer)
        {
            // A new exchange needs its own case below before any agent can be created for it.
            switch (market.MarketCode)
            {
                case "btcchina":
                    return new BtcChina.BtcChinaMarketAgent (market, marketAccount, marketSetting, marketArea);

                case "okcoin":
                    return new OkCoin.OkCoinMarketAgent (market, marketAccount, marketSetting, marketArea);

                case "chbtc":
                    return new ChBtc.ChBtcMarketAgent (market, marketAccount, marketSetting, marketArea);

                case "huobi":
                    return new HuoBi.HuoBiMarketAgent (market, marketAccount, marketSetting, marketArea);

                case "btctrade":
                    return new BtcTrade.BtcTradeMarketAgent (validNumViewer, market, marketAccount, marketSetting, marketArea);

                case "fxbtc":
                    return new FxBtc.FxBtcMarketAgent (market, marketAccount, marketSetting, marketArea);

                case "btc-e":
                    return new BtcE.BtcEMarketAgent (market, marketAccount, marketSetting, marketArea);

                case "bter":
                    return new Bter.BterMarketAgent (market, marketAccount, marketSetting, marketArea);

                case "bitstamp":
                    return new BitStamp.BitStampMarketAgent (market, marketAccount, marketSetting, marketArea);

                case "cryptsy":
                    return new Cryptsy.CryptsyMarketAgent (market, marketAccount, marketSetting, marketArea);

                case "bitfinex":
                    return new BitFinex.BitFinexMarketAgent (market, marketAccount, marketSetting, marketArea);

                case "coinsave":
                    return new CoinSave.CoinSaveMarketAgent (market, marketAccount, marketSetting, marketArea);

                // An unlisted code, including a null one, throws with the code in the message
                // instead of returning null.
                default:
                    throw new System.Exception ("未实现指定的市场:" + market.MarketCode);
            }
        }
    }
}
