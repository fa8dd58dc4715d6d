/*
 * Talks to the BTC-e exchange: public market data (tickers, depth, recent trades) is fetched with
 * plain GET requests, and account actions (balances, order lists, placing and cancelling orders)
 * go through InvokeAPI, which posts a signed form to the trade endpoint. InvokeAPI reads and
 * advances the shared nonce field on every call, and CheckErrorMsg turns a failed JSON response
 * into an ErrorMsg. Each public method reports problems through its out ErrorMsg and returns null
 * or false on failure, while parse errors from the JSON library are thrown. Login does no network
 * work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivaNex.MarketEngines.Model;
using BrivaNex.Utility;
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;
using System.Security.Cryptography;

namespace BrivaNex.MarketEngines.MarketAgent.BtcE
{
    public class BtcEMarketAPI : MarketAPIBase, IMarketAPI
    {
        /// <summary>
        /// Seeded from the clock in the constructor, then incremented once per signed request, so
        /// successive calls from one instance send increasing values.
        /// </summary>
        private long nonce = 0;
        /// <summary>
        /// Filled lazily by SupportedTradePairs on first read; the same list instance is returned
        /// to callers.
        /// </summary>
        private IList<TradePair> supportedTradePairs = new List<TradePair>();
        /// <summary>
        /// Overrides the base pair separator with an underscore.
        /// </summary>
        protected override string TradePairSplitStr
        {
            get
            {
                return "_";
            }
        }
        /// <summary>
        /// 获取该市场支持的全部交易币种
        /// </summary>
        public IList<TradePair> SupportedTradePairs
        {
            get
            {
                // Fills the 21 pairs only while the list is empty, so later reads reuse it; if a
                // caller clears the returned list it is refilled on the next read.
                if (supportedTradePairs.Count == 0)
                {
                    supportedTradePairs.Add(new TradePair(CurrencyType.BTC, CurrencyType.USD));
                    supportedTradePairs.Add(new TradePair(CurrencyType.BTC, CurrencyType.RUR));
                    supportedTradePairs.Add(new TradePair(CurrencyType.BTC, CurrencyType.EUR));
                    supportedTradePairs.Add(new TradePair(CurrencyType.BTC, CurrencyType.CNH));
                    supportedTradePairs.Add(new TradePair(CurrencyType.BTC, CurrencyType.GBP));

                    supportedTradePairs.Add(new TradePair(CurrencyType.LTC, CurrencyType.USD));
                    supportedTradePairs.Add(new TradePair(CurrencyType.LTC, CurrencyType.RUR));
                    supportedTradePairs.Add(new TradePair(CurrencyType.LTC, CurrencyType.EUR));
                    supportedTradePairs.Add(new TradePair(CurrencyType.LTC, CurrencyType.CNH));
                    supportedTradePairs.Add(new TradePair(CurrencyType.LTC, CurrencyType.GBP));
                    supportedTradePairs.Add(new TradePair(CurrencyType.LTC, CurrencyType.BTC));

                    supportedTradePairs.Add(new TradePair(CurrencyType.NMC, CurrencyType.USD));
                    supportedTradePairs.Add(new TradePair(CurrencyType.NMC, CurrencyType.BTC));

                    supportedTradePairs.Add(new TradePair(CurrencyType.NVC, CurrencyType.USD));
                    supportedTradePairs.Add(new TradePair(CurrencyType.NVC, CurrencyType.RUR));
                    supportedTradePairs.Add(new TradePair(CurrencyType.NVC, CurrencyType.BTC));

                    supportedTradePairs.Add(new TradePair(CurrencyType.TRC, CurrencyType.BTC));

                    supportedTradePairs.Add(new TradePair(CurrencyType.PPC, CurrencyType.USD));
                    supportedTradePairs.Add(new TradePair(CurrencyType.PPC, CurrencyType.BTC));

                    supportedTradePairs.Add(new TradePair(CurrencyType.FTC, CurrencyType.BTC));

                    supportedTradePairs.Add(new TradePair(CurrencyType.XPM, CurrencyType.BTC));
                }
                return supportedTradePairs;
            }
        }
        /// <summary>
        ///获取行情时，是否可以一次性拿到所有的币种行情
        ///或者但次只能拿到支持的一个币种的行情
        /// </summary>
        public bool CanGetAllTickers
        {
            get
            {
                // False tells callers to query pairs one at a time with GetTicker, since
                // GetAllTickers returns null.
                return false;
            }
        }
        public BtcEMarketAPI(Market market, MarketAccount marketAccount, MarketSetting marketSetting)
            : base(market, marketAccount, marketSetting)
        {
            nonce = UnixTime.NowTotalSeconds;
        }
        private long GetNonce()
        {
            return nonce++;
        }
        /// <summary>
        /// 访问交易所API接口
        /// </summary>
        /// <param name="method">方法名，如getinfo,getorders,placeorder等</param>
        /// <param name="parameters">api方法的参数</param>
        /// <param name="json">返回值对JSON对象</param>
        /// <param name="errorMsg">返回的错误消息，如果没有错误信息，返回null</param>
        /// <returns></returns>
        private bool InvokeAPI(string method, NameValueCollection parameters, out JObject json, out ErrorMsg errorMsg)
        {
            // Sends a signed POST to the trade endpoint and returns true only when CheckErrorMsg
            // finds no failure; the raw parsed response comes back in json either way.
            errorMsg = null;
            if(parameters==null)
            {
                parameters = new NameValueCollection();
            }
            // The caller's collection is modified here, so each call needs a fresh collection or
            // the method and nonce keys would be added twice.
            parameters.Add("method", method);
            parameters.Add("nonce",(nonce++).ToString());

            // The signature below is computed over exactly this string, so the body must not
            // change between signing and posting.
            string postData = this.BuildQueryString(parameters, true);

            HttpItem item = new HttpItem()
            {
                URL = "https://btc-e.com/tapi",//URL     必需项
                Method = "POST",//URL     必需项
                Postdata = postData,//Post数据,默认为""
                ContentType = "application/x-www-form-urlencoded"
            };
            item.Header["Key"] = MarketAccount.DeAccessKey;
            // The Sign header is an HMAC using the HMACSHA512 algorithm name and the decoded
            // secret key, paired with the decoded access key in the Key header.
            item.Header["Sign"] = this.GetHMACHash("HMACSHA512", MarketAccount.DeSecretKey, postData);

            HttpHelper helper = new HttpHelper();
            HttpResult result = helper.GetHtml(item);
            // A body that is not a JSON object makes JObject.Parse throw, so such failures escape
            // as exceptions instead of an ErrorMsg.
            json = JObject.Parse(result.Html);
            errorMsg = CheckErrorMsg(method ,json);
            
            return errorMsg == null;
        }
        /// <summary>
        /// 检查返回的JSON字符串中是否有错误信息
        /// 如果包含有错误信息，则返回错误数据结构，否则返回null
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private ErrorMsg CheckErrorMsg(string method,JObject json)
        {
            ErrorMsg errorMsg = null;
            // Only an explicit success of 0 counts as failure; a response with no success field,
            // or any other value, yields null.
            if (json["success"] != null && (int)json["success"]== 0)
            {
                errorMsg = new ErrorMsg()
                {
                    MarketCode = this.Market.MarketCode,
                    Message = (string)json["error"],
                    Code = ErrorMsg.ServerUnKonwErrorCode,
                    Method = method
                };
                return errorMsg;
            }
            return errorMsg;
        }
        /// <summary>
        /// 使用帐号进行登录获取Session
        /// 只有登录成功后，下面的API操作才生效，否则返回错误
        /// </summary>
        /// <param name="marketSession"></param>
        /// <returns>如果登录成功，返回true，否则返回false</returns>
        public bool Login(ref MarketSession marketSession, out ErrorMsg errorMsg)
        {
            // No request is made: the session is marked logged in immediately because every
            // private call is signed with the key pair instead.
            errorMsg = null;
            //固定策略，直接使用KEY和密码即可，无需进行登                 
            marketSession = new MarketSession();
            marketSession.LoginFlag = true;
            marketSession.LastUpdatedDate = DateTime.Now;
            return true;
        }
        /// <summary>
        /// 获取全部币种的行情信息
        /// </summary>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public IList<MarketTicker> GetAllTickers(out ErrorMsg errorMsg)
        {
            // Always null with no error, consistent with CanGetAllTickers being false.
            errorMsg = null;
            return null;
        }

        private string GetHQUrl(string hqType, TradePair tradePair)
        {
            return string.Format("https://btc-e.com/api/2/{0}/{1}", ConvertTradePairToString(tradePair).ToLower(), hqType);
        }
        /// <summary>
        /// 获取指定币种的行情行息
        /// GET( "https://btc-e.com/api/2/"+ 币种 + "/ticker" )
        ///  The ticker style API returns information about the recent activity of a market, where "recent" is defined by the server. It is polled no faster than 2 second intervals. It takes two optional GET parameters, "ignore_invalid" and "depth_mode".
        ///<ignore_invalid> 
        ///This parameter will, if set to a non-zero value, ignore invalid currency pairs passed into the method by excluding them from the returned array. The default is "1" by the way. More details as to why this parameter exists and what can be done with it at: http://btc-e.com/page/1 .
        ///<depth_mode> 
        ///How your "approximate_" values are calculated. If not set, the server default is 0 and can change at any time. See this post for more details: http://btc-e.com/page/1 .
        /// </summary>
        /// <param name="tradePair"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public MarketTicker GetTicker(TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            
            string url = GetHQUrl("ticker", tradePair);
            string json = WebPageGetter.GetWebPage(url, "get");

            JObject ticker = JObject.Parse(json);
            // Only the presence of the top-level ticker object is checked; a missing field inside
            // it makes the double cast throw.
            if (ticker["ticker"] == null)
            {
                errorMsg = ErrorMsg.NewServerUnKnowError(Market.MarketCode, "GetTicker", "返回的行情数据格式错误", json);
                return null;
            }
            // Buy is filled from the server's sell field and Sell from its buy field; Volume uses
            // vol_cur.
            MarketTicker marketTicker = new MarketTicker()
            {
                Buy = (double)ticker["ticker"]["sell"],
                Sell = (double)ticker["ticker"]["buy"],
                High = (double)ticker["ticker"]["high"],
                Low = (double)ticker["ticker"]["low"],
                Volume = (double)ticker["ticker"]["vol_cur"],
                Last = (double)ticker["ticker"]["last"],
            };
            marketTicker.TradePair = tradePair;
            marketTicker.LastUpdatedDate = DateTime.Now;
            return marketTicker;
        }
        /// <summary>
        /// 获取特定币种的市场深度
        /// 测试发现，当数据只有卖单，没有买单是，此接口报错
        /// 但界面上仍显示为非红色，因为此时无卖单。
        /// 该测试是在检查更新时进行的。（需要进一步排查具体原因）
        /// 可能是因为市场交易活跃度太低导致的。
        /// 发生异常的测试时间是：2014-3-26 17:05
        /// </summary>
        /// <param name="tradePair"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public MarketDepth GetMarketDepth(TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            string url = GetHQUrl("depth", tradePair);
            string json = WebPageGetter.GetWebPage(url, "get", false);
            JObject jobj = JObject.Parse(json);
            // Both sides must be present; otherwise a client error with an empty detail string is
            // returned.
            if(jobj["asks"] != null && jobj["bids"] != null)
            {
                MarketDepth marketDepth = new MarketDepth();
                JToken bidsToken = jobj["bids"];
                JToken asksToken = jobj["asks"];

                // Each entry is a two-element array of price then amount, so [600.5, 0.2] becomes
                // Price 600.5, Amount 0.2.
                marketDepth.Bids = (from bid in bidsToken.Children()
                                        select new MarketDepthUnit()
                                        {
                                            Price = (double)bid.Children().ElementAt(0),
                                            Amount = (double)bid.Children().ElementAt(1)
                                        }).ToList();
                marketDepth.Asks = (from ask in asksToken.Children()
                                        select new MarketDepthUnit()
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
                errorMsg = ErrorMsg.NewClientUnKnowError(Market.MarketCode, "GetMarketDepth", "未获取到市场深度数据", "");
                return null;
            }
        }
        /// <summary>
        /// 获取特定币种的市场交易记录
        /// </summary>
        /// <param name="tradePair"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public MarketTrade GetMarketTrade(TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            string url = GetHQUrl("trades", tradePair);
            string json = WebPageGetter.GetWebPage(url, "get", false);
            JToken jobj = JToken.Parse(json);
            // The trades endpoint answers with a top-level array; anything else, such as an error
            // object, is reported with the raw body.
            if (jobj.Type != JTokenType.Array)
            {
                errorMsg = ErrorMsg.NewClientUnKnowError(Market.MarketCode, "GetMarketTrade", "未获取到市场交易数据", json);
                return null;
            }

            return new MarketTrade ()
            {
                TradeList = (from tradeUnit in jobj.Children().Reverse()
                             select new MarketTradeUnit()
                             {
                                 Price = (double)tradeUnit["price"],
                                 Amount = (double)tradeUnit["amount"],
                                 Date = new DateTime(1970,1,1).AddSeconds(long.Parse(tradeUnit["date"].ToString())),
                                 Type = tradeUnit["trade_type"].ToString() == "ask"?MarketTradeUnit.MarketTradeUnitType.Sell:MarketTradeUnit.MarketTradeUnitType.Buy
                             }).ToList(),
                TradePair = tradePair,
                LastUpdatedDate = DateTime.Now
            };
        }
        public AccountInfo GetAccountInfo(out ErrorMsg errorMsg)
        {
            JObject json = null;
            // getInfo takes no extra parameters; balances come from return.funds in the response.
            if (InvokeAPI("getInfo", null ,out json, out errorMsg))
            {
                AccountInfo accInfo = new AccountInfo();
                // Profile is left empty because only the funds part of the response is read.
                accInfo.Profile = new Profile();
                GetFinanceDataFromJ(json["return"]["funds"], accInfo);
                accInfo.LastUpdatedDate = DateTime.Now;
                return accInfo;
            }
            return null;
        }
        private void GetFinanceDataFromJ(JToken financeToken, AccountInfo accInfo)
        {
            // Requires financeToken to be a JSON object keyed by currency code; the cast gives
            // null for any other token type.
            IDictionary<string, JToken> financeDict = financeToken as IDictionary<string, JToken>;
            CurrencyType currType;
            foreach (KeyValuePair<string, JToken> kv in financeDict)
            {
                // Each key is uppercased before lookup, so "btc": 0.5 sets the free amount of the
                // currency listed under "BTC" to 0.5.
                currType = CurrencyType.CurrencyTypeList[kv.Key.ToUpper()];
                accInfo.SetFreeAmount(currType, (double)kv.Value
                    );
            }
        }
        public IList<BTCTransaction> GetBTCTransactions(string type, int limitCount, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            // Not supported here: always null with no error.
            return null;
        }
        public MarketOrder GetOrder(TradePair tradePair, string orderId, out ErrorMsg errorMsg)
        {
            // Searches the full order list rather than active orders, using the default count of
            // 50, so only orders within that returned list can be found; null if none match or the
            // request fails.
            IList<MarketOrder> marketOrders= GetOrders(false ,tradePair,out errorMsg);
            if(marketOrders == null||marketOrders.Count ==0)
            {
                return null;
            }
            return marketOrders.Where(order => order.OrderId == orderId).FirstOrDefault();
        }
        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, out ErrorMsg errorMsg) 
        {
            // 50 is the default count sent to OrderList.
            return GetOrders(openOnly, tradePair, 50, out errorMsg);
        }
        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, int maxCount, out ErrorMsg errorMsg)
        {
            NameValueCollection param = new NameValueCollection();
            // Active orders come from ActiveOrders with no count; the full history comes from
            // OrderList limited to maxCount.
            param.Add("pair", ConvertTradePairToString(tradePair).ToLower());
            //全部委托用OrderList，只取活动委托用ActiveOrders
            if (!openOnly)
            {
                param.Add("count", maxCount.ToString());
            }
                
            JObject json = null;
            if (InvokeAPI(openOnly ? "ActiveOrders" : "OrderList", param, out json, out errorMsg))
            {
                IList<MarketOrder> orders = new List<MarketOrder>();
                // The return object is keyed by order id, which is why OrderId is set from the key
                // and not read by GetOrderFromJson.
                IDictionary<string, JToken> ordersDict = json["return"] as IDictionary<string, JToken>;
                MarketOrder order;
                foreach (KeyValuePair<string, JToken> kv in ordersDict)
                {
                    order = GetOrderFromJson(kv.Value);
                    order.OrderId = kv.Key;
                    orders.Add(order);
                }
                return orders;
            }
            else
            {
                // The server reports an empty list as the error "no orders"; clearing it means a
                // null result with a null errorMsg signals no orders rather than a failure.
                if (errorMsg != null && errorMsg.Message == "no orders")
                {
                    errorMsg = null;
                }

                return null;
            }
        }

        private MarketOrder GetOrderFromJson(JToken token)
        {
            MarketOrder order = new MarketOrder()
            {
                Type = token["type"].ToString() == "sell"?"ask":"bid",
                Price = double.Parse(token["rate"].ToString()),
                AmountOriginal = double.Parse(token["amount"].ToString()),
                Date = new DateTime(1970, 1, 1).AddSeconds(long.Parse(token["timestamp_created"].ToString())),
                Status = ConvertStatus((int)token["status"]),
                TradePair = ConvertStringToTradePair(token["pair"].ToString()),
            };
            return order;
        }

        private string ConvertStatus(int status)
        {
            // Server codes 0 to 3 map to open, closed, cancelled and partly; any other code gives
            // "UnKnow".
            switch (status)
	        {
                case 0:
                    return "open";
                case 1:
                    return "closed";
		        case 2:
                    return "cancelled";
                case 3:
                    return "partly";
                default:
                    return "UnKnow";
	        }
        }

        private bool Trade(string tradeType, MarketOrder order, out ErrorMsg errorMsg)
        {
            NameValueCollection param = new NameValueCollection();
            param.Add("pair", ConvertTradePairToString(order.TradePair).ToLower());
            param.Add("type", tradeType);
            // Formats with invariant culture and at most 8 decimals, so 0.123456789 is sent as
            // "0.12345679" and 600 as "600".
            param.Add("rate", order.Price.ToString("0.########", System.Globalization.CultureInfo.InvariantCulture));
            param.Add("amount", order.AmountOriginal.ToString("0.########", System.Globalization.CultureInfo.InvariantCulture));

            JObject json = null;
            // On success the passed order is updated in place with status open and the server's
            // order_id.
            if (InvokeAPI("Trade", param, out json, out errorMsg))
            {
                order.Status = "open";
                order.OrderId = json["return"]["order_id"].ToString();
                return true;
            }
            return false;
        }

        public bool BuyOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            // Same as SellOrder except for the type value sent to Trade.
            return Trade("buy", order, out errorMsg);
        }
        public bool SellOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            return Trade("sell", order, out errorMsg);
        }

        public bool CancelOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            NameValueCollection param = new NameValueCollection();
            // Only the id is sent; on success the passed order's status is set to cancelled in
            // place.
            param.Add("order_id", order.OrderId.ToString());
             

            JObject json = null;
            if (InvokeAPI("CancelOrder", param, out json, out errorMsg))
            {
                order.Status = "cancelled";
                return true;
            }
            return false;
        }
    }
}
