/*
 * Talks to the CoinSave HTTP API (https://coinsave.com/exchange/api/v1/) for one account. Public
 * ticker, depth and trades are GET requests naming the pair as btc_cny. Account calls are form
 * POSTs carrying a nonce, with the access key in the Key header and the HMAC-SHA512 of the form
 * body, keyed by the secret, in the Sign header. Every answer has result: true or false, and a
 * false one holds the message. The site lists only filled orders (orders/history); one order of
 * any status is found by its id (orders/detail).
 */
using BrivaNex.MarketEngines.Model;
using BrivaNex.Utility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace BrivaNex.MarketEngines.MarketAgent.CoinSave
{
    public class CoinSaveMarketAPI : MarketAPIBase, IMarketAPI
    {
        private const string ApiUrl = "https://coinsave.com/exchange/api/v1/";

        private IList<TradePair> supportedTradePairs = new List<TradePair>();

        protected override string TradePairSplitStr
        {
            get
            {
                return "_";
            }
        }

        public IList<TradePair> SupportedTradePairs
        {
            get
            {
                if (supportedTradePairs.Count == 0)
                {
                    supportedTradePairs.Add(new TradePair(CurrencyType.BTC, CurrencyType.CNY));
                    supportedTradePairs.Add(new TradePair(CurrencyType.LTC, CurrencyType.CNY));
                }
                return supportedTradePairs;
            }
        }

        public bool CanGetAllTickers
        {
            get
            {
                return false;
            }
        }

        public CoinSaveMarketAPI(Market market, MarketAccount marketAccount, MarketSetting marketSetting)
            : base(market, marketAccount, marketSetting)
        {
        }

        /// <summary>
        /// No network call: every account call is signed with the access key and secret on its own.
        /// </summary>
        public bool Login(ref MarketSession marketSession, out ErrorMsg errorMsg)
        {
            marketSession = new MarketSession();
            marketSession.LastUpdatedDate = DateTime.Now;
            marketSession.LoginFlag = true;
            errorMsg = null;
            return true;
        }

        public IList<MarketTicker> GetAllTickers(out ErrorMsg errorMsg)
        {
            errorMsg = null;
            return null;
        }

        /// <summary>
        /// {"result":true,"high":..,"low":..,"buy":..,"sell":..,"last":..,"vol":..}
        /// </summary>
        public MarketTicker GetTicker(TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            string jsonRes = WebPageGetter.GetWebPage(ApiUrl + "ticker?pair=" + ConvertTradePairToString(tradePair).ToLower(), "get");
            JObject json = JObject.Parse(jsonRes);
            errorMsg = CheckErrorMsg("ticker", json, jsonRes);
            if (errorMsg != null)
            {
                return null;
            }
            return new MarketTicker()
            {
                Buy = (double)json["buy"],
                Sell = (double)json["sell"],
                High = (double)json["high"],
                Low = (double)json["low"],
                Last = (double)json["last"],
                Volume = (double)json["vol"],
                MarketCode = Market.MarketCode,
                TradePair = tradePair,
                LastUpdatedDate = DateTime.Now
            };
        }

        /// <summary>
        /// {"result":true,"asks":[[price,amount],...],"bids":[[price,amount],...]}, asks from the lowest
        /// price up and bids from the highest down.
        /// </summary>
        public MarketDepth GetMarketDepth(TradePair tradePair, out ErrorMsg errorMsg)
        {
            string jsonRes = WebPageGetter.GetWebPage(ApiUrl + "depth?pair=" + ConvertTradePairToString(tradePair).ToLower(), "get", false);
            JObject json = JObject.Parse(jsonRes);
            errorMsg = CheckErrorMsg("depth", json, jsonRes);
            if (errorMsg != null)
            {
                return null;
            }
            MarketDepth depth = new MarketDepth();
            depth.Bids = json["bids"].Children().Select(bid => new MarketDepthUnit() { Price = (double)bid[0], Amount = (double)bid[1] }).ToList();
            depth.Asks = json["asks"].Children().Select(ask => new MarketDepthUnit() { Price = (double)ask[0], Amount = (double)ask[1] }).ToList();
            depth.TradePair = tradePair;
            depth.LastUpdatedDate = DateTime.Now;
            return depth;
        }

        /// <summary>
        /// {"result":true,"data":[{"tid":..,"date":seconds,"price":..,"amount":..,"type":"buy|sell"},...]},
        /// newest first; reversed to put the oldest first.
        /// </summary>
        public MarketTrade GetMarketTrade(TradePair tradePair, out ErrorMsg errorMsg)
        {
            string jsonRes = WebPageGetter.GetWebPage(ApiUrl + "trades?pair=" + ConvertTradePairToString(tradePair).ToLower(), "get", false);
            JObject json = JObject.Parse(jsonRes);
            errorMsg = CheckErrorMsg("trades", json, jsonRes);
            if (errorMsg != null)
            {
                return null;
            }
            return new MarketTrade()
            {
                TradeList = json["data"].Children().Reverse().Select(tradeUnit => new MarketTradeUnit()
                {
                    Price = (double)tradeUnit["price"],
                    Amount = (double)tradeUnit["amount"],
                    Date = UnixTime.ConvertToDateTimeWithTotalSeconds((long)tradeUnit["date"]),
                    Tid = (string)tradeUnit["tid"],
                    Type = (string)tradeUnit["type"] == "sell" ? MarketTradeUnit.MarketTradeUnitType.Sell : MarketTradeUnit.MarketTradeUnitType.Buy
                }).ToList(),
                TradePair = tradePair,
                LastUpdatedDate = DateTime.Now
            };
        }

        /// <summary>
        /// Signs and sends one account call: POST ApiUrl + method with the parameters and a nonce
        /// (milliseconds) as the form, the access key in the Key header and the HMAC-SHA512 of the
        /// form text in the Sign header.
        /// </summary>
        private bool InvokeAPI(string method, NameValueCollection parameters, out JObject json, out ErrorMsg errorMsg)
        {
            if (parameters == null)
            {
                parameters = new NameValueCollection();
            }
            parameters.Add("nonce", UnixTime.NowTotalMilliseconds.ToString());
            string postData = BuildQueryString(parameters);

            HttpItem item = new HttpItem()
            {
                URL = ApiUrl + method,
                Method = "POST",
                Postdata = postData,
                ContentType = "application/x-www-form-urlencoded"
            };
            item.Header["Key"] = MarketAccount.DeAccessKey;
            item.Header["Sign"] = GetHMACHash("HMACSHA512", MarketAccount.DeSecretKey, postData);
            HttpResult result = new HttpHelper().GetHtml(item);
            json = JObject.Parse(result.Html);
            errorMsg = CheckErrorMsg(method, json, result.Html);
            return errorMsg == null;
        }

        /// <summary>
        /// {"result":false,"message":"签名错误"}: a false result is an error with the site's message.
        /// </summary>
        private ErrorMsg CheckErrorMsg(string method, JObject json, string receivedData)
        {
            if (json["result"] != null && !(bool)json["result"])
            {
                return new ErrorMsg()
                {
                    MarketCode = Market.MarketCode,
                    Message = (string)json["message"],
                    Method = method,
                    ReceivedData = receivedData
                };
            }
            return null;
        }

        /// <summary>
        /// {"result":true,"available":{"BTC":..,"CNY":..},"frozen":{"BTC":..,"CNY":..}}
        /// </summary>
        public AccountInfo GetAccountInfo(out ErrorMsg errorMsg)
        {
            JObject json;
            if (!InvokeAPI("balance", null, out json, out errorMsg))
            {
                return null;
            }
            AccountInfo accInfo = new AccountInfo();
            foreach (JProperty item in json["available"].Children<JProperty>())
            {
                CurrencyType currency;
                if (CurrencyType.CurrencyTypeList.TryGetValue(item.Name.ToUpper(), out currency))
                {
                    accInfo.SetFreeAmount(currency, (double)item.Value);
                }
            }
            foreach (JProperty item in json["frozen"].Children<JProperty>())
            {
                CurrencyType currency;
                if (CurrencyType.CurrencyTypeList.TryGetValue(item.Name.ToUpper(), out currency))
                {
                    accInfo.SetFrozenAmount(currency, (double)item.Value);
                }
            }
            accInfo.LastUpdatedDate = DateTime.Now;
            return accInfo;
        }

        /// <summary>
        /// CoinSave offers no BTC transaction list: no error, null.
        /// </summary>
        public IList<BTCTransaction> GetBTCTransactions(string type, int limitCount, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            return null;
        }

        /// <summary>
        /// {"order_id":"..","pair":"btc_cny","type":"buy|sell","price":..,"amount":..,"deal_amount":..,
        /// "avg_price":..,"status":"open|partial|filled|cancelled","created":seconds}. Amount is what is
        /// still to deal.
        /// </summary>
        private MarketOrder GetOrderFromJson(JToken token)
        {
            string status = token["status"].ToString();
            double amount = (double)token["amount"];
            return new MarketOrder()
            {
                OrderId = token["order_id"].ToString(),
                Type = token["type"].ToString() == "sell" ? "ask" : "bid",
                Price = (double)token["price"],
                AmountOriginal = amount,
                Amount = Math.Round(amount - (double)token["deal_amount"], 8),
                DealPrice = (double)token["avg_price"],
                Status = status == "filled" ? "closed" : status == "partial" ? "partly" : status,
                Date = UnixTime.ConvertToDateTimeWithTotalSeconds((long)token["created"]),
                TradePair = ConvertStringToTradePair(token["pair"].ToString())
            };
        }

        /// <summary>
        /// orders/detail by order_id: the one call that finds an order that is still open.
        /// </summary>
        public MarketOrder GetOrder(TradePair tradePair, string orderId, out ErrorMsg errorMsg)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("order_id", orderId);
            JObject json;
            if (InvokeAPI("orders/detail", parameters, out json, out errorMsg))
            {
                return GetOrderFromJson(json["order"]);
            }
            return null;
        }

        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, out ErrorMsg errorMsg)
        {
            return GetOrders(openOnly, tradePair, 50, out errorMsg);
        }

        /// <summary>
        /// orders/history: the pair's filled orders, newest first. The site cannot list open orders,
        /// so openOnly gives an empty list without a call. A pair of null means the first supported one.
        /// </summary>
        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, int maxCount, out ErrorMsg errorMsg)
        {
            if (openOnly)
            {
                errorMsg = null;
                return new List<MarketOrder>();
            }
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("pair", ConvertTradePairToString(tradePair ?? SupportedTradePairs[0]).ToLower());
            parameters.Add("limit", maxCount.ToString());
            JObject json;
            if (InvokeAPI("orders/history", parameters, out json, out errorMsg))
            {
                return json["orders"].Children().Select(GetOrderFromJson).ToList();
            }
            return null;
        }

        /// <summary>
        /// orders/new with pair, type (buy or sell), price and amount; the answer's order_id becomes the
        /// OrderId and the order is open.
        /// </summary>
        private bool Trade(MarketOrder order, string tradeType, out ErrorMsg errorMsg)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("pair", ConvertTradePairToString(order.TradePair).ToLower());
            parameters.Add("type", tradeType);
            parameters.Add("price", order.Price.ToString(System.Globalization.CultureInfo.InvariantCulture));
            parameters.Add("amount", order.AmountOriginal.ToString(System.Globalization.CultureInfo.InvariantCulture));
            JObject json;
            if (InvokeAPI("orders/new", parameters, out json, out errorMsg))
            {
                order.Status = "open";
                order.OrderId = json["order_id"].ToString();
                return true;
            }
            return false;
        }

        public bool BuyOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            return Trade(order, "buy", out errorMsg);
        }

        public bool SellOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            return Trade(order, "sell", out errorMsg);
        }

        public bool CancelOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("order_id", order.OrderId);
            JObject json;
            if (InvokeAPI("orders/cancel", parameters, out json, out errorMsg))
            {
                order.Status = "cancelled";
                return true;
            }
            return false;
        }
    }
}
