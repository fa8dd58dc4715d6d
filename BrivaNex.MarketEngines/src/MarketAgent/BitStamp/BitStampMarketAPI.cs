/*
 * Talks to the Bitstamp HTTP API for one account. Public data (ticker, order book and recent
 * trades) comes from plain GET requests and is parsed straight into model objects. Account calls
 * go through InvokeAPI, which signs each POST with a fresh nonce, turns the response into a
 * JObject and converts an error field into an ErrorMsg. Only BTC/USD is handled: order parsing
 * stamps every order with it, and no public request names a pair. Orders are found by scanning the
 * open-orders list, so an order that is no longer open is not found.
 */
using BrivaNex.MarketEngines.Model;
using BrivaNex.Utility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace BrivaNex.MarketEngines.MarketAgent.BitStamp
{
    public class BitStampMarketAPI : MarketAPIBase, IMarketAPI
    {

        /// <summary>
        /// Filled lazily by SupportedTradePairs on first read. The same list instance is returned
        /// every time, so anything a caller adds stays in it.
        /// </summary>
        private IList<TradePair> supportedTradePairs = new List<TradePair> ();

        /// <summary>
        /// Separator handed to the base class for trade-pair text. Nothing in this class reads it.
        /// </summary>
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
                // Runs only while the list is empty, so BTC/USD is added once.
                if (supportedTradePairs.Count == 0)
                {
                    supportedTradePairs.Add (new TradePair (CurrencyType.BTC, CurrencyType.USD));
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

        public BitStampMarketAPI (Market market, MarketAccount marketAccount, MarketSetting marketSetting) : base (market, marketAccount, marketSetting)
        {
            IniErrorMsgList ();
        }

        /// <summary>
        /// No network call is made. The session is created already marked as logged in, because
        /// InvokeAPI signs every private request on its own. Any session passed in is replaced.
        /// </summary>
        public bool Login (ref MarketSession marketSession, out ErrorMsg errorMsg)
        {
            marketSession = new MarketSession ();
            marketSession.LastUpdatedDate = DateTime.Now;
            marketSession.LoginFlag = true;
            errorMsg = null;
            return true;
        }

        /// <summary>
        /// Returns null with no error, which matches CanGetAllTickers being false.
        /// </summary>
        public IList<MarketTicker> GetAllTickers (out ErrorMsg errorMsg)
        {
            errorMsg = null;
            return null;
        }

        /// <summary>
        /// The method name becomes a path segment followed by a trailing slash, for example ticker
        /// or open_orders.
        /// </summary>
        private string GetAPIUrl (string method)
        {
            return string.Format ("https://www.bitstamp.net/api/{0}/", method);
        }

        /// <summary>
        /// The request names no pair, and tradePair is only copied onto the result. errorMsg is
        /// always null here, so a failed request or malformed JSON surfaces as an exception, not as
        /// an ErrorMsg.
        /// </summary>
        public MarketTicker GetTicker (TradePair tradePair, out ErrorMsg errorMsg)
        {
            string url = GetAPIUrl ("ticker");
            string jsonRes = WebPageGetter.GetWebPage (url, "get");
            errorMsg = null;
            JObject json = JObject.Parse (jsonRes);

            // bid maps to Buy and ask maps to Sell.
            MarketTicker tic = new MarketTicker
            {
                Buy = (double)json["bid"],
                Sell = (double)json["ask"],
                High = (double)json["high"],
                Low = (double)json["low"],
                Volume = (double)json["volume"],
                Last = (double)json["last"],
                TradePair = tradePair
            };
            tic.MarketCode = Market.MarketCode;
            tic.LastUpdatedDate = DateTime.Now;
            return tic;
        }

        public MarketDepth GetMarketDepth (TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            string url = GetAPIUrl ("order_book");
            string jsonRes = WebPageGetter.GetWebPage (url, "get");
            JObject json = JObject.Parse (jsonRes);
            MarketDepth depth = new MarketDepth ();
            // Each side arrives as an array of two-element arrays, [price, amount]. At most the
            // first 100 levels per side are kept, in the order received.
            depth.Bids = json["bids"].Children ().Select (bid => new MarketDepthUnit () { Price = (double)bid.ToList () [0], Amount = (double)bid.ToList () [1] }).Take (100).ToList ();
            depth.Asks = json["asks"].Children ().Select (ask => new MarketDepthUnit () { Price = (double)ask.ToList () [0], Amount = (double)ask.ToList () [1] }).Take (100).ToList ();
            depth.TradePair = tradePair;
            depth.LastUpdatedDate = DateTime.Now;
            return depth;
        }

        public MarketTrade GetMarketTrade (TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            string url = GetAPIUrl ("transactions");
            string jsonRes = WebPageGetter.GetWebPage (url, "get");
            // The raw text is parsed before the try block, so malformed JSON throws to the caller.
            // Only errors while mapping fields become a client parse ErrorMsg, which carries the
            // raw response.
            JArray json = JArray.Parse (jsonRes);
            MarketTrade mt = new MarketTrade ();
            try
            {
                // Reverse flips the order in which the trades were received. date holds Unix
                // seconds and is converted to a DateTime.
                mt.TradeList = json.Children ().Reverse ().Select (tradeUnit => new MarketTradeUnit
                {
                    Price = (double)tradeUnit["price"],
                    Amount = (double)tradeUnit["amount"],
                    Date = UnixTime.ConvertToDateTimeWithTotalSeconds ((long)tradeUnit["date"]),
                    Tid = (string)tradeUnit["tid"]
                }).ToList ();

                mt.TradePair = tradePair;
                mt.LastUpdatedDate = DateTime.Now;
                return mt;
            }
            catch (Exception e)
            {
                BrivaNexLogger.Error (e.Message + "\r\n" + e.StackTrace);
                errorMsg = ErrorMsg.NewClientDataParseError (Market.MarketCode, "getMarketTrade", "", jsonRes);
                return null;
            }
        }

        /// <summary>
        /// Signed private call shared by every account method. Key, signature and nonce are
        /// appended to parameters, so a collection supplied by the caller is modified. Returns true
        /// when the response is the literal true (json is then null) or when it has no error field.
        /// </summary>
        private bool InvokeAPI (string method, NameValueCollection parameters, out JObject json, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            if (parameters == null)
            {
                parameters = new NameValueCollection ();
            }

            // The nonce is the current Unix time in milliseconds. The same string goes into both
            // the signed message and the form.
            string nonce = UnixTime.NowTotalMilliseconds.ToString ();
            parameters.Add ("key", MarketAccount.DeAccessKey);
            // HMAC-SHA256 keyed with the secret, computed over nonce, user name and access key
            // joined in that order, then upper-cased.
            string signature = GetHMACHash ("HMACSHA256", MarketAccount.DeSecretKey, nonce + MarketAccount.DeUserName
                                            + MarketAccount.DeAccessKey).ToUpper ();
            parameters.Add ("signature", signature);
            parameters.Add ("nonce", nonce);

            // Built only after all three signing fields are added, so they are sent in the form
            // body.
            string postdata = BuildQueryString (parameters, false);

            HttpItem item = new HttpItem ()
            {
                URL = GetAPIUrl (method),
                Method = "POST",
                Postdata = postdata,
                ContentType = "application/x-www-form-urlencoded"
            };
            HttpHelper http = new HttpHelper ();
            HttpResult ret = http.GetHtml (item);

            // Array responses are wrapped in an object keyed by the method name, so open_orders is
            // read back as json["open_orders"]. Json.NET accepts the unquoted property name.
            if (ret.Html.StartsWith ("["))
            {
                string jsonStr = "{" + method + ":" + ret.Html + "}";
                json = JObject.Parse (jsonStr);
            }
            else
            {
                // A bare true counts as success and skips error checking. json is null in that
                // case, which CancelOrder tolerates because it never reads json.
                if (ret.Html == "true")
                {
                    json = null;
                    return true;
                }
                json = JObject.Parse (ret.Html);
            }

            errorMsg = CheckErrorMsg (method, json);
            return errorMsg == null;
        }

        private ErrorMsg CheckErrorMsg (string method, JObject json)
        {
            ErrorMsg errorMsg = null;

            // The message prefers the __all__ entry when error is an object and otherwise uses the
            // whole error text. Code is left unset, so IsServerKnowServer returns true for these
            // records.
            if (json ["error"] != null)
            {
                errorMsg = new ErrorMsg ()
                {
                    MarketCode = Market.MarketCode,
                    Message = json ["error"].Type != JTokenType.Object || json ["error"] ["__all__"] == null ? json ["error"].ToString () : json ["error"] ["__all__"].ToString (),
                    Method = method
                };
                return errorMsg;
            }

            return errorMsg;
        }

        /// <summary>
        /// Returns null, with errorMsg set, when the signed balance call fails.
        /// </summary>
        public AccountInfo GetAccountInfo (out ErrorMsg errorMsg)
        {
            JObject json = null;
            if (InvokeAPI ("balance", null, out json, out errorMsg))
            {
                AccountInfo accInfo = new AccountInfo ();
                GetFinanceDataFromJ (json, accInfo);

                accInfo.LastUpdatedDate = DateTime.Now;

                return accInfo;
            }

            return null;
        }

        private void GetFinanceDataFromJ (JToken financeToken, AccountInfo accInfo)
        {
            // Treats the response as a flat map from key to value. Keys containing available give
            // free amounts, keys containing reserved give frozen amounts, and all other keys are
            // skipped.
            var financeDict = financeToken as IDictionary<string, JToken>;

            foreach (KeyValuePair<string, JToken> item in financeDict)
            {
                int amountType;
                CurrencyType currencyType = null;
                amountType = -1;
                string nameKey = item.Key;
                // The currency is the key without its suffix, upper-cased. For example,
                // btc_available sets the free amount of BTC, and usd_reserved sets the frozen
                // amount of USD.
                if (nameKey.Contains ("available"))
                {
                    currencyType = CurrencyType.CurrencyTypeList [nameKey.Replace ("_available", "").ToUpper ()];
                    amountType = 0;
                }
                else if (nameKey.Contains ("reserved"))
                {
                    currencyType = CurrencyType.CurrencyTypeList [nameKey.Replace ("_reserved", "").ToUpper ()];
                    amountType = 1;
                }

                if (amountType == 0)
                {
                    accInfo.SetFreeAmount (currencyType, (double)item.Value);
                }
                else if (amountType == 1)
                {
                    accInfo.SetFrozenAmount (currencyType, (double)item.Value);
                }
            }
        }

        /// <summary>
        /// Always throws. This connector offers no transaction history.
        /// </summary>
        public IList<BTCTransaction> GetBTCTransactions (string type, int limitCount, out ErrorMsg errorMsg)
        {
            throw new NotSupportedException ();
        }

        /// <summary>
        /// Searches only the open-orders list. A filled or cancelled order therefore returns null
        /// with errorMsg null, the same result as an unknown id.
        /// </summary>
        public MarketOrder GetOrder (TradePair tradePair, string orderId, out ErrorMsg errorMsg)
        {
            IList<MarketOrder> orderList = GetOrders (false, tradePair, out errorMsg);

            if (orderList == null || orderList.Count == 0)
            {
                return null;
            }

            return orderList.Where (order => order.OrderId == orderId).FirstOrDefault ();
        }

        /// <summary>
        /// Every parsed order is stamped BTC/USD with status open, since the list it comes from
        /// holds only open orders. Type 1 becomes ask, and any other value becomes bid.
        /// </summary>
        private IList<MarketOrder> GetOrderListFromJson (JToken json)
        {
            TradePair tp = new TradePair (CurrencyType.BTC, CurrencyType.USD);
            IList<MarketOrder> list = new List<MarketOrder> ();
            foreach (var o in json.Children ())
            {
                MarketOrder mo = new MarketOrder
                {
                    OrderId = o ["id"].ToString (),
                    Type = o ["type"].ToString () == "1" ? "ask" : "bid",
                    Price = double.Parse (o ["price"].ToString ()),
                    AmountOriginal = double.Parse (o ["amount"].ToString ()),
                    Status = "open",
                    Date = (DateTime)o ["datetime"],
                    TradePair = tp
                };
                list.Add (mo);
            }
            return list;

        }

        public IList<MarketOrder> GetOrders (bool openOnly, TradePair tradePair, out ErrorMsg errorMsg)
        {
            return GetOrders (openOnly, tradePair, 50, out errorMsg);
        }

        public IList<MarketOrder> GetOrders (bool openOnly, TradePair tradePair, int maxCount, out ErrorMsg errorMsg)
        {
            JObject json = null;
            if (InvokeAPI ("open_orders", null, out json, out errorMsg))
            {

                return GetOrderListFromJson (json ["open_orders"]).Take (maxCount).ToList ();
            }
            return null;
        }

        public bool BuyOrder (MarketOrder order, out ErrorMsg errorMsg)
        {
            return Trade (order, true, out errorMsg);
        }

        public bool SellOrder (MarketOrder order, out ErrorMsg errorMsg)
        {
            return Trade (order, false, out errorMsg);
        }

        /// <summary>
        /// Price and amount are sent as ToString text. On success the order object is updated in
        /// place: it is marked open and takes its id from the response's id field.
        /// </summary>
        private bool Trade (MarketOrder order, bool isBuy, out ErrorMsg errorMsg)
        {

            JObject json = null;
            NameValueCollection parameters = new NameValueCollection ();

            parameters.Add ("price", order.Price.ToString (System.Globalization.CultureInfo.InvariantCulture));
            parameters.Add ("amount", order.AmountOriginal.ToString (System.Globalization.CultureInfo.InvariantCulture));

            if (InvokeAPI (isBuy ? "buy" : "sell", parameters, out json, out errorMsg))
            {
                order.Status = "open";
                order.OrderId = json ["id"].ToString ();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends the order id. On success only Status changes, and it becomes cancelled.
        /// </summary>
        public bool CancelOrder (MarketOrder order, out ErrorMsg errorMsg)
        {
            JObject json = null;
            NameValueCollection parameters = new NameValueCollection ();
            parameters.Add ("id", order.OrderId);

            if (InvokeAPI ("cancel_order", parameters, out json, out errorMsg))
            {
                order.Status = "cancelled";
                return true;

            }
            return false;
        }

    }
}
