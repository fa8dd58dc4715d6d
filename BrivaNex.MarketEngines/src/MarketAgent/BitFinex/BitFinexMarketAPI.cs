/*
 * Connects one exchange's v1 REST interface to the engine's market API. Public data (ticker, order
 * book, recent trades) comes from unsigned GET requests whose URLs are built by GetHQUrl. Balances
 * and order query, placement and cancellation go through InvokeAPI instead, which signs a JSON
 * payload with the account keys and returns the reply as a JObject. InvokeAPI wraps array replies
 * under a "result" key, so callers read json["result"], and CheckErrorMsg turns any reply with a
 * "message" field into an ErrorMsg. ConvertJTokenToOrder maps order JSON for GetOrder, GetOrders
 * and CancelOrder, and signed calls share one lock so each nonce is taken and sent before the next
 * call begins.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BrivaNex.MarketEngines.Model;
using BrivaNex.Utility;
using Newtonsoft.Json.Linq;

namespace BrivaNex.MarketEngines.MarketAgent.BitFinex
{
    public class BitFinexMarketAPI : MarketAPIBase, IMarketAPI
    {
        /// <summary>
        /// Fills the list with three fixed pairs on the first read only; later reads return that
        /// same list instance, so changes a caller makes to it persist.
        /// </summary>
        public IList<TradePair> SupportedTradePairs
        {
            get 
            {
                if (supportedTradePairs.Count == 0)
                {
                    supportedTradePairs.Add(new TradePair(CurrencyType.BTC, CurrencyType.USD));
                    supportedTradePairs.Add(new TradePair(CurrencyType.LTC, CurrencyType.USD));
                    supportedTradePairs.Add(new TradePair(CurrencyType.LTC, CurrencyType.BTC));
                }
                return supportedTradePairs;
            }
        }

        protected override string TradePairSplitStr
        {
            get { return ""; }
        }

        public bool CanGetAllTickers
        {
            get { return false; }
        }

        /// <summary>
        /// Starts empty and is filled lazily by SupportedTradePairs.
        /// </summary>
        private IList<TradePair> supportedTradePairs = new List<TradePair>();
        /// <summary>
        /// Lock object held by InvokeAPI for the whole signed request.
        /// </summary>
        private Object synObj = new Object();

        public BitFinexMarketAPI(Market market, MarketAccount marketAccount, MarketSetting marketSetting)
            : base(market, marketAccount, marketSetting)
        {
        }

        /// <summary>
        /// Makes no network call: it replaces the session with a new one marked logged in and
        /// stamped with local time, because private calls authenticate each request through the
        /// signed headers built in InvokeAPI.
        /// </summary>
        public bool Login(ref MarketSession marketSession, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            marketSession = new MarketSession();
            marketSession.LoginFlag = true;
            marketSession.LastUpdatedDate = DateTime.Now;
            return true;
        }

        public IList<MarketTicker> GetAllTickers(out ErrorMsg errorMsg)
        {
            errorMsg = null;
            return null;
        }

        /// <summary>
        /// Joins the data kind (such as "pubticker", "book" or "trades") with the pair text from
        /// ConvertTradePairToString, lowercased, as the last two path segments.
        /// </summary>
        private string GetHQUrl(string hqType, TradePair tradePair)
        {
            return string.Format("https://api.bitfinex.com/v1/{0}/{1}", hqType, ConvertTradePairToString(tradePair).ToLower());
        }

        /// <summary>
        /// Maps the server's bid to Buy and ask to Sell, then stamps the market code and the local
        /// time.
        /// </summary>
        private MarketTicker GetTickerDataFromJ(JToken tickerToken)
        {
            MarketTicker marketTicker = new MarketTicker()
            {
                Buy = (double)tickerToken["bid"],
                Sell = (double)tickerToken["ask"],
                High = (double)tickerToken["high"],
                Low = (double)tickerToken["low"],
                Volume = (double)tickerToken["volume"],
                Last = (double)tickerToken["last_price"]
            };
            marketTicker.MarketCode = Market.MarketCode;
            marketTicker.LastUpdatedDate = DateTime.Now;
            return marketTicker;
        }

        /// <summary>
        /// errorMsg is always null here; network and JSON parse failures surface as exceptions, not
        /// as an ErrorMsg.
        /// </summary>
        public MarketTicker GetTicker(TradePair tradePair, out ErrorMsg errorMsg)
        {
            string url = GetHQUrl("pubticker", tradePair);
            string strJsonData = WebPageGetter.GetWebPage(url, "get");
            errorMsg = null;
            JObject jTickerData = JObject.Parse(strJsonData);
            MarketTicker marketTicker = GetTickerDataFromJ(jTickerData);
            marketTicker.TradePair = tradePair;
            return marketTicker;
        }

        /// <summary>
        /// Bids and asks keep the order the server lists them in, and each entry carries only a
        /// price and an amount.
        /// </summary>
        public MarketDepth GetMarketDepth(TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            string url = GetHQUrl("book", tradePair);
            string strJsonData = WebPageGetter.GetWebPage(url, "get");
            JObject jCompositeData = JObject.Parse(strJsonData);
            return new MarketDepth
            {
                Bids = (from bid in jCompositeData["bids"].Children() select new MarketDepthUnit() { Price = (double)bid["price"], Amount = (double)bid["amount"], }).ToList(),
                Asks = (from ask in jCompositeData["asks"].Children() select new MarketDepthUnit() { Price = (double)ask["price"], Amount = (double)ask["amount"] }).ToList(),
                LastUpdatedDate = DateTime.Now,
                TradePair = tradePair
            };
        }

        /// <summary>
        /// Reverse flips the server's listing order of the trades. A "type" of "buy" maps to Buy
        /// and any other value maps to Sell, and the timestamp is read as whole Unix seconds.
        /// </summary>
        public MarketTrade GetMarketTrade(TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            string url = GetHQUrl("trades", tradePair);
            string strJsonData = WebPageGetter.GetWebPage(url, "get");
            JToken jTrades = JToken.Parse(strJsonData);
            return new MarketTrade
            {
                TradeList = (from tradeUnit in jTrades.Children().Reverse() select new MarketTradeUnit() { Price = (double)tradeUnit["price"], Amount=(double)tradeUnit["amount"], Date=UnixTime.ConvertToDateTimeWithTotalSeconds((long)tradeUnit["timestamp"]), Type=(string)(tradeUnit["type"])=="buy"?MarketTradeUnit.MarketTradeUnitType.Buy:MarketTradeUnit.MarketTradeUnitType.Sell, Tid=(string)tradeUnit["tid"]  }).ToList(),
                LastUpdatedDate = DateTime.Now,
                TradePair = tradePair
            };
        }

        /// <summary>
        /// Returns null with errorMsg set when the server replies with a message. Otherwise the
        /// balance array, wrapped under "result" by InvokeAPI, fills a new AccountInfo.
        /// </summary>
        public AccountInfo GetAccountInfo(out ErrorMsg errorMsg)
        {
            JObject json;
            if (InvokeAPI("balances", null, out json, out errorMsg))
            {
                AccountInfo accInfo = new AccountInfo()
                {
                    Profile = new Profile(),
                    LastUpdatedDate = DateTime.Now
                };
                GetFinanceDataFromJ(json["result"], accInfo);
                return accInfo;
            }
            return null;
        }

        /// <summary>
        /// The frozen part is total minus available: amount 1.5 with available 1.2 adds 1.2 free
        /// and 0.3 frozen. Currency codes are uppercased before the lookup in CurrencyTypeList.
        /// </summary>
        private void GetFinanceDataFromJ(JToken financeToken, AccountInfo accInfo)
        {
            foreach (JObject balance in financeToken.Children())
            {
                string currStr = balance["currency"].ToString().ToUpper();
                CurrencyType currencyType = CurrencyType.CurrencyTypeList[currStr];
                double total = (double)balance["amount"];
                double available = (double)balance["available"];
                double frozen = total - available;
                accInfo.AddFreeAmount(currencyType, available);
                accInfo.AddFrozenAmount(currencyType, frozen);
            }
        }

        public IList<BTCTransaction> GetBTCTransactions(string type, int limitCount, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            return null;
        }

        /// <summary>
        /// orderId must be decimal digits that fit an int, or int.Parse throws. The reply is a
        /// single object, so the root JObject is converted directly, and the caller's pair
        /// overrides the parsed one.
        /// </summary>
        public MarketOrder GetOrder(TradePair tradePair, string orderId, out ErrorMsg errorMsg)
        {
            JObject json = null;
            JObject parameters = new JObject();
            parameters.Add("order_id", int.Parse(orderId));
            if (InvokeAPI("order/status", parameters, out json, out errorMsg))
            {
                MarketOrder order = ConvertJTokenToOrder(json);
                order.TradePair = tradePair;
                return order;
            }
            return null;
        }

        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, out ErrorMsg errorMsg)
        {
            // Uses a cap of 50 orders.
            return GetOrders(openOnly, tradePair, 50, out errorMsg);
        }

        /// <summary>
        /// Open orders are always fetched first. Because of the short-circuit, history
        /// ("orders/hist", limited to maxCount) is requested only when openOnly is false and the
        /// first call succeeded. If either call reports an error, null is returned with that call's
        /// errorMsg.
        /// </summary>
        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, int maxCount, out ErrorMsg errorMsg)
        {
            JObject json = null;
            JObject history = null;
            //活动委托之外，需要时再取已结束的委托
            if (InvokeAPI("orders", null, out json, out errorMsg)
                && (openOnly || InvokeAPI("orders/hist", new JObject() { { "limit", maxCount } }, out history, out errorMsg)))
            {
                IList<MarketOrder> orders = new List<MarketOrder>();
                // Open orders come before history. The pair filter runs before Take, so open
                // orders fill the cap first: with maxCount 50 and 10 matching open orders, at most
                // 40 history entries follow. A null tradePair keeps every pair.
                foreach (JObject order in json["result"].Children().Concat(history == null ? Enumerable.Empty<JToken>() : history["result"].Children()))
                {
                    MarketOrder marketOrder = ConvertJTokenToOrder(order);
                    if (tradePair == null || tradePair.Equals(marketOrder.TradePair))
                    {
                        orders.Add(marketOrder);
                    }
                }
                return orders.Take(maxCount).ToList();
            }
            return null;
        }

        /// <summary>
        /// Builds a MarketOrder from the server's order fields. "sell" becomes "ask" and any other
        /// side becomes "bid". A null price becomes 0, and the timestamp is read as a double and
        /// then truncated to whole seconds.
        /// </summary>
        private MarketOrder ConvertJTokenToOrder(JToken order)
        {
            MarketOrder marketOrder = new MarketOrder();
            marketOrder.OrderId = (string)order["id"];
            marketOrder.Type = order["side"].ToString() == "sell" ? "ask" : "bid";
            marketOrder.Amount = (double)order["remaining_amount"];
            marketOrder.AmountOriginal = (double)order["original_amount"];
            marketOrder.Price = order["price"].Type == JTokenType.Null ? 0 : (double)order["price"];
            marketOrder.DealPrice = (double)order["avg_execution_price"];
            marketOrder.Date = UnixTime.ConvertToDateTimeWithTotalSeconds((long)(double)order["timestamp"]);
            marketOrder.TradePair = ConvertStringToTradePair((string)order["symbol"]);
            // is_live takes precedence over is_cancelled, and an order that is neither is treated
            // as closed.
            if ((bool)order["is_live"])
            {
                marketOrder.Status =  "open";
            }
            else if ((bool)order["is_cancelled"])
            {
                marketOrder.Status = "cancelled";
            }
            else
            {
                marketOrder.Status = "closed";
            }
            
            // A live order that is partly filled is reported as "partly": original 2 with
            // remaining 0.5 qualifies, while remaining 2 stays "open".
            if (marketOrder.Status == "open" && marketOrder.Amount < marketOrder.AmountOriginal)
            {
                marketOrder.Status = "partly";
            }
            
            return marketOrder;
        }

        /// <summary>
        /// Always places an "exchange limit" order for AmountOriginal at Price. On success it sets
        /// Status to "open" and stores the server's order_id; on an error reply it sets Status to
        /// "failed". Exceptions from InvokeAPI leave Status untouched.
        /// </summary>
        private bool Trade(MarketOrder order, bool isBuy, out ErrorMsg errorMsg)
        {
            string side = isBuy ? "buy" : "sell";
            string type = "exchange limit";
            string pair = ConvertTradePairToString(order.TradePair).ToLower();
            JObject json = null;
            JObject parameters = new JObject();
            parameters.Add("symbol", pair);
            parameters.Add("exchange", "all");
            parameters.Add("side", side);
            parameters.Add("type", type);
            // Invariant culture keeps '.' as the decimal separator whatever the machine's locale
            // is.
            parameters.Add("price", order.Price.ToString(System.Globalization.CultureInfo.InvariantCulture));
            parameters.Add("amount", order.AmountOriginal.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (InvokeAPI("order/new", parameters, out json, out errorMsg))
            {
                order.Status = "open";
                order.OrderId = json["order_id"].ToString();
                return true;
            }
            else
            {
                order.Status = "failed";
                return false;
            }
        }

        public bool BuyOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            return Trade(order, true, out errorMsg);
        }

        public bool SellOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            return Trade(order, false, out errorMsg);
        }

        /// <summary>
        /// Sends the numeric order id, so OrderId must parse as an int. The result is true once the
        /// reply has no server message and converts to an order, and the passed order's own Status
        /// is not changed here.
        /// </summary>
        public bool CancelOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            JObject json = null;
            JObject parameters = new JObject();
            parameters.Add("order_id", int.Parse(order.OrderId));
            if (InvokeAPI("order/cancel", parameters, out json, out errorMsg))
            {
                MarketOrder cancelledOrder = ConvertJTokenToOrder(json);
                if (cancelledOrder != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Signs and posts one private request. It adds "nonce" and "request" to the parameters,
        /// serializes them to JSON, base64-encodes that as the payload and signs the payload with
        /// HMAC-SHA384 using the secret key. The key, payload and signature travel as headers on a
        /// POST with an empty body. The caller's JObject is changed in place, so passing the same
        /// instance twice makes Add throw on the duplicate keys.
        /// </summary>
        private bool InvokeAPI(string method, JObject parameters, out JObject json, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            if (parameters == null)
            {
                parameters = new JObject();
            }
            lock (synObj)
            {
                // UTC ticks give each call a larger nonce than the one before, and taking it
                // inside the lock keeps the nonce order and the send order the same.
                parameters.Add("nonce", DateTime.UtcNow.Ticks.ToString());
                string url_path = string.Format("/v1/{0}", method);
                parameters.Add("request", url_path);
                string parametersStr = parameters.ToString();
                string jsonPayload = Convert.ToBase64String(Encoding.UTF8.GetBytes(parametersStr));
                string signature = GetHMACHash("HMACSHA384", MarketAccount.DeSecretKey, jsonPayload);
                HttpWebRequest webRequest = WebRequest.Create(ApiServer.MapUrl(String.Format("https://api.bitfinex.com{0}",url_path))) as HttpWebRequest;
                webRequest.Headers.Add("X-BFX-APIKEY", MarketAccount.DeAccessKey);
                webRequest.Headers.Add("X-BFX-PAYLOAD", jsonPayload);
                webRequest.Headers.Add("X-BFX-SIGNATURE", signature);
                webRequest.Method = "POST";
                webRequest.ContentLength = 0;
                string resultStr = null;
                try
                {
                    HttpWebResponse response = webRequest.GetResponse() as HttpWebResponse;
                    System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream());
                    resultStr = reader.ReadToEnd();
                    reader.Close();
                }
                catch (WebException webException)
                {
                    HttpWebResponse errorResponse = (HttpWebResponse)webException.Response;
                    if (errorResponse != null && errorResponse.StatusCode == HttpStatusCode.BadRequest)
                    {
                        System.IO.StreamReader reader = new System.IO.StreamReader(errorResponse.GetResponseStream());
                        resultStr = reader.ReadToEnd();
                        reader.Close();
                    }
                    else
                    {
                        throw webException;
                    }
                }
                // Array replies are wrapped so every caller gets a JObject: "[{...}]" becomes
                // {result:[{...}]}. Json.NET accepts the unquoted key.
                if (resultStr.StartsWith("["))
                {
                    json = JObject.Parse("{result:" + resultStr + "}");
                }
                else
                {
                    json = JObject.Parse(resultStr);
                }
                errorMsg = CheckErrorMsg(method, json);
                return errorMsg == null;
            }
        }

        /// <summary>
        /// Any reply that has a "message" key counts as an error, recorded with the generic
        /// unknown-error code and the method name.
        /// </summary>
        private ErrorMsg CheckErrorMsg(string method, JObject json)
        {
            ErrorMsg errorMsg = null;
            if (json["message"] != null)
            {
                errorMsg = new ErrorMsg()
                {
                    MarketCode = Market.MarketCode,
                    Message = (string)json["message"],
                    Code = ErrorMsg.ServerUnKonwErrorCode,
                    Method = method
                };
            }
            return errorMsg;
        }
    }
}
