/*
 * Talks to the HuoBi HTTP API for one account. Market data comes from the static files under
 * market.huobi.com/staticmarket: ticker_btc_json.js, depth_btc_json.js and detail_btc_json.js (and
 * the _ltc_ ones for LTC/CNY). Account calls are form POSTs to api.huobi.com/api.php carrying
 * method, access_key, created (Unix seconds) and sign: the lower-case MD5 of every sent field plus
 * secret_key, sorted by name and joined as a query string. A failed call answers code and msg,
 * which CheckErrorMsg turns into an ErrorMsg. The coin is named by coin_type, 1 for BTC and 2 for
 * LTC. order_info finds an order by id whatever its state; get_orders lists only open orders. The
 * trade list gives times of day in Beijing time (UTC+8).
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using BrivaNex.MarketEngines.Model;
using BrivaNex.Utility;
using Newtonsoft.Json.Linq;

namespace BrivaNex.MarketEngines.MarketAgent.HuoBi
{
    /// <summary>
    /// Implements IMarketAPI for HuoBi. Market data is read from public static files chosen by the
    /// pair's first currency. Account calls go through InvokeAPI, which signs the form with MD5 and
    /// hands every answer to CheckErrorMsg before the caller reads it.
    /// </summary>
    public class HuoBiMarketAPI : MarketAPIBase, IMarketAPI
    {
        /// <summary>
        /// Filled on the first read. Its order matters, because GetOrderFromJson falls back to
        /// entry 0, BTC/CNY, when no pair is given.
        /// </summary>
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

        public HuoBiMarketAPI(Market market, MarketAccount marketAccount, MarketSetting marketSetting)
            : base(market, marketAccount, marketSetting)
        {
        }

        /// <summary>
        /// 使用KEY签名访问，无需登录，直接返回已登录的会话
        /// </summary>
        public bool Login(ref MarketSession marketSession, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            // No request is made: a new session marked logged in replaces the one passed, and the
            // call cannot fail.
            marketSession = new MarketSession();
            marketSession.LoginFlag = true;
            marketSession.LastUpdatedDate = DateTime.Now;
            return true;
        }

        public IList<MarketTicker> GetAllTickers(out ErrorMsg errorMsg)
        {
            // Null with no error, matching CanGetAllTickers being false; tickers come one pair at
            // a time from GetTicker.
            errorMsg = null;
            return null;
        }

        /// <summary>
        /// 币种类型：1为比特币，2为莱特币；未指定交易对时为比特币
        /// </summary>
        private string GetCoinType(TradePair tradePair)
        {
            // Example: LTC/CNY gives 2, while BTC/CNY and a null pair give 1. The quote currency
            // plays no part.
            return tradePair != null && tradePair.FirstCurrency == CurrencyType.LTC ? "2" : "1";
        }

        /// <summary>
        /// 行情地址，如http://market.huobi.com/staticmarket/ticker_btc_json.js
        /// </summary>
        private string GetHQUrl(string hqType, TradePair tradePair)
        {
            // The pair must not be null. Only the lower-cased first currency code picks the file,
            // so LTC/CNY with hqType depth reads depth_ltc_json.js.
            return string.Format("http://market.huobi.com/staticmarket/{0}_{1}_json.js", hqType, tradePair.FirstCurrency.Code.ToLower());
        }

        /// <summary>
        /// 成交时间只有北京时间的时分秒，晚于当前时间的算作前一天，转为本地时间
        /// </summary>
        private static DateTime ParseBeijingTime(string text)
        {
            // Shifting UTC by eight hours gives the current Beijing wall time without depending on
            // the machine's zone.
            DateTime beijingNow = DateTime.UtcNow.AddHours(8);
            // The exact layout needs two-digit hours, minutes and seconds and throws on other
            // text.
            DateTime time = beijingNow.Date + TimeSpan.ParseExact(text, "hh\\:mm\\:ss", CultureInfo.InvariantCulture);
            // A time more than five minutes ahead of now belongs to the previous day. Example: at
            // 10:00 Beijing time, 23:59:50 moves back one day, while the five-minute slack keeps a
            // trade stamped just ahead of the local clock on today.
            if (time > beijingNow.AddMinutes(5))
            {
                time = time.AddDays(-1);
            }
            // Subtracting eight hours gives UTC, then ToLocalTime converts. For example, 23:59:50
            // Beijing time becomes 15:59:50 UTC on the same date.
            return DateTime.SpecifyKind(time.AddHours(-8), DateTimeKind.Utc).ToLocalTime();
        }

        public MarketTicker GetTicker(TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            // A body that is not JSON makes JObject.Parse throw; a JSON answer without ticker gets
            // the format error below.
            string jsonRes = WebPageGetter.GetWebPage(GetHQUrl("ticker", tradePair), "get", false);
            JToken tickerToken = JObject.Parse(jsonRes)["ticker"];
            if (tickerToken == null)
            {
                errorMsg = ErrorMsg.NewServerDataFormatError(Market.MarketCode, "GetTicker", null, jsonRes);
                return null;
            }
            // Each field is cast straight from the ticker object, so a missing field throws
            // instead of defaulting to 0.
            MarketTicker ticker = new MarketTicker()
            {
                High = (double)tickerToken["high"],
                Low = (double)tickerToken["low"],
                Last = (double)tickerToken["last"],
                Volume = (double)tickerToken["vol"],
                Buy = (double)tickerToken["buy"],
                Sell = (double)tickerToken["sell"],
                TradePair = tradePair
            };
            ticker.MarketCode = Market.MarketCode;
            ticker.LastUpdatedDate = DateTime.Now;
            return ticker;
        }

        /// <summary>
        /// 火币的卖单从高价到低价排列，这里按价格排序：卖单从低到高，买单从高到低
        /// </summary>
        public MarketDepth GetMarketDepth(TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            string jsonRes = WebPageGetter.GetWebPage(GetHQUrl("depth", tradePair), "get", false);
            JObject json = JObject.Parse(jsonRes);
            // Both sides must be present before either is read.
            if (json["asks"] == null || json["bids"] == null)
            {
                errorMsg = ErrorMsg.NewServerDataFormatError(Market.MarketCode, "GetMarketDepth", null, jsonRes);
                return null;
            }
            MarketDepth depth = new MarketDepth();
            // Each level is a two-element array, price then amount. Example: asks at 3005, 3001
            // and 3003 come out as 3001, 3003, 3005.
            depth.Asks = json["asks"].Children().Select(ask => new MarketDepthUnit() { Price = (double)ask[0], Amount = (double)ask[1] }).OrderBy(u => u.Price).ToList();
            // Bids get the mirror sort, highest first, so index 0 is the best price on both sides.
            depth.Bids = json["bids"].Children().Select(bid => new MarketDepthUnit() { Price = (double)bid[0], Amount = (double)bid[1] }).OrderByDescending(u => u.Price).ToList();
            depth.TradePair = tradePair;
            depth.LastUpdatedDate = DateTime.Now;
            return depth;
        }

        /// <summary>
        /// 实时成交按时间从新到旧返回，反转为从旧到新；type为“买入”或“卖出”
        /// </summary>
        public MarketTrade GetMarketTrade(TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            string jsonRes = WebPageGetter.GetWebPage(GetHQUrl("detail", tradePair), "get", false);
            JObject json = JObject.Parse(jsonRes);
            if (json["trades"] == null)
            {
                errorMsg = ErrorMsg.NewServerDataFormatError(Market.MarketCode, "GetMarketTrade", null, jsonRes);
                return null;
            }
            // Reverse runs before Select, so TradeList starts with the oldest trade. Each time of
            // day is dated by ParseBeijingTime, and any type text other than the sell text counts
            // as Buy.
            return new MarketTrade()
            {
                TradeList = json["trades"].Children().Reverse().Select(t => new MarketTradeUnit()
                {
                    Price = (double)t["price"],
                    Amount = (double)t["amount"],
                    Date = ParseBeijingTime((string)t["time"]),
                    Type = (string)t["type"] == "卖出" ? MarketTradeUnit.MarketTradeUnitType.Sell : MarketTradeUnit.MarketTradeUnitType.Buy
                }).ToList(),
                TradePair = tradePair,
                LastUpdatedDate = DateTime.Now
            };
        }

        /// <summary>
        /// 访问帐户接口：POST https://api.huobi.com/api.php，表单带method、access_key、created和sign，
        /// sign为全部字段加secret_key按名称排序连成查询串后的MD5(小写)，secret_key本身不发送
        /// </summary>
        private bool InvokeAPI(string method, NameValueCollection parameters, out JToken json, out ErrorMsg errorMsg)
        {
            // A null collection is replaced. A passed collection is changed in place and gains
            // method, access_key, created and sign.
            if (parameters == null)
            {
                parameters = new NameValueCollection();
            }
            parameters.Add("method", method);
            parameters.Add("access_key", MarketAccount.DeAccessKey);
            // created is the current Unix time in seconds and is part of the signed text.
            parameters.Add("created", UnixTime.NowTotalSeconds.ToString());
            // Copying before adding secret_key signs over the secret while keeping it out of the
            // posted body. sign is added after the copy, so it is not part of its own input.
            NameValueCollection signParameters = new NameValueCollection(parameters);
            signParameters.Add("secret_key", MarketAccount.DeSecretKey);
            // Example: for get_account_info the signed text holds access_key, created, method and
            // secret_key in name order before hashing.
            parameters.Add("sign", GetHash("MD5", BuildQueryString(signParameters, true)));

            // The body is built from the collection after sign is added, so it differs from the
            // hashed text, which had secret_key and no sign.
            HttpItem item = new HttpItem()
            {
                URL = "https://api.huobi.com/api.php",
                Method = "POST",
                Postdata = BuildQueryString(parameters),
                ContentType = "application/x-www-form-urlencoded"
            };
            HttpResult result = new HttpHelper().GetHtml(item);
            // JToken.Parse also accepts the arrays that get_orders returns. A body that is not
            // JSON makes it throw, and that exception is not caught here.
            json = JToken.Parse(result.Html);
            errorMsg = CheckErrorMsg(method, json);
            return errorMsg == null;
        }

        /// <summary>
        /// 出错时返回{"code":错误码,"msg":错误信息}，错误码作为ErrorMsg的Code
        /// </summary>
        private ErrorMsg CheckErrorMsg(string method, JToken json)
        {
            // An array never counts as an error. An object counts as one as soon as it has a code
            // field, whatever the value.
            if (json is JObject && json["code"] != null)
            {
                // ToString keeps a numeric code as its digits, so a code of 12 gives "12".
                return new ErrorMsg()
                {
                    MarketCode = Market.MarketCode,
                    Code = json["code"].ToString(),
                    Message = (string)json["msg"],
                    Method = method,
                    ReceivedData = json.ToString()
                };
            }
            return null;
        }

        /// <summary>
        /// 金额字段形如available_cny_display(可用)、frozen_btc_display(冻结)
        /// </summary>
        public AccountInfo GetAccountInfo(out ErrorMsg errorMsg)
        {
            JToken json = null;
            if (InvokeAPI("get_account_info", null, out json, out errorMsg))
            {
                AccountInfo accInfo = new AccountInfo();
                accInfo.Profile = new Profile();
                // The cast expects an object answer. Example: available_cny_display splits into
                // available, cny and display and sets the free CNY amount; frozen_btc_display sets
                // the frozen BTC amount.
                foreach (JProperty item in ((JObject)json).Properties())
                {
                    string[] parts = item.Name.Split('_');
                    CurrencyType currency;
                    // Names that do not have exactly three parts ending in display, or whose
                    // middle part is not a known currency, are skipped. So is any first part other
                    // than available or frozen below.
                    if (parts.Length != 3 || parts[2] != "display" || !CurrencyType.CurrencyTypeList.TryGetValue(parts[1].ToUpper(), out currency))
                    {
                        continue;
                    }
                    if (parts[0] == "available")
                    {
                        accInfo.SetFreeAmount(currency, (double)item.Value);
                    }
                    else if (parts[0] == "frozen")
                    {
                        accInfo.SetFrozenAmount(currency, (double)item.Value);
                    }
                }
                accInfo.LastUpdatedDate = DateTime.Now;
                return accInfo;
            }
            return null;
        }

        /// <summary>
        /// 火币没有交易记录接口：不报错，返回null
        /// </summary>
        public IList<BTCTransaction> GetBTCTransactions(string type, int limitCount, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            return null;
        }

        /// <summary>
        /// order_info按编号查委托，已成交、已撤销的也能查到
        /// </summary>
        public MarketOrder GetOrder(TradePair tradePair, string orderId, out ErrorMsg errorMsg)
        {
            NameValueCollection parameters = new NameValueCollection();
            // A null pair asks about the BTC side.
            parameters.Add("coin_type", GetCoinType(tradePair));
            parameters.Add("id", orderId);
            JToken json = null;
            if (InvokeAPI("order_info", parameters, out json, out errorMsg))
            {
                // With a null pair, GetOrderFromJson gives the order BTC/CNY.
                MarketOrder order = GetOrderFromJson(json, tradePair);
                // processed_price fills DealPrice. Status is set only here, from ConvertStatus.
                order.DealPrice = (double)json["processed_price"];
                order.Status = ConvertStatus((int)json["status"]);
                return order;
            }
            return null;
        }

        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, out ErrorMsg errorMsg)
        {
            return GetOrders(openOnly, tradePair, 50, out errorMsg);
        }

        /// <summary>
        /// get_orders只列出该币种未成交和部分成交的委托(openOnly为false时也一样)
        /// </summary>
        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, int maxCount, out ErrorMsg errorMsg)
        {
            NameValueCollection parameters = new NameValueCollection();
            // Only one coin is listed per call; a null pair lists BTC orders.
            parameters.Add("coin_type", GetCoinType(tradePair));
            JToken json = null;
            if (InvokeAPI("get_orders", parameters, out json, out errorMsg))
            {
                IList<MarketOrder> orders = new List<MarketOrder>();
                foreach (JToken token in json.Children())
                {
                    MarketOrder order = GetOrderFromJson(token, tradePair);
                    // Partly when anything has been dealt, otherwise open, since the list holds no
                    // closed orders. For example, 2 ordered with 0.5 dealt leaves 1.5 and gives
                    // partly.
                    order.Status = order.Amount < order.AmountOriginal ? "partly" : "open";
                    // order_time is in Unix seconds.
                    order.Date = UnixTime.ConvertToDateTimeWithTotalSeconds((long)token["order_time"]);
                    orders.Add(order);
                }
                // The cap is applied after all orders are built.
                return orders.Take(maxCount).ToList();
            }
            return null;
        }

        /// <summary>
        /// type为1买、2卖；剩余数量为委托数量减去已成交数量
        /// </summary>
        private MarketOrder GetOrderFromJson(JToken token, TradePair tradePair)
        {
            // The remaining amount is rounded to eight decimals to drop binary residue: 1.0 minus
            // 0.7 gives 0.30000000000000004, which rounds to 0.3.
            double orderAmount = (double)token["order_amount"];
            // id is read with ToString, so a numeric id becomes its digit text. A type of 2 gives
            // ask, and any other value gives bid.
            return new MarketOrder()
            {
                OrderId = token["id"].ToString(),
                Type = (int)token["type"] == 2 ? "ask" : "bid",
                Price = (double)token["order_price"],
                AmountOriginal = orderAmount,
                Amount = Math.Round(orderAmount - (double)token["processed_amount"], 8),
                TradePair = tradePair ?? SupportedTradePairs[0]
            };
        }

        /// <summary>
        /// 委托状态：0未成交、7队列中，1部分成交，2已完成，3已取消、6部分成交已取消，其余(废弃、异常)为失败
        /// </summary>
        private string ConvertStatus(int status)
        {
            switch (status)
            {
                case 0:
                case 7:
                    return "open";
                case 1:
                    return "partly";
                case 2:
                    return "closed";
                case 3:
                case 6:
                    return "cancelled";
                default:
                    return "failed";
            }
        }

        /// <summary>
        /// buy或sell，成功返回{"result":"success","id":委托编号}
        /// </summary>
        private bool Trade(MarketOrder order, string method, out ErrorMsg errorMsg)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("coin_type", GetCoinType(order.TradePair));
            // Invariant culture keeps a dot as the decimal separator whatever the machine's
            // culture.
            parameters.Add("price", order.Price.ToString(CultureInfo.InvariantCulture));
            parameters.Add("amount", order.AmountOriginal.ToString(CultureInfo.InvariantCulture));

            JToken json = null;
            if (InvokeAPI(method, parameters, out json, out errorMsg))
            {
                // The order object is updated in place with the new id, read with ToString from
                // the top level of the answer.
                order.Status = "open";
                order.OrderId = json["id"].ToString();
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
            // Cancelling sends the coin as well as the id; a null pair names BTC.
            parameters.Add("coin_type", GetCoinType(order.TradePair));
            parameters.Add("id", order.OrderId);

            JToken json = null;
            if (InvokeAPI("cancel_order", parameters, out json, out errorMsg))
            {
                // Status changes only after success; on error the order is left as it was.
                order.Status = "cancelled";
                return true;
            }
            return false;
        }
    }
}
