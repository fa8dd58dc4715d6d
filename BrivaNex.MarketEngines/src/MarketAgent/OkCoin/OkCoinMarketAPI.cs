/*
 * Talks to the OKCoin HTTP API (www.okcoin.com/api/*.do) for one account. Public data (ticker,
 * depth and recent trades) comes from plain GET requests naming the pair as symbol=btc_cny.
 * Account calls go through InvokeAPI, which POSTs the form with the partner id and a sign: the
 * upper-case MD5 of the parameters sorted by name and joined as a=1&b=2, followed directly by the
 * secret key. Errors come back as {"result":false,"errorCode":10007}; CheckErrorMsg turns the code
 * into the site's own text. getorder.do finds any order by its id, filled and cancelled ones too;
 * with order_id -1 it lists the unfilled orders of one pair only.
 */
using BrivaNex.MarketEngines.Model;
using BrivaNex.Utility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace BrivaNex.MarketEngines.MarketAgent.OkCoin
{
    /// <summary>
    /// Implements the market API for one exchange account. Public reads build a GET URL from
    /// GetAPIUrl and the lower-cased pair, then parse the JSON reply. Account calls fill a fresh
    /// NameValueCollection and hand it to InvokeAPI. When one of these fails, the method returns
    /// null or false together with the ErrorMsg that CheckErrorMsg built.
    /// </summary>
    public class OkCoinMarketAPI : MarketAPIBase, IMarketAPI
    {
        /// <summary>
        /// Filled lazily by SupportedTradePairs and kept as a field, so every read returns this
        /// same list instance.
        /// </summary>
        private IList<TradePair> supportedTradePairs = new List<TradePair>();

        /// <summary>
        /// 交易对写作 btc_cny
        /// </summary>
        protected override string TradePairSplitStr
        {
            get
            {
                // ConvertTradePairToString joins the two currencies with this separator, and every
                // caller here then applies ToLower, so the symbol parameter reads like btc_cny.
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
                // The list is filled only while it is empty. The first read adds BTC/CNY and
                // LTC/CNY, and later reads return those two without adding duplicates. GetOrders
                // walks this list when it is given no pair.
                if (supportedTradePairs.Count == 0)
                {
                    supportedTradePairs.Add(new TradePair(CurrencyType.BTC, CurrencyType.CNY));
                    supportedTradePairs.Add(new TradePair(CurrencyType.LTC, CurrencyType.CNY));
                }
                return supportedTradePairs;
            }
        }

        /// <summary>
        /// 行情只能按单个币种获取
        /// </summary>
        public bool CanGetAllTickers
        {
            get
            {
                // GetAllTickers returns null, so tickers have to be read one pair at a time
                // through GetTicker.
                return false;
            }
        }

        /// <summary>
        /// The keys are errorCode values written as strings. CheckErrorMsg reads errorCode with a
        /// string cast and looks it up here, so a reply carrying errorCode 10007 finds the text
        /// stored under "10007".
        /// </summary>
        public OkCoinMarketAPI(Market market, MarketAccount marketAccount, MarketSetting marketSetting)
            : base(market, marketAccount, marketSetting)
        {
            // 网站返回的错误代码及其说明
            ErrorMsgList.Add("10000", "必选参数不能为空");
            ErrorMsgList.Add("10001", "用户请求过于频繁");
            ErrorMsgList.Add("10002", "系统错误");
            ErrorMsgList.Add("10003", "未在请求限制列表中,稍后请重试");
            ErrorMsgList.Add("10004", "IP限制不能请求该资源");
            ErrorMsgList.Add("10005", "密钥不存在");
            ErrorMsgList.Add("10006", "用户不存在");
            ErrorMsgList.Add("10007", "签名不匹配");
            ErrorMsgList.Add("10008", "非法参数");
            ErrorMsgList.Add("10009", "订单不存在");
            ErrorMsgList.Add("10010", "余额不足");
            ErrorMsgList.Add("10011", "买卖的数量小于BTC/LTC最小买卖额度");
            ErrorMsgList.Add("10012", "当前网站暂时只支持btc_cny ltc_cny");
            ErrorMsgList.Add("10013", "此接口只支持https请求");
            ErrorMsgList.Add("10014", "下单价格不得≤0或≥1000000");
            ErrorMsgList.Add("10015", "下单价格与最新成交价偏差过大");
        }

        /// <summary>
        /// 无需登录：每个帐户请求都用partner和secret key签名
        /// </summary>
        public bool Login(ref MarketSession marketSession, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            // A new session replaces whatever the caller passed in and is marked logged in at
            // once; no request is made, so the method returns true every time.
            marketSession = new MarketSession();
            marketSession.LoginFlag = true;
            marketSession.LastUpdatedDate = DateTime.Now;
            return true;
        }

        public IList<MarketTicker> GetAllTickers(out ErrorMsg errorMsg)
        {
            errorMsg = null;
            // No error is set, so a null list with a null errorMsg means the call is unsupported,
            // not that it failed.
            return null;
        }

        /// <summary>
        /// 如 https://www.okcoin.com/api/ticker.do
        /// </summary>
        private string GetAPIUrl(string method)
        {
            return string.Format("https://www.okcoin.com/api/{0}.do", method);
        }

        /// <summary>
        /// GET ticker.do?symbol=btc_cny，返回 {"ticker":{"buy","high","last","low","sell","vol"}}，数值为字符串
        /// </summary>
        public MarketTicker GetTicker(TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            // For the BTC/CNY pair this requests ticker.do?symbol=btc_cny.
            string url = GetAPIUrl("ticker") + "?symbol=" + ConvertTradePairToString(tradePair).ToLower();
            string jsonRes = WebPageGetter.GetWebPage(url, "get");
            JObject json = JObject.Parse(jsonRes);
            // A reply with no ticker object, such as an error body, is reported as a data-format
            // error instead of being read.
            if (json["ticker"] == null)
            {
                errorMsg = ErrorMsg.NewServerDataFormatError(Market.MarketCode, "GetTicker", "返回的行情数据格式错误", jsonRes);
                return null;
            }
            JToken ticker = json["ticker"];
            // The values arrive as JSON strings, and the explicit (double) casts convert them to
            // numbers.
            MarketTicker marketTicker = new MarketTicker()
            {
                Buy = (double)ticker["buy"],
                Sell = (double)ticker["sell"],
                High = (double)ticker["high"],
                Low = (double)ticker["low"],
                Volume = (double)ticker["vol"],
                Last = (double)ticker["last"],
                TradePair = tradePair
            };
            marketTicker.MarketCode = Market.MarketCode;
            marketTicker.LastUpdatedDate = DateTime.Now;
            return marketTicker;
        }

        /// <summary>
        /// GET depth.do?symbol=btc_cny，每档为 [价格, 数量]。
        /// 卖单从高价到低价返回，故反转为从卖一开始；买单已从买一开始
        /// </summary>
        public MarketDepth GetMarketDepth(TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            string url = GetAPIUrl("depth") + "?symbol=" + ConvertTradePairToString(tradePair).ToLower();
            string jsonRes = WebPageGetter.GetWebPage(url, "get", false);
            JObject json = JObject.Parse(jsonRes);
            // Both sides must be present. A reply missing either one yields a null depth and a
            // client error that carries the raw reply.
            if (json["asks"] == null || json["bids"] == null)
            {
                errorMsg = ErrorMsg.NewClientUnKnowError(Market.MarketCode, "GetMarketDepth", "未获取到市场深度数据", jsonRes);
                return null;
            }
            MarketDepth depth = new MarketDepth();
            // Each level is a two-element array with the price at index 0 and the amount at index
            // 1, so [3000.5, 1.2] gives Price 3000.5 and Amount 1.2.
            depth.Bids = json["bids"].Children().Select(bid => new MarketDepthUnit()
            {
                Price = (double)bid.Children().ElementAt(0),
                Amount = (double)bid.Children().ElementAt(1)
            }).ToList();
            // Reversing puts the lowest ask first: asks sent as 3010, 3005, 3000 end up as 3000,
            // 3005, 3010. Asks[0] and Bids[0] then both sit at the spread.
            depth.Asks = json["asks"].Children().Reverse().Select(ask => new MarketDepthUnit()
            {
                Price = (double)ask.Children().ElementAt(0),
                Amount = (double)ask.Children().ElementAt(1)
            }).ToList();
            depth.TradePair = tradePair;
            depth.LastUpdatedDate = DateTime.Now;
            return depth;
        }

        /// <summary>
        /// GET trades.do?symbol=btc_cny，返回最近的成交，最早的在前，date 为Unix秒
        /// </summary>
        public MarketTrade GetMarketTrade(TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            string url = GetAPIUrl("trades") + "?symbol=" + ConvertTradePairToString(tradePair).ToLower();
            string jsonRes = WebPageGetter.GetWebPage(url, "get", false);
            // The reply is parsed as a bare JSON array with no shape check, so a JSON object reply
            // makes JArray.Parse throw instead of filling errorMsg.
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
        /// 访问帐户接口：加上partner，按参数名排序拼接后直接接上secret key做MD5（大写）作为sign，POST表单
        /// </summary>
        /// <param name="method">接口名，如userinfo、trade、cancelorder、getorder</param>
        /// <param name="parameters">接口参数，会被加上partner和sign</param>
        /// <param name="json">返回的JSON对象</param>
        /// <param name="errorMsg">返回的错误消息，没有错误时为null</param>
        private bool InvokeAPI(string method, NameValueCollection parameters, out JObject json, out ErrorMsg errorMsg)
        {
            // A null collection is replaced, so userinfo can be called with no arguments. A
            // non-null collection is changed in place, gaining partner and sign, which is why each
            // caller builds a fresh one.
            if (parameters == null)
            {
                parameters = new NameValueCollection();
            }
            parameters.Add("partner", MarketAccount.DeAccessKey);
            // partner is added before hashing, so the sign covers it, while sign is added
            // afterwards and is not part of its own hash. For example, order_id=-1, symbol=btc_cny
            // and partner P sign the string order_id=-1&partner=P&symbol=btc_cny followed directly
            // by the secret key.
            string sign = GetHash("MD5", BuildQueryString(parameters, true) + MarketAccount.DeSecretKey).ToUpper();
            parameters.Add("sign", sign);

            HttpItem item = new HttpItem()
            {
                URL = GetAPIUrl(method),
                Method = "POST",
                Postdata = BuildQueryString(parameters, false),
                ContentType = "application/x-www-form-urlencoded"
            };
            HttpHelper http = new HttpHelper();
            HttpResult result = http.GetHtml(item);
            // The reply is parsed before any check, so a body that is not a JSON object throws
            // from JObject.Parse rather than producing an ErrorMsg.
            json = JObject.Parse(result.Html);
            errorMsg = CheckErrorMsg(method, json);
            // A true result means only that CheckErrorMsg found no failure flag; json is handed
            // back in both cases.
            return errorMsg == null;
        }

        /// <summary>
        /// result 为 false 时按 errorCode 取网站的错误说明，未知代码以代码本身为说明
        /// </summary>
        private ErrorMsg CheckErrorMsg(string method, JObject json)
        {
            // A reply without a result field counts as success; only an explicit result of false
            // becomes an error.
            if (json["result"] != null && !(bool)json["result"])
            {
                string code = (string)json["errorCode"];
                return new ErrorMsg()
                {
                    MarketCode = Market.MarketCode,
                    Code = code,
                    Message = ErrorMsgList[code] ?? code,
                    Method = method,
                    ReceivedData = json.ToString()
                };
            }
            return null;
        }

        /// <summary>
        /// userinfo 返回 {"info":{"funds":{"free":{"btc":"1",...},"freezed":{...}}},"result":true}
        /// </summary>
        public AccountInfo GetAccountInfo(out ErrorMsg errorMsg)
        {
            JObject json = null;
            if (InvokeAPI("userinfo", null, out json, out errorMsg))
            {
                AccountInfo accInfo = new AccountInfo();
                accInfo.Profile = new Profile();
                // free and freezed map lower-case currency names to amounts. Each name is
                // upper-cased to find its CurrencyType, so "btc":"1" under free sets BTC's free
                // amount to 1.
                JToken funds = json["info"]["funds"];
                foreach (JProperty free in funds["free"].Children<JProperty>())
                {
                    accInfo.SetFreeAmount(CurrencyType.CurrencyTypeList[free.Name.ToUpper()], (double)free.Value);
                }
                foreach (JProperty frozen in funds["freezed"].Children<JProperty>())
                {
                    accInfo.SetFrozenAmount(CurrencyType.CurrencyTypeList[frozen.Name.ToUpper()], (double)frozen.Value);
                }
                accInfo.LastUpdatedDate = DateTime.Now;
                return accInfo;
            }
            return null;
        }

        /// <summary>
        /// OKCoin 没有交易记录接口：不报错，返回 null
        /// </summary>
        public IList<BTCTransaction> GetBTCTransactions(string type, int limitCount, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            return null;
        }

        /// <summary>
        /// getorder 按订单号查询，已成交、已撤销的订单也能查到
        /// </summary>
        public MarketOrder GetOrder(TradePair tradePair, string orderId, out ErrorMsg errorMsg)
        {
            JObject json = null;
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("order_id", orderId);
            parameters.Add("symbol", ConvertTradePairToString(tradePair).ToLower());
            if (InvokeAPI("getorder", parameters, out json, out errorMsg))
            {
                // FirstOrDefault takes the first entry of orders, or null when the array is empty;
                // in that case errorMsg stays null.
                return json["orders"].Children().Select(GetOrderFromJson).FirstOrDefault();
            }
            return null;
        }

        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, out ErrorMsg errorMsg)
        {
            // Caps the combined list at 50 orders.
            return GetOrders(openOnly, tradePair, 50, out errorMsg);
        }

        /// <summary>
        /// getorder 的 order_id 为 -1 时返回该币种全部未成交订单，故 openOnly 为 false 也只得到未成交的；
        /// tradePair 为 null 时逐个查询所支持的币种
        /// </summary>
        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, int maxCount, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            List<MarketOrder> orders = new List<MarketOrder>();
            // With no pair given, every supported pair is queried in turn, one signed request
            // each.
            foreach (TradePair tp in tradePair == null ? SupportedTradePairs : new List<TradePair> { tradePair })
            {
                JObject json = null;
                NameValueCollection parameters = new NameValueCollection();
                parameters.Add("order_id", "-1");
                parameters.Add("symbol", ConvertTradePairToString(tp).ToLower());
                // A failure on any pair returns null with that call's errorMsg, dropping the
                // orders already gathered from earlier pairs.
                if (!InvokeAPI("getorder", parameters, out json, out errorMsg))
                {
                    return null;
                }
                orders.AddRange(json["orders"].Children().Select(GetOrderFromJson));
            }
            // The cap applies after all pairs are merged, in pair order. With 40 BTC and 30 LTC
            // open orders and maxCount 50, the result is the 40 BTC orders followed by the first
            // 10 LTC ones.
            return orders.Take(maxCount).ToList();
        }

        /// <summary>
        /// 订单：orders_id, status(-1已撤销 0未成交 1部分成交 2完全成交), symbol, type(buy/sell), rate, amount, deal_amount, avg_rate
        /// </summary>
        private MarketOrder GetOrderFromJson(JToken token)
        {
            // Amount is what is left to fill: amount 2 with deal_amount 0.5 gives Amount 1.5,
            // while AmountOriginal stays 2. A type of sell becomes ask, and any other type becomes
            // bid.
            MarketOrder order = new MarketOrder()
            {
                OrderId = token["orders_id"].ToString(),
                Type = token["type"].ToString() == "sell" ? "ask" : "bid",
                Price = (double)token["rate"],
                AmountOriginal = (double)token["amount"],
                Amount = (double)token["amount"] - (double)token["deal_amount"],
                DealPrice = (double)token["avg_rate"],
                TradePair = ConvertStringToTradePair(token["symbol"].ToString())
            };
            switch ((int)token["status"])
            {
                case -1:
                    order.Status = "cancelled";
                    break;
                case 0:
                    order.Status = "open";
                    break;
                case 1:
                    order.Status = "partly";
                    break;
                case 2:
                    order.Status = "closed";
                    break;
                // An unlisted status code is kept as its own text, so 3 becomes "3".
                default:
                    order.Status = token["status"].ToString();
                    break;
            }
            return order;
        }

        public bool BuyOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            // Buying and selling share Trade and differ only in the type value sent, buy or sell.
            return Trade(order, "buy", out errorMsg);
        }

        public bool SellOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            return Trade(order, "sell", out errorMsg);
        }

        /// <summary>
        /// trade 下限价单，返回 {"result":true,"order_id":123}
        /// </summary>
        private bool Trade(MarketOrder order, string tradeType, out ErrorMsg errorMsg)
        {
            JObject json = null;
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("symbol", ConvertTradePairToString(order.TradePair).ToLower());
            parameters.Add("type", tradeType);
            // InvariantCulture keeps the decimal separator a period whatever the machine's
            // culture, so 1234.5 is never sent as 1234,5.
            parameters.Add("rate", order.Price.ToString(System.Globalization.CultureInfo.InvariantCulture));
            parameters.Add("amount", order.AmountOriginal.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (InvokeAPI("trade", parameters, out json, out errorMsg))
            {
                // On success, the caller's order object is updated in place with the new id and
                // the open status; on failure it is left untouched.
                order.Status = "open";
                order.OrderId = json["order_id"].ToString();
                return true;
            }
            return false;
        }

        public bool CancelOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            JObject json = null;
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("order_id", order.OrderId);
            parameters.Add("symbol", ConvertTradePairToString(order.TradePair).ToLower());
            if (InvokeAPI("cancelorder", parameters, out json, out errorMsg))
            {
                // Only the local status changes; the order is not fetched again to read its final
                // fill.
                order.Status = "cancelled";
                return true;
            }
            return false;
        }
    }
}
