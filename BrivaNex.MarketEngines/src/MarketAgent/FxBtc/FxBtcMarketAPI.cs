/*
 * Wraps an exchange's HTTP API. Market data (ticker, depth, recent trades) comes from GET requests
 * to a public data endpoint. Account, order and trade calls go through InvokeApi to a trade
 * endpoint, carrying an op code and, for every op except get_token, the cached session token.
 * Login fills the shared Token field through GetToken after NeedUpdateToken finds the cached token
 * missing, failed, near expiry or rejected by check_token, so Login has to succeed before any
 * token-bearing call. Responses are parsed into Newtonsoft JObjects and checked by CheckErrorMsg,
 * and order state is written back onto the MarketOrder passed in.
 */
namespace BrivaNex.MarketEngines.MarketAgent.FxBtc
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    using BrivaNex.MarketEngines.Model;
    using BrivaNex.Utility;
    using Newtonsoft.Json.Linq;

    public class FxBtcMarketAPI : MarketAPIBase, IMarketAPI
    {
        /// <summary>
        /// 访问标志
        /// </summary>
        internal class TokenInfo
        {
            #region 属性
            public string Token { get; set; }
            /// <summary>
            /// Absolute expiry, built by adding the response's timeout seconds to the Unix epoch;
            /// NeedUpdateToken renews once UTC now plus one hour passes it.
            /// </summary>
            public DateTime TimeOut { get; set; }
            /// <summary>
            /// Copied from the response's result flag even when false; Login then rejects the token
            /// and NeedUpdateToken keeps asking for a new one.
            /// </summary>
            public bool Result { get; set; }
            #endregion
        }

        #region 属性
        /// <summary>
        /// Shared session state: null until Login stores a token whose Result is true, then read by
        /// InvokeApi for every op except get_token.
        /// </summary>
        private TokenInfo Token;
        /// <summary>
        /// Sets the pair-symbol separator to an underscore; every request lower-cases the string
        /// ConvertTradePairToString returns before sending it.
        /// </summary>
        protected override string TradePairSplitStr
        {
            get
            {
                return "_";
            }
        }

        // 支持的交易对列表
        private IList<TradePair> supportedTradePairs = new List<TradePair>();
        public IList<TradePair> SupportedTradePairs
        {
            get
            {
                // Filled lazily on any read that finds the list empty, so the three pairs are
                // added on first access. The live list is returned, so a caller that clears it
                // causes them to be re-added on the next read.
                if (this.supportedTradePairs.Count == 0)
                {
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.BTC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.LTC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.LTC, CurrencyType.BTC));
                }
                return this.supportedTradePairs;
            }
        }

        // 是否可以获取全市场完全的行情数据，true表示可以一次性获取所有交易对的行情数据，false表示必须按交易对单独获取行情数据。
        public bool CanGetAllTickers
        {
            get
            {
                // Matches GetAllTickers, which returns null with no error, so callers must fetch
                // tickers one pair at a time through GetTicker.
                return false;
            }
        }
        #endregion

        #region 构造函数
        public FxBtcMarketAPI(Market market, MarketAccount marketAccount, MarketSetting marketSetting)
            : base(market, marketAccount, marketSetting)
        {
        }
        #endregion

        #region 行情
        /// <summary>
        /// 登录Market
        /// </summary>
        /// <param name="marketSession">返回的登录相关信息</param>
        /// <param name="errorMsg">返回的错误消息</param>
        /// <returns></returns>
        public bool Login(ref MarketSession marketSession, out ErrorMsg errorMsg)
        {
            // 先假定没有错误
            errorMsg = null;

            // token仍然有效时不用重新登录
            if (!NeedUpdateToken())
            {
                // Every exit replaces marketSession with a new object, so the value passed by ref
                // is never read. Here NeedUpdateToken has already accepted the cached token,
                // possibly after a check_token request.
                marketSession = new MarketSession();
                marketSession.LoginFlag = true;
                marketSession.LastUpdatedDate = DateTime.Now;
                return true;
            }

            // Sends the account credentials; null comes back when the call fails or the response
            // lacks a result field.
            var token = GetToken();

            if (token == null)
            {
                marketSession = new MarketSession();
                marketSession.LoginFlag = false;
                marketSession.LastUpdatedDate = DateTime.Now;
                errorMsg = ErrorMsg.NewServerDataFormatError(this.Market.MarketCode, "Login", "没有获取到token", "");
                return false;
            }

            // The server answered but flagged the token as failed; it is not cached, so the next
            // Login tries again.
            if (!token.Result)
            {
                marketSession = new MarketSession();
                marketSession.LoginFlag = false;
                marketSession.LastUpdatedDate = DateTime.Now;
                errorMsg = ErrorMsg.NewServerDataFormatError(this.Market.MarketCode, "Login", "获取到的token无效", "");
                return false;
            }

            // Only a token with Result true is kept, and InvokeApi uses it from here on.
            this.Token = token;

            marketSession = new MarketSession();
            marketSession.LoginFlag = true;
            marketSession.LastUpdatedDate = DateTime.Now;
            return true;
        }

        /// <summary>
        /// 获取所有的行情信息
        /// </summary>
        /// <param name="errorMsg">返回的错误消息</param>
        /// <returns></returns>
        public IList<MarketTicker> GetAllTickers(out ErrorMsg errorMsg)
        {
            // 不返回错误
            errorMsg = null;

            // 没有当日汇率，先返回为null。
            return null;
        }

        /// <summary>
        /// 获取某交易对的Ticker
        /// </summary>
        /// <param name="tradePair">交易货币对如BTC_CNY</param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public MarketTicker GetTicker(TradePair tradePair, out ErrorMsg errorMsg)
        {
            // 取得网页的数据
            var html = WebPageGetter.GetWebPage("https://data.fxbtc.com/api?op=query_ticker&symbol=" + ConvertTradePairToString(tradePair).ToLower(), "get");

            /***
               返回的JSON数据格式如下
{
  "ticker":{"high":9874,"low":20.34,"vol":87076.3043407,"last_rate":9772.99,"bid":9770.18,"ask":9772.99}
}
               ***/
            // 在此先假定没有错误
            errorMsg = null;

            // 解析JSON数据
            var json = JObject.Parse(html);

            // 没有找到相应数据
            if (json["ticker"] == null)
            {
                // A body without a ticker object is reported as an unknown server error carrying
                // the raw body. Other shape problems surface in the casts below.
                errorMsg = ErrorMsg.NewServerUnKnowError(this.Market.MarketCode, "GetTicker", "返回的行情数据格式错误", html);
                return null;
            }

            // The double casts throw when a field is missing or not numeric. The catch logs the
            // exception and returns a client parse error with the raw body instead of a partial
            // ticker.
            try
            {
                // 解析返回的数据
                var ticker = new MarketTicker
                {
                    Buy = (double)json["ticker"]["bid"],
                    Sell = (double)json["ticker"]["ask"],
                    High = (double)json["ticker"]["high"],
                    Low = (double)json["ticker"]["low"],
                    Volume = (double)json["ticker"]["vol"],
                    Last = (double)json["ticker"]["last_rate"]
                };
                // TradePair and LastUpdatedDate come from the caller's argument and the local
                // clock, not from the response.
                ticker.TradePair = tradePair;
                ticker.LastUpdatedDate = DateTime.Now;
                return ticker;
            }
            catch (Exception ex)
            {
                BrivaNexLogger.Error(ex.Message + "\r\n" + ex.StackTrace);
                errorMsg = ErrorMsg.NewClientDataParseError(this.Market.MarketCode, "GetTicker", "数据解析错误", html);
                return null;
            }
        }

        /// <summary>
        /// 获取市场交易深度
        /// </summary>
        /// <param name="tradePair"></param>
        /// <param name="errorMsg">返回的错误消息</param>
        /// <returns></returns>
        public MarketDepth GetMarketDepth(TradePair tradePair, out ErrorMsg errorMsg)
        {
            // 取得网页的数据
            var html = WebPageGetter.GetWebPage("https://data.fxbtc.com/api?op=query_depth&symbol=" + ConvertTradePairToString(tradePair).ToLower(), "get");

            // 解析JSON数据
            var json = JObject.Parse(html);

            // 没有找到相应数据
            errorMsg = this.CheckErrorMsg("getMarketDepth", json);
            // CheckErrorMsg treats a body without a result field as a format error, so depth data
            // is accepted only when the response also carries result. The parsing below sits
            // outside any try block, so a missing depth, bids or asks field, or a non-numeric rate
            // or vol, throws to the caller instead of returning an ErrorMsg.
            if (errorMsg != null)
            {
                return null;
            }

            // 解析返回的数据
            return new MarketDepth
            {
                Bids =
                    json["depth"]["bids"].Children().Select(bid => new MarketDepthUnit
                    {
                        Price = (double)bid["rate"],
                        Amount = (double)bid["vol"]
                    }).ToList(),
                Asks =
                    json["depth"]["asks"].Children().Select(ask => new MarketDepthUnit
                    {
                        Price = (double)ask["rate"],
                        Amount = (double)ask["vol"]
                    }).ToList(),
                TradePair = tradePair,
                LastUpdatedDate = DateTime.Now
            };
        }

        /// <summary>
        /// 获取市场交易情况
        /// </summary>
        /// <param name="tradePair"></param>
        /// <param name="errorMsg">返回的错误消息</param>
        /// <returns></returns>
        public MarketTrade GetMarketTrade(TradePair tradePair, out ErrorMsg errorMsg)
        {
            // 取得网页的数据
            var html = WebPageGetter.GetWebPage(string.Format("https://data.fxbtc.com/api?op=query_last_trades&symbol={0}&count=100", this.ConvertTradePairToString(tradePair).ToLower()), "get");

            /***
            返回的JSON数据格式如下
            {
                "datas":
                    [{"rate":9800,"vol":0.0061921,"date":1419947811.393,"type":"ask","ticket":"211676320151230200331137"},
                                {"rate":9799.99,"vol":0.99,"date":1419947805.359,"type":"ask","ticket":"211676320151230200325551"}
                    ]
            }
            ***/
            var json = JObject.Parse(html);

            // 没有找到相应数据（成交记录的返回不带result）
            errorMsg = json["datas"] == null ? this.CheckErrorMsg("GetMarketTrade", json) : null;
            // With datas present errorMsg is forced to null. Without this, CheckErrorMsg would
            // report the missing result field as a format error even on a valid trade list.
            if (errorMsg != null)
            {
                return null;
            }

            // TradeList starts empty, so an empty datas array yields a MarketTrade with no units
            // rather than null.
            var tradeData = new MarketTrade();
            tradeData.TradeList = new List<MarketTradeUnit>();

            // 解析返回的数据
            try
            {
                // For each trade, rate and vol become Price and Amount, and date is fractional
                // Unix seconds added to the epoch (90.5 gives ninety and a half seconds past it).
                // Only type "bid" maps to Buy; any other value maps to Sell. The ticket becomes
                // the trade id.
                foreach (var trade in json["datas"].Children())
                {
                    var marketTradeUnit = new MarketTradeUnit
                    {
                        Price = (double)trade["rate"],
                        Amount = (double)trade["vol"],
                        Date = DateTime.Parse("1970-1-1").AddSeconds((double)trade["date"]),
                        Type = (string)trade["type"] == "bid" ? MarketTradeUnit.MarketTradeUnitType.Buy : MarketTradeUnit.MarketTradeUnitType.Sell,
                        Tid = (string)trade["ticket"]
                    };

                    // 这里不用保存成List，改为用栈，目的是为了让交易记录的前面是较早的数据
                    tradeData.TradeList.Insert(0, marketTradeUnit);
                }

                // TradePair and the timestamp are set only after every unit parsed, so a parse
                // failure never returns a half-filled object.
                tradeData.TradePair = tradePair;
                tradeData.LastUpdatedDate = DateTime.Now;

                return tradeData;
            }
            catch (Exception ex)
            {
                BrivaNexLogger.Error(ex.Message + "\r\n" + ex.StackTrace);
                errorMsg = ErrorMsg.NewClientDataParseError(this.Market.MarketCode, "GetMarketTrade", "数据解析错误", html);
                return null;
            }
        }
        #endregion

        #region 交易相关
        /// <summary>
        /// 检查是否需要更新token
        /// </summary>
        /// <returns></returns>
        private bool NeedUpdateToken()
        {
            // 没有token就更新
            if (this.Token == null)
            {
                return true;
            }

            // token没有成功标志就更新
            if (!this.Token.Result)
            {
                return true;
            }

            // token超时就更新
            if (DateTime.UtcNow.AddHours(1) > this.Token.TimeOut)
            {
                // Renewal starts one hour before the server's expiry: with TimeOut at 10:00, any
                // check after 09:00 UTC asks for a new token.
                return true;
            }

            // token未过期，但是服务端认为过期也要更新
            if (!CheckToken())
            {
                // Reached only when the local checks pass; CheckToken sends a check_token request,
                // and any failed call or missing result counts as expired.
                return true;
            }

            return false;
        }

        /// <summary>
        /// 取得访问凭证
        /// </summary>
        /// <returns></returns>
        private TokenInfo GetToken()
        {
            NameValueCollection param = new NameValueCollection();
            // get_token is the one op InvokeApi sends without a token, so this works before any
            // Login. The credentials are the account's DeUserName and DePwd values.
            param.Add("username", this.MarketAccount.DeUserName);
            param.Add("password", this.MarketAccount.DePwd);

            ErrorMsg errorMsg = null;
            JObject json = null;

            if (this.InvokeApi("get_token", param, out json, out errorMsg))
            {
                // Result is copied from the response as-is; rejecting a false flag is left to
                // Login.
                if (json["result"] != null)
                {
                    // TimeOut is the epoch plus the timeout seconds; a timeout of 3600 gives one
                    // hour past the epoch.
                    return new TokenInfo
                        {
                            Token = json["token"].ToString(),
                            TimeOut = DateTime.Parse("1970-1-1").AddSeconds((double)json["timeout"]),
                            Result = (bool)json["result"]
                        };
                }
            }

            // 不成功返回null
            return null;
        }

        /// <summary>
        /// 检查凭证是否超时失效
        /// </summary>
        /// <returns></returns>
        private bool CheckToken()
        {
            ErrorMsg errorMsg = null;
            JObject json = null;

            // Sends only op and the current token. It runs only from NeedUpdateToken after Token
            // was checked non-null, so the token read in InvokeApi succeeds.
            if (this.InvokeApi("check_token", null, out json, out errorMsg))
            {
                if (json["result"] != null)
                {
                    return (bool)json["result"];
                }
            }

            // A failed request or an absent result is treated as an invalid token, which forces a
            // fresh get_token.
            return false;
        }

        /// <summary>
        /// 调用虚拟币中国的API
        /// </summary>
        /// <param name="op"></param>
        /// <param name="param"></param>
        /// <param name="json"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        private bool InvokeApi(string op, NameValueCollection param, out JObject json, out ErrorMsg errorMsg)
        {
            //定义请求的方法
            const string apiUrl = "https://trade.fxbtc.com/api?";

            // A null collection is replaced so op can be appended. A caller's collection is
            // changed in place and gains the op and token entries.
            if (param == null)
            {
                param = new NameValueCollection();
            }

            // 添加操作码
            param.Add("op", op);

            // Every op but get_token reads this.Token.Token, so calling this before a successful
            // Login throws NullReferenceException.
            if (op != "get_token")
            {
                //添加token
                param.Add("token", this.Token.Token);
            }

            // Each call builds a new HttpHelper and sends all parameters as the query string of
            // the trade URL.
            var httpHelper = new HttpHelper();

            var httpItem = new HttpItem()
            {
                URL = apiUrl + this.BuildQueryString(param)
            };

            //返回的Json实体
            var result = httpHelper.GetHtml(httpItem);
            // JObject.Parse throws on a non-JSON body, and nothing here catches it.
            json = JObject.Parse(result.Html);

            // 检查返回的错误消息
            errorMsg = this.CheckErrorMsg(op, json);

            // True exactly when CheckErrorMsg found neither an error object nor a missing result.
            // A result of false still counts as success here, so callers test it themselves.
            return errorMsg == null;
        }

        /// <summary>
        /// 从JSON中取出FinanceDataUnit值
        /// </summary>
        /// <param name="financeToken"></param>
        /// <param name="accInfo"></param>
        /// <param name="amountType"></param>
        private void GetFinanceDataFromJ(JToken financeToken, AccountInfo accInfo, int amountType)
        {
            // JObject implements IDictionary<string, JToken>, so each currency key and amount in
            // the free or locked object is enumerated.
            var funds = financeToken as IDictionary<string, JToken>;

            foreach (var item in funds)
            {
                // Keys are upper-cased before the CurrencyTypeList lookup, so "btc" is looked up
                // as "BTC".
                var currency = CurrencyType.CurrencyTypeList[item.Key.ToUpper()];
                var value = item.Value;
                // amountType 0 writes free balances and any other value writes frozen ones. Both
                // overwrite rather than add: a free btc of 0.00096892 sets BTC's FreeAmount to
                // exactly that.
                if (amountType == 0)
                {
                    accInfo.SetFreeAmount(currency, (double)value);
                }
                else
                {
                    accInfo.SetFrozenAmount(currency, (double)value);
                }
            }

        }

        /// <summary>
        /// 获取用户资产
        /// </summary>
        /// <param name="errorMsg">返回的错误消息</param>
        /// <returns></returns>
        public AccountInfo GetAccountInfo(out ErrorMsg errorMsg)
        {
            JObject json = null;

            if (this.InvokeApi("get_info", null, out json, out errorMsg))
            {
                /***
                 返回的JSON格式如下
                 {"info":{
                       "funds":{
                           "free":{"cny":0,"btc":0.00096892},
                           "locked":{"cny":0,"btc":0}
                       }
                     }
                 }
                       ***/
                var financeToken = json["info"]["funds"]["free"];
                var financeTokenFrozen = json["info"]["funds"]["locked"];

                var accInfo = new AccountInfo
                {
                    Profile = new Profile()
                };
                // Free is applied before locked. Each touches only its own field, so a currency
                // listed in just one object ends with 0 in the other.
                GetFinanceDataFromJ(financeToken, accInfo, 0);

                GetFinanceDataFromJ(financeTokenFrozen, accInfo, 1);


                // The timestamp comes from the local clock after both objects are applied.
                accInfo.LastUpdatedDate = DateTime.Now;
                return accInfo;
            }

            // When InvokeApi fails, errorMsg already holds its error.
            return null;
        }

        public IList<BTCTransaction> GetBTCTransactions(string type, int limitCount, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            return null;
        } 

        /// <summary>
        /// 取得某一委托单
        /// </summary>
        /// <param name="tradePair">交易对</param>
        /// <param name="orderId"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public MarketOrder GetOrder(TradePair tradePair, string orderId, out ErrorMsg errorMsg)
        {
            // Fetches up to 50 orders for the pair through GetOrders and searches them locally, so
            // an order outside that window is not found.
            var openOrders = this.GetOrders(false, tradePair, out errorMsg);

            if (openOrders == null || openOrders.Count == 0)
            {
                return null;
            }

            // Null when the list is null, empty or lacks the id; errorMsg then reflects only the
            // GetOrders call.
            return openOrders.Where(order => order.OrderId == orderId).FirstOrDefault();
        }

        /// <summary>
        /// 获取最近委托单信息
        /// </summary>
        /// <param name="openOnly">true表示只取得当前未完成的单，false表示所有的单</param>
        /// <param name="errorMsg">返回的错误消息</param>
        /// <returns></returns>
        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, out ErrorMsg errorMsg)
        {
            // Uses a default limit of 50 orders.
            return this.GetOrders(openOnly, tradePair, 50, out errorMsg);
        }

        /// <summary>
        /// 获取最近委托单信息
        /// </summary>
        /// <param name="tradePair"></param>
        /// <param name="maxCount"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, int maxCount, out ErrorMsg errorMsg)
        {
            NameValueCollection param = new NameValueCollection();
            // The symbol is the lower-cased pair string, the same form the market-data URLs use.
            param.Add("symbol", ConvertTradePairToString(tradePair).ToLower());

            JObject json = null;

            if (this.InvokeApi("get_orders", param, out json, out errorMsg))
            {
                /***
                 * 接口响应数据：
                "orders":{
                         "id":"21167636130925081043",
                         "type":"bid",
                         "rate":303,
                         "date":1414224558.1856,
                         "vol":0.01
                         }
                		 
                 * 标准数据：
                 * JSON响应格式：
                [
                    {
                        "uid":"21167636130925081043",     
                        "time":1416912798,  // UNIX timestamp
                        "symbol":"btc_cny",
                        "side":"limit_buy",
                        "deal_price":11.22, // 已成交价格 
                        "amount":17.7091737729,   // 数量
                        "deal_amount":0, // 已成交量 
                        "deal_money": 0, // Completed amount  
                        "fee":0, // 手续费
                        "status":"open"   //当前状态 
                    },
                    ...
                ]
                 ***/
                Func<JToken, MarketOrder> convertOrder = (order) => new MarketOrder
                {
                    TradePair = tradePair,
                    OrderId = (string)order["id"],
                    Type = (string)order["type"],
                    AmountOriginal = (double)order["vol"],
                    Amount = (double)order["vol"],
                    Price = (double)order["rate"],
                    DealPrice = (double)order["rate"],
                    Date = DateTime.Parse("1970-1-1").AddSeconds((double)order["date"]),
                    Status = "open"   // api未返回任何此类数据
                };

                // Orders are mapped in response order and cut to maxCount after mapping. Each gets
                // Status "open"; AmountOriginal and Amount both take vol, and Price and DealPrice
                // both take rate.
                return json["orders"].Children().Select(convertOrder).Take(maxCount).ToList();
            }

            return null;
        }

        private bool Trade(string tradeType, MarketOrder order, out ErrorMsg errorMsg)
        {
            NameValueCollection param = new NameValueCollection();
            param.Add("symbol", ConvertTradePairToString(order.TradePair).ToLower());
            param.Add("type", tradeType);
            // Invariant culture keeps a dot as the decimal separator whatever the machine locale.
            // The volume sent is AmountOriginal, not the remaining Amount.
            param.Add("rate", order.Price.ToString(System.Globalization.CultureInfo.InvariantCulture));
            param.Add("vol", order.AmountOriginal.ToString(System.Globalization.CultureInfo.InvariantCulture));
            //order_id: 订单ID
            //error: 错误信息,当错误信息为空表示下单成功

            JObject json = null;
            if (this.InvokeApi("trade", param, out json, out errorMsg))
            {
                // A true result flag is required beyond InvokeApi's check, because CheckErrorMsg
                // accepts result false.
                if ((bool)json["result"])
                {
                    var limitOrders = json["trade_info"]["limit_orders"];
                    var tradedOrders = json["trade_info"]["traded_orders"];

                    // 如果没有委托单，表示订单已经成交。
                    if (limitOrders != null && limitOrders.Children().Count() > 0)
                    {
                        // Only the first resting limit order is used: its id becomes OrderId and
                        // its vol the remaining Amount. A vol of 0.3 leaves the order open; a vol
                        // of 0 marks it closed.
                        var limitOrder = limitOrders.Children().First();

                        order.OrderId = limitOrder["id"].ToString();
                        order.Amount = (double)limitOrder["vol"];
                        if (order.Amount > 0)
                        {
                            order.Status = "open";
                        }
                        else
                        {
                            order.Status = "closed";
                        }
                    }
                    else
                    {
                        // Amount is set to 0 to record that nothing remains unfilled.
                        order.Status = "closed";
                        order.Amount = 0;
                    }

                    return true;
                }
            }

            // A false result returns false with errorMsg null, since CheckErrorMsg reports only a
            // missing result.
            return false;
        }

        public bool BuyOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            // Both sides share Trade and differ only in the type parameter, "buy" or "sell".
            return this.Trade("buy", order, out errorMsg);
        }

        public bool SellOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            return this.Trade("sell", order, out errorMsg);
        }

        /// <summary>
        /// 取消委托单
        /// </summary>
        /// <param name="order">要取消的单</param>
        /// <param name="errorMsg">返回的错误消息</param>
        /// <returns></returns>
        public bool CancelOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            NameValueCollection param = new NameValueCollection();
            param.Add("symbol", ConvertTradePairToString(order.TradePair).ToLower());
            // The exchange identifies the order by symbol plus the OrderId set earlier by Trade or
            // GetOrders.
            param.Add("id", order.OrderId);

            JObject json = null;
            if (this.InvokeApi("cancel_order", param, out json, out errorMsg))
            {
                if (errorMsg == null)
                {
                    if ((bool)json["result"])
                    {
                        // Status changes only when result is true; a false result returns false
                        // with errorMsg null.
                        order.Status = "cancelled";
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 检查返回的JSON，取得错误消息
        /// </summary>
        /// <param name="method"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        private ErrorMsg CheckErrorMsg(string method, JObject json)
        {
            ErrorMsg error = null;

            /***
             * {“error":{"code":"4009", "msg":"Invalid parameter: count"}}
             * error.code 24文字以内的英数字文字列
            error.msg 任意文字列
             ***/
            if (json["error"] != null)
            {
                // An error object takes priority over any other content. Its msg and code are
                // copied verbatim, so the code stays a string such as "4009".
                error = new ErrorMsg
                {
                    MarketCode = this.Market.MarketCode,
                    Message = (string)json["error"]["msg"],
                    Code = (string)json["error"]["code"],
                    Method = method
                };

                return error;
            }

            // With no error object, a missing result becomes a data-format error carrying the
            // whole JSON text. A present result, even false, returns null.
            if (json["result"] == null)
            {
                error = ErrorMsg.NewServerDataFormatError(this.Market.MarketCode, method, "", json.ToString());
            }

            return error;
        }

        #endregion
    }
}
