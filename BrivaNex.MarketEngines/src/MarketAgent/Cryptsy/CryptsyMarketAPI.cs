/*
 * Talks to the Cryptsy HTTP API for one account. Market data comes from the public API at
 * pubapi.cryptsy.com, which names a market by Cryptsy's numeric market id: singlemarketdata gives
 * the last price, volume, recent trades and the book, singleorderdata the book alone. Account calls
 * are form POSTs to api.cryptsy.com/api carrying method and an increasing nonce, with the public
 * key in the Key header and the HMAC-SHA512 of the form, keyed with the private key, in the Sign
 * header. Every answer has a success field; 0 comes with an error text, which CheckErrorMsg turns
 * into an ErrorMsg. Cryptsy lists only open orders, so an order no longer open is not found (the
 * agent counts it as closed). Times come in the server's zone, EST (UTC-5).
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading;
using BrivaNex.MarketEngines.Model;
using BrivaNex.Utility;
using Newtonsoft.Json.Linq;

namespace BrivaNex.MarketEngines.MarketAgent.Cryptsy
{
    /// <summary>
    /// Implements IMarketAPI for Cryptsy. Public calls fetch one market by its numeric id and map
    /// the JSON to the shared model. Account calls go through InvokeAPI, which signs the form and
    /// runs CheckErrorMsg before any caller reads the return field.
    /// </summary>
    public class CryptsyMarketAPI : MarketAPIBase, IMarketAPI
    {
        /// <summary>
        /// Cryptsy的市场编号(marketid)，键为交易对在Cryptsy的标签，如LTC/BTC
        /// </summary>
        private static readonly Dictionary<string, string> MarketIds = new Dictionary<string, string>()
        {
            { "BTC/USD", "2" },
            { "LTC/BTC", "3" },
            { "DOGE/BTC", "132" }
        };

        /// <summary>
        /// Seeded with the current Unix seconds in the constructor and raised by one before each
        /// signed request, so the nonces this instance sends strictly increase. Interlocked keeps
        /// that true when calls from several threads overlap.
        /// </summary>
        private long nonce = 0;
        /// <summary>
        /// Filled on the first read of SupportedTradePairs. These three pairs are the same ones
        /// MarketIds can map, so any pair from that list has a market id.
        /// </summary>
        private IList<TradePair> supportedTradePairs = new List<TradePair>();

        /// <summary>
        /// Cryptsy的交易对标签以斜杠分割，如BTC/USD
        /// </summary>
        protected override string TradePairSplitStr
        {
            get
            {
                return "/";
            }
        }

        public IList<TradePair> SupportedTradePairs
        {
            get
            {
                if (supportedTradePairs.Count == 0)
                {
                    supportedTradePairs.Add(new TradePair(CurrencyType.BTC, CurrencyType.USD));
                    supportedTradePairs.Add(new TradePair(CurrencyType.LTC, CurrencyType.BTC));
                    supportedTradePairs.Add(new TradePair(CurrencyType.DOGE, CurrencyType.BTC));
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

        public CryptsyMarketAPI(Market market, MarketAccount marketAccount, MarketSetting marketSetting)
            : base(market, marketAccount, marketSetting)
        {
            // Starting from the clock rather than from zero means a later instance begins at a
            // value no lower than the one an earlier instance started from.
            nonce = UnixTime.NowTotalSeconds;
        }

        /// <summary>
        /// 使用KEY签名访问，无需登录，直接返回已登录的会话
        /// </summary>
        public bool Login(ref MarketSession marketSession, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            // No request is made: the passed session is replaced by a new one marked logged in,
            // and the method never fails.
            marketSession = new MarketSession();
            marketSession.LoginFlag = true;
            marketSession.LastUpdatedDate = DateTime.Now;
            return true;
        }

        public IList<MarketTicker> GetAllTickers(out ErrorMsg errorMsg)
        {
            // Returns null with no error, which matches CanGetAllTickers being false; tickers are
            // fetched one pair at a time through GetTicker.
            errorMsg = null;
            return null;
        }

        private string GetMarketId(TradePair tradePair)
        {
            // Throws KeyNotFoundException for a pair missing from MarketIds, before any request is
            // sent. Example: BTC/USD gives "2".
            return MarketIds[ConvertTradePairToString(tradePair)];
        }

        /// <summary>
        /// 由Cryptsy的市场编号得到交易对，不支持的市场返回null
        /// </summary>
        private TradePair GetTradePair(string marketId)
        {
            // A reverse lookup by value, scanning the entries. The ids are distinct, so at most
            // one label matches. Example: "132" gives DOGE/BTC, and an id not in the table gives
            // null.
            string label = MarketIds.Where(kv => kv.Value == marketId).Select(kv => kv.Key).FirstOrDefault();
            return label == null ? null : ConvertStringToTradePair(label);
        }

        /// <summary>
        /// Cryptsy的时间为服务器所在时区EST(UTC-5)，转为本地时间
        /// </summary>
        private static DateTime ParseServerTime(string text)
        {
            // ParseExact accepts only this 24-hour layout and throws on any other text;
            // InvariantCulture keeps parsing independent of the machine's culture.
            DateTime est = DateTime.ParseExact(text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // A fixed five hours turns EST into UTC, then ToLocalTime converts. For example, a
            // time part of 10:00:00 becomes 15:00:00 UTC before the conversion.
            return DateTime.SpecifyKind(est.AddHours(5), DateTimeKind.Utc).ToLocalTime();
        }

        /// <summary>
        /// 公开接口：GET http://pubapi.cryptsy.com/api.php?method=方法&amp;marketid=市场编号
        /// singlemarketdata的市场在return.markets下，singleorderdata的在return下，均以主币代码为键
        /// </summary>
        private JToken GetPublicMarket(string method, TradePair tradePair, out ErrorMsg errorMsg)
        {
            // GetMarketId runs while the URL is built, so an unsupported pair throws before
            // anything is downloaded.
            string url = string.Format("http://pubapi.cryptsy.com/api.php?method={0}&marketid={1}", method, GetMarketId(tradePair));
            string jsonRes = WebPageGetter.GetWebPage(url, "get", false);
            JObject json = JObject.Parse(jsonRes);
            // An answer with success 0 stops here with null and the server's error text.
            errorMsg = CheckErrorMsg(method, json);
            if (errorMsg != null)
            {
                return null;
            }
            // singlemarketdata nests the markets one level deeper than singleorderdata, so the
            // markets node is tried first and return is the fallback. The as-cast yields null when
            // the node is not an object.
            JObject markets = (json["return"]["markets"] ?? json["return"]) as JObject;
            // Only one marketid is asked for, so the first property's value is taken as the market
            // without checking its key.
            JToken market = markets == null ? null : markets.Properties().Select(p => p.Value).FirstOrDefault();
            if (market == null)
            {
                // A well-formed answer with no market object still returns null, but now with a
                // format error carrying the raw text, so callers can tell it apart from a success.
                errorMsg = ErrorMsg.NewServerDataFormatError(Market.MarketCode, method, null, jsonRes);
            }
            return market;
        }

        /// <summary>
        /// 挂单列表的第一档价格，没有挂单时为0
        /// </summary>
        private static double TopPrice(JToken orders)
        {
            // HasValues is false for an empty array, which gives 0. Only the first entry is read,
            // so this is the best price only while the list comes sorted best first.
            return orders != null && orders.HasValues ? (double)orders[0]["price"] : 0;
        }

        /// <summary>
        /// 公开数据没有24小时最高最低价，取最近成交中的最高最低价
        /// </summary>
        public MarketTicker GetTicker(TradePair tradePair, out ErrorMsg errorMsg)
        {
            JToken market = GetPublicMarket("singlemarketdata", tradePair, out errorMsg);
            if (market == null)
            {
                return null;
            }
            // Example: recent prices 0.025, 0.027 and 0.026 give High 0.027 and Low 0.025. With no
            // recent trades both stay 0, because Max and Min would throw on an empty list.
            List<double> prices = market["recenttrades"].Children().Select(t => (double)t["price"]).ToList();
            MarketTicker ticker = new MarketTicker()
            {
                Last = (double)market["lasttradeprice"],
                Volume = (double)market["volume"],
                Buy = TopPrice(market["buyorders"]),
                Sell = TopPrice(market["sellorders"]),
                High = prices.Count > 0 ? prices.Max() : 0,
                Low = prices.Count > 0 ? prices.Min() : 0,
                TradePair = tradePair
            };
            ticker.MarketCode = Market.MarketCode;
            ticker.LastUpdatedDate = DateTime.Now;
            return ticker;
        }

        /// <summary>
        /// 卖单从低价到高价，买单从高价到低价，按Cryptsy返回的顺序
        /// </summary>
        public MarketDepth GetMarketDepth(TradePair tradePair, out ErrorMsg errorMsg)
        {
            JToken market = GetPublicMarket("singleorderdata", tradePair, out errorMsg);
            if (market == null)
            {
                return null;
            }
            MarketDepth depth = new MarketDepth();
            // Each entry's price and quantity become one depth level. A missing sellorders or
            // buyorders node throws here instead of giving an empty side.
            depth.Asks = market["sellorders"].Children().Select(o => new MarketDepthUnit() { Price = (double)o["price"], Amount = (double)o["quantity"] }).ToList();
            depth.Bids = market["buyorders"].Children().Select(o => new MarketDepthUnit() { Price = (double)o["price"], Amount = (double)o["quantity"] }).ToList();
            depth.TradePair = tradePair;
            depth.LastUpdatedDate = DateTime.Now;
            return depth;
        }

        /// <summary>
        /// 最近成交按时间从新到旧返回，反转为从旧到新；公开数据不区分买卖方向
        /// </summary>
        public MarketTrade GetMarketTrade(TradePair tradePair, out ErrorMsg errorMsg)
        {
            // Uses the same singlemarketdata answer as GetTicker; each recent trade supplies id,
            // price, quantity and time.
            JToken market = GetPublicMarket("singlemarketdata", tradePair, out errorMsg);
            if (market == null)
            {
                return null;
            }
            // Reverse runs before Select, so index 0 of TradeList holds the oldest trade. Type is
            // left unset.
            return new MarketTrade()
            {
                TradeList = market["recenttrades"].Children().Reverse().Select(t => new MarketTradeUnit()
                {
                    Tid = (string)t["id"],
                    Price = (double)t["price"],
                    Amount = (double)t["quantity"],
                    Date = ParseServerTime((string)t["time"])
                }).ToList(),
                TradePair = tradePair,
                LastUpdatedDate = DateTime.Now
            };
        }

        /// <summary>
        /// 访问帐户接口：POST https://api.cryptsy.com/api，表单带method和nonce，
        /// 头Key为公钥，Sign为以私钥对表单做的HMAC-SHA512
        /// </summary>
        private bool InvokeAPI(string method, NameValueCollection parameters, out JObject json, out ErrorMsg errorMsg)
        {
            // A null collection is replaced so that calls without arguments, such as getinfo, can
            // pass null. A passed collection is changed in place and gains method and nonce.
            if (parameters == null)
            {
                parameters = new NameValueCollection();
            }
            parameters.Add("method", method);
            // Each call takes the next nonce atomically, even when requests run in parallel.
            parameters.Add("nonce", Interlocked.Increment(ref nonce).ToString());
            // The body is built once, and this same string is both signed and posted; signing any
            // other encoding of the fields would not match what is sent.
            string postData = BuildQueryString(parameters);

            HttpItem item = new HttpItem()
            {
                URL = "https://api.cryptsy.com/api",
                Method = "POST",
                Postdata = postData,
                ContentType = "application/x-www-form-urlencoded"
            };
            item.Header["Key"] = MarketAccount.DeAccessKey;
            // GetHMACHash is keyed with the secret key and fed the exact body. It must run after
            // method and nonce are added, since both are part of the signed text.
            item.Header["Sign"] = GetHMACHash("HMACSHA512", MarketAccount.DeSecretKey, postData);

            HttpResult result = new HttpHelper().GetHtml(item);
            // JObject.Parse throws on a body that is not a JSON object, and that exception is not
            // caught here.
            json = JObject.Parse(result.Html);
            errorMsg = CheckErrorMsg(method, json);
            // On failure json still holds the parsed answer, but callers read it only when true
            // comes back.
            return errorMsg == null;
        }

        /// <summary>
        /// success为0时，error字段为错误信息；Cryptsy没有错误码，Code不设
        /// </summary>
        private ErrorMsg CheckErrorMsg(string method, JObject json)
        {
            // A missing success field counts as success. Only a success of 0 makes an error,
            // whatever the error text.
            if (json["success"] != null && (int)json["success"] == 0)
            {
                return new ErrorMsg()
                {
                    MarketCode = Market.MarketCode,
                    Message = (string)json["error"],
                    Method = method,
                    ReceivedData = json.ToString()
                };
            }
            return null;
        }

        /// <summary>
        /// getinfo's return holds balances_available and balances_hold. The first fills free
        /// amounts and the second frozen ones, each keyed by currency code.
        /// </summary>
        public AccountInfo GetAccountInfo(out ErrorMsg errorMsg)
        {
            JObject json = null;
            if (InvokeAPI("getinfo", null, out json, out errorMsg))
            {
                AccountInfo accInfo = new AccountInfo();
                accInfo.Profile = new Profile();
                GetFinanceDataFromJ(json["return"]["balances_available"], accInfo, false);
                GetFinanceDataFromJ(json["return"]["balances_hold"], accInfo, true);
                accInfo.LastUpdatedDate = DateTime.Now;
                return accInfo;
            }
            return null;
        }

        /// <summary>
        /// 币种代码到金额的对象；没有金额时Cryptsy给空数组，未知的币种跳过
        /// </summary>
        private void GetFinanceDataFromJ(JToken financeToken, AccountInfo accInfo, bool frozen)
        {
            // The as-cast gives null for an array, so that side of the account is left unset.
            JObject finance = financeToken as JObject;
            if (finance == null)
            {
                return;
            }
            foreach (JProperty item in finance.Properties())
            {
                CurrencyType currency;
                // Codes are upper-cased before the lookup, so a lower-case key still maps. A code
                // missing from CurrencyTypeList is skipped and does not fail the whole call.
                if (!CurrencyType.CurrencyTypeList.TryGetValue(item.Name.ToUpper(), out currency))
                {
                    continue;
                }
                if (frozen)
                {
                    accInfo.SetFrozenAmount(currency, (double)item.Value);
                }
                else
                {
                    accInfo.SetFreeAmount(currency, (double)item.Value);
                }
            }
        }

        /// <summary>
        /// Cryptsy的交易记录只有充值提现，不报错，返回null
        /// </summary>
        public IList<BTCTransaction> GetBTCTransactions(string type, int limitCount, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            return null;
        }

        /// <summary>
        /// Cryptsy没有按编号查委托的接口，在未成交委托中查找；已不在其中的返回null
        /// </summary>
        public MarketOrder GetOrder(TradePair tradePair, string orderId, out ErrorMsg errorMsg)
        {
            // Searches only the first 50 open orders of the pair, the limit of the overload used.
            // errorMsg from GetOrders passes through: null with an error means the call failed,
            // and null without one means the order is not open.
            IList<MarketOrder> orders = GetOrders(false, tradePair, out errorMsg);
            if (orders == null || orders.Count == 0)
            {
                return null;
            }
            // Compared by exact string equality with the orderid text Cryptsy returns.
            return orders.Where(order => order.OrderId == orderId).FirstOrDefault();
        }

        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, out ErrorMsg errorMsg)
        {
            // 50 is the cap for callers that give none.
            return GetOrders(openOnly, tradePair, 50, out errorMsg);
        }

        /// <summary>
        /// Cryptsy只列出未成交的委托(openOnly为false时也一样)：指定交易对用myorders，
        /// 否则用allmyorders，其中不支持的市场的委托跳过
        /// </summary>
        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, int maxCount, out ErrorMsg errorMsg)
        {
            NameValueCollection parameters = new NameValueCollection();
            string method = "allmyorders";
            if (tradePair != null)
            {
                method = "myorders";
                // Given a pair, only that market is asked for, and every returned order takes that
                // pair without its marketid being read.
                parameters.Add("marketid", GetMarketId(tradePair));
            }
            JObject json = null;
            if (InvokeAPI(method, parameters, out json, out errorMsg))
            {
                IList<MarketOrder> orders = new List<MarketOrder>();
                foreach (JToken token in json["return"].Children())
                {
                    // For allmyorders, each order's marketid is mapped back. An id outside
                    // MarketIds gives null and the order is dropped, so the result can be shorter
                    // than Cryptsy's list.
                    TradePair orderPair = tradePair ?? GetTradePair((string)token["marketid"]);
                    if (orderPair != null)
                    {
                        orders.Add(GetOrderFromJson(token, orderPair));
                    }
                }
                // The cap is applied after all orders are built. maxCount 0 gives an empty list,
                // and Take treats a negative count like 0.
                return orders.Take(maxCount).ToList();
            }
            return null;
        }

        /// <summary>
        /// quantity为剩余数量，orig_quantity为委托数量，剩余较少即为部分成交
        /// </summary>
        private MarketOrder GetOrderFromJson(JToken token, TradePair tradePair)
        {
            // Example: orig_quantity 10 and quantity 4 give AmountOriginal 10, Amount 4 and status
            // partly; equal values give open.
            double quantity = (double)token["quantity"];
            double origQuantity = (double)token["orig_quantity"];
            // Any ordertype other than the exact text Sell becomes bid.
            return new MarketOrder()
            {
                OrderId = (string)token["orderid"],
                Type = (string)token["ordertype"] == "Sell" ? "ask" : "bid",
                Price = (double)token["price"],
                AmountOriginal = origQuantity,
                Amount = quantity,
                Status = quantity < origQuantity ? "partly" : "open",
                Date = ParseServerTime((string)token["created"]),
                TradePair = tradePair
            };
        }

        /// <summary>
        /// createorder：ordertype为Buy或Sell，成功后订单置为open并取得orderid
        /// </summary>
        private bool Trade(MarketOrder order, string orderType, out ErrorMsg errorMsg)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("marketid", GetMarketId(order.TradePair));
            parameters.Add("ordertype", orderType);
            // Both numbers are sent with at most eight decimals, rounded beyond that, in invariant
            // culture so the separator is a dot. For example, a quantity of 1.123456789 is sent as
            // 1.12345679.
            parameters.Add("quantity", order.AmountOriginal.ToString("0.########", CultureInfo.InvariantCulture));
            parameters.Add("price", order.Price.ToString("0.########", CultureInfo.InvariantCulture));

            JObject json = null;
            if (InvokeAPI("createorder", parameters, out json, out errorMsg))
            {
                // The order object is updated in place. orderid is read from the top level of the
                // answer, not from return.
                order.Status = "open";
                order.OrderId = (string)json["orderid"];
                return true;
            }
            return false;
        }

        public bool BuyOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            return Trade(order, "Buy", out errorMsg);
        }

        public bool SellOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            return Trade(order, "Sell", out errorMsg);
        }

        public bool CancelOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            NameValueCollection parameters = new NameValueCollection();
            // Only the order's id is sent, with no marketid.
            parameters.Add("orderid", order.OrderId);

            JObject json = null;
            if (InvokeAPI("cancelorder", parameters, out json, out errorMsg))
            {
                // Status changes only after the server confirms; on error the order keeps its old
                // status.
                order.Status = "cancelled";
                return true;
            }
            return false;
        }
    }
}
