/*
 * Talks to the CHBTC HTTP API for one account. Public data comes from api.chbtc.com/data/...
 * (BTC under /data/, LTC under /data/ltc/). Account calls are GET requests to
 * trade.chbtc.com/api/<method>: the parameters, method and accesskey first, are signed with
 * HMAC-MD5 keyed by the SHA-1 hex digest of the secret key, then sign and reqTime are appended.
 * An answer whose code is not 1000 is an error. getOrder finds an order whatever its status, so
 * an order that is no longer open is found too.
 */
using BrivaNex.MarketEngines.Model;
using BrivaNex.Utility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace BrivaNex.MarketEngines.MarketAgent.ChBtc
{
    public class ChBtcMarketAPI : MarketAPIBase, IMarketAPI
    {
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

        public ChBtcMarketAPI(Market market, MarketAccount marketAccount, MarketSetting marketSetting)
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
        /// Public data URL: http://api.chbtc.com/data/ticker for BTC, http://api.chbtc.com/data/ltc/ticker for LTC.
        /// </summary>
        private string GetHQUrl(string hqType, TradePair tradePair)
        {
            string coin = tradePair.FirstCurrency.Code.ToLower();
            return "http://api.chbtc.com/data/" + (coin == "btc" ? "" : coin + "/") + hqType;
        }

        /// <summary>
        /// {"ticker":{"buy":"..","high":"..","last":"..","low":"..","sell":"..","vol":".."}}
        /// </summary>
        public MarketTicker GetTicker(TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            string jsonRes = WebPageGetter.GetWebPage(GetHQUrl("ticker", tradePair), "get");
            JObject json = JObject.Parse(jsonRes);
            JToken ticker = json["ticker"];
            if (ticker == null)
            {
                errorMsg = ErrorMsg.NewServerDataFormatError(Market.MarketCode, "GetTicker", "", jsonRes);
                return null;
            }
            return new MarketTicker()
            {
                Buy = (double)ticker["buy"],
                Sell = (double)ticker["sell"],
                High = (double)ticker["high"],
                Low = (double)ticker["low"],
                Last = (double)ticker["last"],
                Volume = (double)ticker["vol"],
                MarketCode = Market.MarketCode,
                TradePair = tradePair,
                LastUpdatedDate = DateTime.Now
            };
        }

        /// <summary>
        /// {"asks":[[price,amount],...],"bids":[[price,amount],...]}. CHBTC sends the asks from the
        /// highest price down, so they are reversed to start at the lowest.
        /// </summary>
        public MarketDepth GetMarketDepth(TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            string jsonRes = WebPageGetter.GetWebPage(GetHQUrl("depth", tradePair), "get", false);
            JObject json = JObject.Parse(jsonRes);
            if (json["asks"] == null || json["bids"] == null)
            {
                errorMsg = ErrorMsg.NewServerDataFormatError(Market.MarketCode, "GetMarketDepth", "", jsonRes);
                return null;
            }
            MarketDepth depth = new MarketDepth();
            depth.Bids = json["bids"].Children().Select(bid => new MarketDepthUnit() { Price = (double)bid[0], Amount = (double)bid[1] }).ToList();
            depth.Asks = json["asks"].Children().Reverse().Select(ask => new MarketDepthUnit() { Price = (double)ask[0], Amount = (double)ask[1] }).ToList();
            depth.TradePair = tradePair;
            depth.LastUpdatedDate = DateTime.Now;
            return depth;
        }

        /// <summary>
        /// [{"amount":..,"date":seconds,"price":..,"tid":..,"trade_type":"bid|ask","type":"buy|sell"},...],
        /// oldest first as sent.
        /// </summary>
        public MarketTrade GetMarketTrade(TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            string jsonRes = WebPageGetter.GetWebPage(GetHQUrl("trades", tradePair), "get", false);
            JArray json = JArray.Parse(jsonRes);
            return new MarketTrade()
            {
                TradeList = json.Children().Select(tradeUnit => new MarketTradeUnit()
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
        /// Signs and sends one account call. The signed text is method and accesskey followed by the
        /// given parameters in order; sign and reqTime (milliseconds) follow it unsigned. json is the
        /// parsed answer: an object, or an array for the order lists.
        /// </summary>
        private bool InvokeAPI(string method, NameValueCollection parameters, out JToken json, out ErrorMsg errorMsg)
        {
            NameValueCollection signed = new NameValueCollection();
            signed.Add("method", method);
            signed.Add("accesskey", MarketAccount.DeAccessKey);
            if (parameters != null)
            {
                signed.Add(parameters);
            }
            string query = BuildQueryString(signed);
            string sign = GetHMACHash("HMACMD5", GetHash("SHA1", MarketAccount.DeSecretKey), query);

            HttpItem item = new HttpItem()
            {
                URL = "https://trade.chbtc.com/api/" + method + "?" + query + "&sign=" + sign + "&reqTime=" + UnixTime.NowTotalMilliseconds,
                Method = "GET"
            };
            HttpResult result = new HttpHelper().GetHtml(item);
            json = JToken.Parse(result.Html);
            errorMsg = CheckErrorMsg(method, json, result.Html);
            return errorMsg == null;
        }

        /// <summary>
        /// {"code":1003,"message":"验证不通过"}: any code but 1000 is an error, kept with the site's
        /// code and message.
        /// </summary>
        private ErrorMsg CheckErrorMsg(string method, JToken json, string receivedData)
        {
            if (json.Type == JTokenType.Object && json["code"] != null && json["code"].ToString() != "1000")
            {
                return new ErrorMsg()
                {
                    MarketCode = Market.MarketCode,
                    Code = json["code"].ToString(),
                    Message = (string)json["message"],
                    Method = method,
                    ReceivedData = receivedData
                };
            }
            return null;
        }

        /// <summary>
        /// {"result":{"balance":{"BTC":{"amount":..},"CNY":{..}},"frozen":{"BTC":{"amount":..},..}}}
        /// </summary>
        public AccountInfo GetAccountInfo(out ErrorMsg errorMsg)
        {
            JToken json;
            if (!InvokeAPI("getAccountInfo", null, out json, out errorMsg))
            {
                return null;
            }
            AccountInfo accInfo = new AccountInfo();
            foreach (JProperty item in json["result"]["balance"].Children<JProperty>())
            {
                CurrencyType currency;
                if (CurrencyType.CurrencyTypeList.TryGetValue(item.Name.ToUpper(), out currency))
                {
                    accInfo.SetFreeAmount(currency, (double)item.Value["amount"]);
                }
            }
            foreach (JProperty item in json["result"]["frozen"].Children<JProperty>())
            {
                CurrencyType currency;
                if (CurrencyType.CurrencyTypeList.TryGetValue(item.Name.ToUpper(), out currency))
                {
                    accInfo.SetFrozenAmount(currency, (double)item.Value["amount"]);
                }
            }
            accInfo.LastUpdatedDate = DateTime.Now;
            return accInfo;
        }

        /// <summary>
        /// CHBTC offers no BTC transaction list: no error, null.
        /// </summary>
        public IList<BTCTransaction> GetBTCTransactions(string type, int limitCount, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            return null;
        }

        /// <summary>
        /// {"currency":"btc","id":"..","price":..,"status":0|1|2|3,"total_amount":..,"trade_amount":..,
        /// "trade_date":ms,"trade_money":..,"type":1|0}. Status 0 waits, 1 is cancelled, 2 is done and
        /// 3 is partly done; type 1 buys, 0 sells. Amount is what is still to deal.
        /// </summary>
        private MarketOrder GetOrderFromJson(JToken token)
        {
            string[] statuses = { "open", "cancelled", "closed", "partly" };
            double total = (double)token["total_amount"], dealt = (double)token["trade_amount"];
            return new MarketOrder()
            {
                OrderId = token["id"].ToString(),
                Type = token["type"].ToString() == "1" ? "bid" : "ask",
                Price = (double)token["price"],
                AmountOriginal = total,
                Amount = Math.Round(total - dealt, 8),
                DealPrice = dealt > 0 ? (double)token["trade_money"] / dealt : 0,
                Status = statuses[(int)token["status"]],
                Date = UnixTime.ConvertToDateTimeWithTotalSeconds((long)token["trade_date"] / 1000),
                TradePair = new TradePair(CurrencyType.CurrencyTypeList[token["currency"].ToString().ToUpper()], CurrencyType.CNY)
            };
        }

        /// <summary>
        /// getOrder by id and currency, open or not.
        /// </summary>
        public MarketOrder GetOrder(TradePair tradePair, string orderId, out ErrorMsg errorMsg)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("id", orderId);
            parameters.Add("currency", tradePair.FirstCurrency.Code.ToLower());
            JToken json;
            if (InvokeAPI("getOrder", parameters, out json, out errorMsg))
            {
                return GetOrderFromJson(json);
            }
            return null;
        }

        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, out ErrorMsg errorMsg)
        {
            return GetOrders(openOnly, tradePair, 10, out errorMsg);
        }

        /// <summary>
        /// The first page of getUnfinishedOrdersIgnoreTradeType (open only) or getOrdersIgnoreTradeType,
        /// newest first. A pair of null means the first supported one. Code 3001 (no order found) is an
        /// empty list, not an error.
        /// </summary>
        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, int maxCount, out ErrorMsg errorMsg)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("currency", (tradePair ?? SupportedTradePairs[0]).FirstCurrency.Code.ToLower());
            parameters.Add("pageIndex", "1");
            parameters.Add("pageSize", maxCount.ToString());
            JToken json;
            if (InvokeAPI(openOnly ? "getUnfinishedOrdersIgnoreTradeType" : "getOrdersIgnoreTradeType", parameters, out json, out errorMsg))
            {
                return json.Children().Select(GetOrderFromJson).ToList();
            }
            if (errorMsg.Code == "3001")
            {
                errorMsg = null;
                return new List<MarketOrder>();
            }
            return null;
        }

        /// <summary>
        /// order with price, amount, tradeType (1 buys, 0 sells) and currency; the answer's id becomes
        /// the OrderId and the order is open.
        /// </summary>
        private bool Trade(MarketOrder order, string tradeType, out ErrorMsg errorMsg)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("price", order.Price.ToString(System.Globalization.CultureInfo.InvariantCulture));
            parameters.Add("amount", order.AmountOriginal.ToString(System.Globalization.CultureInfo.InvariantCulture));
            parameters.Add("tradeType", tradeType);
            parameters.Add("currency", order.TradePair.FirstCurrency.Code.ToLower());
            JToken json;
            if (InvokeAPI("order", parameters, out json, out errorMsg))
            {
                order.Status = "open";
                order.OrderId = json["id"].ToString();
                return true;
            }
            return false;
        }

        public bool BuyOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            return Trade(order, "1", out errorMsg);
        }

        public bool SellOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            return Trade(order, "0", out errorMsg);
        }

        public bool CancelOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("id", order.OrderId);
            parameters.Add("currency", order.TradePair.FirstCurrency.Code.ToLower());
            JToken json;
            if (InvokeAPI("cancelOrder", parameters, out json, out errorMsg))
            {
                order.Status = "cancelled";
                return true;
            }
            return false;
        }
    }
}
