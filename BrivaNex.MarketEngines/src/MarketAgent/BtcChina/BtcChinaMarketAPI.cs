/*
 * Adapts one exchange's public market-data endpoints and its signed JSON-RPC trading endpoint to
 * the IMarketAPI operations the engine calls. Ticker, depth and trade calls fetch a URL through
 * WebPageGetter and map the JSON into model objects. Account, order and trade calls all go through
 * InvokeAPI, which signs a query string built from a tonce, the access key and the request, posts
 * the JSON body, then runs CheckErrorMsg on the reply. Failures come back through the errorMsg out
 * parameter with a null or false return, and tonce generation is serialized by a lock on synObj.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BrivaNex.MarketEngines.Model;
using BrivaNex.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrivaNex.MarketEngines.MarketAgent.BtcChina
{
    public class BtcChinaMarketAPI : MarketAPIBase, IMarketAPI
    {
        #region Private Properties
        private long LastTonce;
        /// <summary>
        /// Filled with three pairs the first time SupportedTradePairs is read while empty; later
        /// reads return this same list instance.
        /// </summary>
        private IList<TradePair> supportedTradePairs = new List<TradePair>();
        /// <summary>
        /// Lock object that makes GetTonce run one caller at a time.
        /// </summary>
        private object synObj = new object();
       
        #endregion

        #region Public Properties
        public IList<TradePair> SupportedTradePairs
        {
            get
            {
                if (supportedTradePairs.Count == 0)
                {
                    supportedTradePairs.Add(new TradePair(CurrencyType.BTC, CurrencyType.CNY));
                    supportedTradePairs.Add(new TradePair(CurrencyType.LTC, CurrencyType.CNY));
                    supportedTradePairs.Add(new TradePair(CurrencyType.LTC, CurrencyType.BTC));
                }
                return supportedTradePairs;
            }
        }

        protected override string TradePairSplitStr
        {
            // Overrides the separator the base class uses for pair strings; here it is empty.
            get { return ""; }
        }

        public bool CanGetAllTickers
        { get{ return true; } }
        #endregion

        #region Constructor
        public BtcChinaMarketAPI(Market market, MarketAccount marketAccount, MarketSetting marketSetting)
            : base(market, marketAccount, marketSetting)
        { }
        #endregion

        #region Implement Methods
        /// <summary>
        /// Makes no server call and always succeeds, replacing whatever session was passed in with
        /// a new logged-in one; credentials are only exercised later, when InvokeAPI signs a
        /// private request.
        /// </summary>
        public bool Login(ref MarketSession marketSession, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            marketSession = new MarketSession();
            marketSession.LoginFlag = true;
            marketSession.LastUpdatedDate = DateTime.Now;
            return true;
        }

        /// <summary>
        /// JObject.Parse runs before the try block, so a body that is not JSON throws to the
        /// caller; only failures while mapping fields inside GetTickerDataFromJ become a
        /// ClientDataParseError.
        /// </summary>
        public IList<MarketTicker> GetAllTickers(out ErrorMsg errorMsg)
        {
            string url = "https://data.btcchina.com/data/ticker?market=all"; 
            string resultStr = WebPageGetter.GetWebPage(url, "get");
            errorMsg = null;
            dynamic jsonResult = JObject.Parse(resultStr);
            try
            {
                return GetTickerDataFromJ(jsonResult);
            }
            catch (Exception ex)
            {
                BrivaNexLogger.Error(ex.Message+"\r\n"+ex.StackTrace);
                errorMsg = ErrorMsg.NewClientDataParseError(Market.MarketCode, "GetTicker", "数据解析错误", resultStr);
                return null;
            }
        }
        
        /// <summary>
        /// Only top-level keys starting with "ticker" are read. The pair comes from the text after
        /// the first underscore, e.g. "ticker_ltcbtc" passes "ltcbtc" to ConvertStringToTradePair,
        /// while a bare "ticker" key leaves TradePair null for GetTicker to fill. A missing or
        /// non-numeric field makes the double cast throw, which the callers catch.
        /// </summary>
        private IList<MarketTicker> GetTickerDataFromJ(dynamic tickerToken)
        {
            var returnList = new List<MarketTicker>();
            var tickerDict = tickerToken as IDictionary<string, JToken>;
            foreach (var k in tickerDict)
            {
                string key = k.Key;
                if (key.StartsWith("ticker"))
                {
                    TradePair tp =null;
                    if (key.IndexOf("_") > 0)
                    {
                        tp = this.ConvertStringToTradePair(key.Substring(key.IndexOf("_")+1));
                    }
                    dynamic tick = k.Value;
                    var ticker = new MarketTicker
                    {
                        Buy = (double)tick["buy"],
                        Sell = (double)tick["sell"],
                        High = (double)tick["high"],
                        Low = (double)tick["low"],
                        Volume = (double)tick["vol"],
                        Last = (double)tick["last"]
                    };
                    ticker.MarketCode = this.Market.MarketCode;
                    ticker.TradePair = tp;
                    ticker.LastUpdatedDate = DateTime.Now;
                    returnList.Add(ticker);
                }
            }
            return returnList;
        }
        
        public MarketTicker GetTicker(TradePair tradePair, out ErrorMsg errorMsg)
        {
            // With no pair, the all-markets ticker is fetched and only the first ticker found in
            // the JSON is returned.
            string url = "https://data.btcchina.com/data/ticker?market=" + (tradePair == null ? "all" : ConvertTradePairToString(tradePair)); 
            string resultStr = WebPageGetter.GetWebPage(url, "get");
            errorMsg = null;
            dynamic jsonResult = JObject.Parse(resultStr);
            // A request for one market must come back with a "ticker" key; anything else is
            // reported as a server format error before any parsing.
            if (tradePair != null && jsonResult["ticker"] == null)
            {
                errorMsg = ErrorMsg.NewServerUnKnowError(Market.MarketCode, "GetTicker", "返回的行情数据格式错误", resultStr);
                return null;
            }
            try
            {
                // An empty list makes the index throw ArgumentOutOfRangeException, which is
                // reported as a parse error like any other mapping failure.
                var ticker = this.GetTickerDataFromJ(jsonResult)[0];
                // The caller's pair wins because a single-market reply uses the bare "ticker" key,
                // which yields no parsed pair.
                ticker.TradePair = tradePair ?? ticker.TradePair;
                return ticker;
            }
            catch (Exception ex)
            {
                BrivaNexLogger.Error(ex.Message + "\r\n" + ex.StackTrace);
                errorMsg = ErrorMsg.NewClientDataParseError(Market.MarketCode, "GetTicker", "数据解析错误", resultStr);
                return null;
            }
        }

        public MarketDepth GetMarketDepth(TradePair tradePair, out ErrorMsg errorMsg)
        {
            string url = "https://data.btcchina.com/data/orderbook?market=" + this.ConvertTradePairToString(tradePair); 
            string resultStr = WebPageGetter.GetWebPage(url, "get");
            errorMsg = null;
            dynamic jsonResult = JObject.Parse(resultStr);
            // The presence of "asks" is the only success test for the reply.
            if (jsonResult["asks"] != null)
            {
                var marketDepth = new MarketDepth();
                JToken bids = jsonResult["bids"];
                JToken asks = jsonResult["asks"];
                // Each bid entry is a two-element array, [price, amount], and bids keep the order
                // they have in the response.
                marketDepth.Bids = bids.Children().Select(bid => new MarketDepthUnit
                {
                    Price = (double)bid.Children().ElementAt(0),
                    Amount = (double)bid.Children().ElementAt(1)
                }).ToList();

                // Asks are reversed, so the model holds them in the opposite order from the
                // response, unlike bids.
                marketDepth.Asks = asks.Children().Reverse().Select(ask => new MarketDepthUnit
                {
                    Price = (double)ask.Children().ElementAt(0),
                    Amount = (double)ask.Children().ElementAt(1)
                }).ToList();

                marketDepth.LastUpdatedDate = DateTime.Now;
                marketDepth.TradePair = tradePair;
                return marketDepth;
            }
            else
            {
                // The response text is not attached here, unlike the other error paths.
                errorMsg = ErrorMsg.NewClientUnKnowError(Market.MarketCode, "GetMarketDepth", "未获取到市场深度数据", "");
                return null;
            }
        }

        public MarketTrade GetMarketTrade(TradePair tradePair, out ErrorMsg errorMsg)
        {
            string url = "https://data.btcchina.com/data/historydata?market=" +this.ConvertTradePairToString(tradePair); 
            string resultStr = WebPageGetter.GetWebPage(url, "get");
            errorMsg = null;
            // Rejects bodies that are not a JSON array, such as error objects, before JArray.Parse
            // would throw on them.
            if (!resultStr.Trim().StartsWith("["))
            {
                errorMsg = ErrorMsg.NewServerUnKnowError(Market.MarketCode, "GetMarketTrade", "返回的交易数据格式错误", resultStr);
                return null;
            }
            dynamic jsonResult = JArray.Parse(resultStr);
            var marketTrade = new MarketTrade();
            try{
                // Dates are Unix seconds added to 1970-1-1 with no time-zone conversion; a type of
                // "sell" in any letter case maps to Sell and every other value maps to Buy.
                marketTrade.TradeList = ((JToken)jsonResult).Children().Select(tradeUnit => new MarketTradeUnit
                {
                    Price = (double)tradeUnit["price"],
                    Amount = (double)tradeUnit["amount"],
                    Date = DateTime.Parse("1970-1-1").AddSeconds((double)tradeUnit["date"]),
                    Type = tradeUnit["type"].ToString().ToLower()=="sell"? MarketTradeUnit.MarketTradeUnitType.Sell:MarketTradeUnit.MarketTradeUnitType.Buy,
                    Tid=(string)tradeUnit["tid"]
                }).ToList();
                marketTrade.LastUpdatedDate = DateTime.Now;
                marketTrade.TradePair = tradePair;
                return marketTrade;
            }catch(Exception ex){
                BrivaNexLogger.Error(ex.Message + "\r\n" + ex.StackTrace);
                errorMsg = ErrorMsg.NewClientDataParseError(Market.MarketCode, "GetMarketTrade", "数据解析错误", resultStr);
                return null;
            }
        }
        
        public AccountInfo GetAccountInfo(out ErrorMsg errorMsg)
        {
            dynamic jsonResult = null;
            // On failure InvokeAPI has already filled errorMsg; on success the reply holds
            // result.profile, result.balance and result.frozen.
            if (InvokeAPI(new JsonRequestParameter("getAccountInfo"), out jsonResult, out errorMsg))
            {
                dynamic profileToken = jsonResult["result"]["profile"];
                var accInfo = new AccountInfo
                {
                    Profile = new Profile
                    {
                        UserName = (string)profileToken["username"]
                    },
                    LastUpdatedDate = DateTime.Now
                };
                // Flag 0 records free balances and 1 records frozen ones, so both calls are needed
                // for a complete AccountInfo.
                this.GetFinanceDataFromJ(jsonResult["result"]["balance"], accInfo, 0);
                this.GetFinanceDataFromJ(jsonResult["result"]["frozen"], accInfo, 1);
                return accInfo;
            }
            else
                return null;
        }

        /// <summary>
        /// Each key is a currency code, upper-cased for the CurrencyTypeList lookup; a JSON null
        /// amount is stored as 0, and amountType 0 selects SetFreeAmount while any other value
        /// selects SetFrozenAmount.
        /// </summary>
        private void GetFinanceDataFromJ(dynamic financeToken, AccountInfo accInfo, int amountType)
        {
            var financeDict = financeToken as IDictionary<string, JToken>;
            foreach (var f in financeDict)
            {
                CurrencyType ctype = CurrencyType.CurrencyTypeList[f.Key.ToUpper()];
                if (amountType == 0)
                {
                    accInfo.SetFreeAmount(ctype, f.Value["amount"].Type == Newtonsoft.Json.Linq.JTokenType.Null ? 0 : (double)f.Value["amount"]);
                }
                else
                {
                    accInfo.SetFrozenAmount(ctype, f.Value["amount"].Type == Newtonsoft.Json.Linq.JTokenType.Null ? 0 : (double)f.Value["amount"]);
                }
            }
        }

        public IList<BTCTransaction> GetBTCTransactions(string type, int limitCount, out ErrorMsg errorMsg)
        {
            dynamic jsonResult = null;
            // type and limitCount are sent as positional params in that order, and they also
            // appear in the signed params string.
            if (InvokeAPI(new JsonRequestParameter("getTransactions", type, limitCount), out jsonResult, out errorMsg))
            {
                var transactionsToken = jsonResult["result"]["transaction"];
                // The cny_amount field goes into CashAmount; date is Unix seconds from 1970-1-1.
                return ((JToken)transactionsToken).Children().Select(transaction => new BTCTransaction
                {
                    BtcAmount = (double)transaction["btc_amount"],
                    Id = (string)transaction["id"],
                    Type = (string)transaction["type"],
                    CashAmount = (double)transaction["cny_amount"],
                    Date = DateTime.Parse("1970-1-1").AddSeconds((double)transaction["date"])
                }).ToList();
            }
            else
                return null;
        }
        
        public MarketOrder GetOrder(TradePair tradePair, string orderId, out ErrorMsg errorMsg)
        {
            dynamic jsonResult = null;
            // orderId must parse as a long, otherwise long.Parse throws before any request is
            // sent.
            if (InvokeAPI(new JsonRequestParameter("getOrder", long.Parse(orderId), ConvertTradePairToString(tradePair)), out jsonResult, out errorMsg))
            {
                var orderToken = jsonResult["result"]["order"];
                var order = ConvertJTokenToOrder(orderToken);
                // When no pair is given, the order is labelled BTC/CNY.
                if (tradePair == null)
                    order.TradePair = new TradePair(CurrencyType.BTC, CurrencyType.CNY);
                else
                    order.TradePair = tradePair;
                return order;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns every value unchanged, the three listed included; ConvertJTokenToOrder relies on
        /// "open" coming through as is to detect partial fills.
        /// </summary>
        private String ConvertStatus(String originalStatus)
        {
            switch (originalStatus)
            {
                case "closed":
                    return "closed";
                case "cancelled":
                    return "cancelled";
                case "open":
                    return "open";
                default:
                    return originalStatus;
            }
        }
        
        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, out ErrorMsg errorMsg)
        {
            // Uses a default limit of 50 orders.
            return this.GetOrders(openOnly, tradePair, 50, out errorMsg);
        }

        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, int maxCount, out ErrorMsg errorMsg)
        {
            dynamic jsonResult = null;
            // A null pair sends "ALL". openOnly is serialized as true or false in the JSON body
            // but becomes "1" or an empty string in the signed params.
            if (InvokeAPI(new JsonRequestParameter("getOrders", openOnly, ((tradePair == null ? "ALL" : ConvertTradePairToString(tradePair))),maxCount), out jsonResult, out errorMsg))
            {
                IList<MarketOrder> returnList = new List<MarketOrder>();
                var ordersToken = jsonResult["result"] as IDictionary<string, JToken>;
                foreach (var k in ordersToken)
                {
                    string key = k.Key;
                    // Order lists sit under keys starting with "order"; with no pair given, the
                    // pair comes from the text after the underscore, e.g. "order_ltccny" gives
                    // "ltccny".
                    if (key.StartsWith("order"))
                    {
                        TradePair tp = null;
                        if (tradePair == null)
                        {
                            tp = this.ConvertStringToTradePair(key.Substring(key.IndexOf("_") + 1));
                        }
                        else
                        {
                            tp = tradePair;
                        }
                        // Each matching key holds an array of order objects, and every one of them
                        // is tagged with the same pair.
                        var jArr = ordersToken[k.Key].Children();
                        foreach (dynamic order in jArr)
                        {
                            var marketOrder = ConvertJTokenToOrder(order);

                            marketOrder.TradePair = tp;
                            returnList.Add(marketOrder);
                        }
                    }
                }
                return returnList;
            }
            else 
            {
                return null;
            }
        }

        /// <summary>
        /// A "sell" type in any letter case becomes "ask" and every other type becomes "bid";
        /// DealPrice is filled from the order price.
        /// </summary>
        private MarketOrder ConvertJTokenToOrder(dynamic order)
        {
            var marketOrder = new MarketOrder
              {
                  Currency = CurrencyType.CurrencyTypeList[order["currency"].ToString().ToUpper()],
                  OrderId = (string)order["id"],
                  Type = order["type"].ToString().ToLower() == "sell" ? "ask" : "bid",
                  Amount = (double)order["amount"],
                  AmountOriginal = (double)order["amount_original"],
                  Price = (double)order["price"],
                  DealPrice = (double)order["price"],
                  Date = DateTime.Parse("1970-1-1").AddSeconds((double)order["date"]),
                  Status = this.ConvertStatus((string)order["status"])
              };
            // An open order with part of its amount left is marked "partly", e.g. amount 0.4
            // against amount_original 1.0.
            if (marketOrder.Status == "open" && (marketOrder.Amount < marketOrder.AmountOriginal))
                marketOrder.Status = "partly";
            return marketOrder;
        }

        /// <summary>
        /// Sends price, AmountOriginal and the pair string as positional params. The order object
        /// is changed in place: a positive integer result is the new order id and sets the status
        /// to "open", while a zero or negative result, or a failed call, sets it to "failed".
        /// </summary>
        private bool Trade(MarketOrder order, bool isBuy, out ErrorMsg errorMsg)
        {
            string method = isBuy ? "buyOrder2" : "sellOrder2";
            dynamic jsonResult = null;
            if (InvokeAPI(new JsonRequestParameter(method, order.Price, order.AmountOriginal, this.ConvertTradePairToString(order.TradePair)), out jsonResult, out errorMsg))
            {
                if ((int)jsonResult["result"] > 0)
                {
                    order.Status = "open";
                    order.OrderId = ((object)jsonResult["result"]).ToString();
                    return true;
                }
                else
                {
                    order.Status = "failed";
                    return false;
                }
            }
            else
            {
                order.Status = "failed";
                return false;
            }
        }

        public bool BuyOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            return this.Trade(order, true, out errorMsg);
        }

        public bool SellOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            return this.Trade(order, false, out errorMsg);
        }

        /// <summary>
        /// OrderId must parse as a long. The status becomes "cancelled" only when the server
        /// returns true, and that boolean is also the return value.
        /// </summary>
        public bool CancelOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            dynamic jsonResult = null;
            if (this.InvokeAPI(new JsonRequestParameter("cancelOrder", long.Parse(order.OrderId), ConvertTradePairToString(order.TradePair)), out jsonResult, out errorMsg))
            {
                if ((bool)jsonResult["result"])
                    order.Status = "cancelled";
                return (bool)jsonResult["result"];
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The tonce is microseconds since the Unix epoch plus a per-thread offset below 100000.
        /// The lock and the 1 ms sleep keep successive calls at least a millisecond apart. For
        /// example, 1,000,000.5 ms since the epoch gives 1,000,000,500, and an offset of 42,000
        /// makes the tonce 1,000,042,500.
        /// </summary>
        private string GetTonce()
        {
            lock (synObj)
            {
                Thread.Sleep(1);
                TimeSpan ts = DateTime.UtcNow - (new DateTime(1970, 1, 1));
                long microTime = (Convert.ToInt64(ts.TotalMilliseconds * 1000) + GetRandomNum());
                return Convert.ToString(microTime, CultureInfo.InvariantCulture);
            }
        }

        private long GetRandomNum()
        {
            // Seeding with the managed thread id makes every call on the same thread return the
            // same number, so tonces from one thread keep rising with the clock.
            return new Random(Thread.CurrentThread.ManagedThreadId).Next(100000);
        }

        /// <summary>
        /// The signed string lists tonce, accesskey, requestmethod, id, method and params in a
        /// fixed order. The params are joined with commas, with bools as "1" or empty and other
        /// values in invariant culture, so getOrders(true, "ALL", 50) signs "1,ALL,50" and false
        /// signs ",ALL,50". The hash is base64-encoded with the access key as Basic credentials.
        /// One tonce is used for both the signature and the header, so both must come from this
        /// single GetTonce call.
        /// </summary>
        private bool InvokeAPI(JsonRequestParameter request, out dynamic json, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            string postData = JsonConvert.SerializeObject(request);
            string tonce = GetTonce();
            var parameters = new NameValueCollection
            {
                {"tonce", tonce},
                {"accesskey", this.MarketAccount.DeAccessKey},
                {"requestmethod", "post"},
                {"id",request.Id.ToString(CultureInfo.InvariantCulture)},
                {"method",request.Method},
                {"params",request.Parameters == null ? string.Empty : string.Join(",",request.Parameters.Select(v=> (v is bool)?((bool)v?"1":string.Empty):Convert.ToString(v, CultureInfo.InvariantCulture)))}
            };
            string query = BuildQueryString(parameters);
            string hash=this.GetHMACHash("HMACSHA1", this.MarketAccount.DeSecretKey,query);
            var base64 = Convert.ToBase64String(Encoding.ASCII.GetBytes(this.MarketAccount.DeAccessKey + ':' + hash));
            string resultStr = SendPostByWebRequest(base64, tonce, postData);
            // A reply containing "(401)" is returned as a web-request error without parsing; any
            // other body is parsed as a JObject, and text that is not JSON throws to the caller.
            if (resultStr.Contains("(401)"))
            {
                json = null;
                errorMsg = new ErrorMsg { MarketCode = Market.MarketCode, Message = resultStr, Code = ErrorMsg.ServerWebRequestErrorCode, Method = request.Method };
                return false;
            }
            json = JObject.Parse(resultStr);

            // A null result from CheckErrorMsg is the only success signal.
            errorMsg = CheckErrorMsg(request.Method, json);
            return errorMsg == null;
        }

        private string SendPostByWebRequest(string base64, string tonce, string postData)
        {
            // The credentials and tonce travel as headers, and the JSON-RPC request is sent as the
            // POST body.
            string url = "https://api.btcchina.com/api_trade_v1.php"; 
            var httpParser = new HttpHelper();
            var httpItem = new HttpItem()
            {
                URL = url,
                Method = "POST",
                ContentType = "application/json-rpc",
                Postdata = postData
            };
                httpItem.Header["Authorization"] = "Basic " + base64;
                httpItem.Header["Json-Rpc-Tonce"] = tonce;
                var httpResult= httpParser.GetHtml(httpItem);
                return httpResult.Html;            
        }

        /// <summary>
        /// Serializes to the JSON-RPC body {"method":...,"params":[...],"id":1}. The same Method,
        /// Parameters and Id also feed the signed query string, so they must match what is posted.
        /// </summary>
        public class JsonRequestParameter
        {
            public JsonRequestParameter(string method, params object[] parameters)
            {
                this.Method = method;
                // A null params array becomes an empty one, so InvokeAPI signs an empty params
                // string.
                this.Parameters = parameters ?? new object[0];
                // Every request uses id 1.
                this.Id = 1;
            }

            [JsonProperty(PropertyName = "method")]
            public string Method { get; set; }

            [JsonProperty(PropertyName = "params")]
            public object[] Parameters { get; set; }

            [JsonProperty(PropertyName = "id")]
            public long Id { get; set; }
        }

        /// <summary>
        /// Prefixes the given text with "error:".
        /// </summary>
        String ConErrCustomMsg(String errInfo)
        {
            return "error:" + errInfo;
        }

        /// <summary>
        /// An "error" object takes precedence and its message and code are copied. Otherwise a
        /// missing "result" becomes a data-format error carrying the whole JSON, and a null return
        /// means the call succeeded.
        /// </summary>
        private ErrorMsg CheckErrorMsg(string method, JObject json)
        {
            ErrorMsg errorMsg = null;
            
            if (json["error"] != null)
            {
                errorMsg = new ErrorMsg()
                {
                    MarketCode = Market.MarketCode,
                    Message = (string)json["error"]["message"],
                    Code = (string)json["error"]["code"],
                    Method = method
                };
                return errorMsg;
            }
            if (json["result"] == null)
            {
                errorMsg = ErrorMsg.NewServerDataFormatError(Market.MarketCode, method, "", json.ToString());
            }
            return errorMsg;
        }

        #endregion
    }

    
}
