/*
 * Connects the trading engine to one exchange's HTTP API. Public market data (tickers, depth,
 * recent trades) is fetched by plain GET from the data host and parsed with Json.NET. Account,
 * order-list, place and cancel calls go through InvokeAPI, which signs each POST with HMACSHA512
 * and judges success by the response's result field. Pairs are turned to and from the exchange's
 * lowercase pair strings through the base-class conversions. The hard-coded SupportedTradePairs
 * list also decides whether a listed open order is an ask or a bid. Login makes no request; each
 * private call carries its own key, signature and nonce.
 */
using BrivaNex.MarketEngines.Model;
using BrivaNex.Utility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Cryptography;


namespace BrivaNex.MarketEngines.MarketAgent.Bter
{
    /// <summary>
    /// Market and MarketAccount, which the methods below read for error codes and request keys,
    /// come from the base class and are filled through the constructor.
    /// </summary>
    public class BterMarketAPI : MarketAPIBase, IMarketAPI
    {
        #region IMarketAPI

        /// <summary>
        /// Supplies "_" as the separator for this market's pair strings.
        /// </summary>
        protected override string TradePairSplitStr
        {
            get { return "_"; }
        }
        public BterMarketAPI(Market market, MarketAccount marketAccount, MarketSetting marketSetting) : base(market, marketAccount, marketSetting) { }

        /// <summary>
        /// Starts empty and is filled on first read of SupportedTradePairs. The same list instance
        /// is handed out on every read, so callers share it.
        /// </summary>
        private IList<TradePair> supportedTradePairs = new List<TradePair>();

        public IList<TradePair> SupportedTradePairs
        {
            get
            {
                // The list is built only while it is empty, so the pairs are added once per
                // instance. Later reads return the cached list unchanged.
                if (this.supportedTradePairs.Count == 0)
                {
                    //cny的支持
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.BTC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.LTC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.BQC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.BTB, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.BTQ, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.CENT, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.CMC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.CNC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.DGC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.DOGE, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.DTC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.DVC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.EXC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.FTC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.FRC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.IFC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.MAX, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.MEC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.MINT, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.MMC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.NET, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.NMC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.NXT, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.PPC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.PTS, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.QRK, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.RED, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.SRC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.TAG, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.TIPS, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.TIX, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.VTC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.WDC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.XCP, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.XPM, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.YAC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.ZCC, CurrencyType.CNY));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.ZET, CurrencyType.CNY));

                    //btc的支持
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.LTC, CurrencyType.BTC));
                    // Order matters only for reading. Membership is what GetOrders checks: a pair
                    // listed here as first/second is treated as the legal direction, and its
                    // reverse is not.
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.AC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.AUR, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.BC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.BQC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.BTB, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.BUK, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.C2, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.CDC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.COMM, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.CMC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.CNC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.DGC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.DOGE, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.DRK, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.DTC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.EXC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.FLT, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.FRC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.FTC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.KDC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.MAX, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.MEC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.MINT, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.MMC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.NEC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.NMC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.NXT, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.PPC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.PRT, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.PTS, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.QRK, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.SRC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.TAG, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.YAC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.VTC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.WDC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.XCP, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.XPM, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.ZCC, CurrencyType.BTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.ZET, CurrencyType.BTC));


                    //LTC的支持
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.CENT, CurrencyType.LTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.DVC, CurrencyType.LTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.IFC, CurrencyType.LTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.NET, CurrencyType.LTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.RED, CurrencyType.LTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.TIPS, CurrencyType.LTC));
                    this.supportedTradePairs.Add(new TradePair(CurrencyType.TIX, CurrencyType.LTC));
                }
                return this.supportedTradePairs;
            }
        }

        /// <summary>
        /// Tells callers that GetAllTickers works here, so all tickers can be fetched in one
        /// request instead of one per pair.
        /// </summary>
        public bool CanGetAllTickers
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// No request is sent. A fresh session is marked logged in with the current time, because
        /// every private call is signed on its own in InvokeAPI.
        /// </summary>
        public bool Login(ref MarketSession marketSession, out ErrorMsg errorMsg)
        {
            marketSession = new MarketSession();
            marketSession.LastUpdatedDate = DateTime.Now;
            marketSession.LoginFlag = true;
            errorMsg = null;
            return true;
        }

        /// <summary>
        /// 调用指定的API
        /// </summary>
        /// <param name="method"></param>
        /// <param name="parameters"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        private bool InvokeAPI(string method, NameValueCollection parameters, out JObject json, out ErrorMsg errorMsg)
        {
            // Starts as null so callers can read errorMsg as "no error" whenever true is returned.
            errorMsg = null;

            // Private methods with no extra arguments pass null. They still need a collection to
            // carry the nonce.
            if (parameters == null)
            {
                parameters = new NameValueCollection();
            }
            // Ticks since the Unix epoch, in 100-nanosecond units. For example, one second after
            // 1970-01-01 UTC gives 10,000,000. Each later call yields a larger value.
            long nonce = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks;
            // The nonce is added to the caller's own collection when one was passed, so it is also
            // part of the string that gets signed.
            parameters.Add("nonce", nonce.ToString());
            string query = BuildQueryString(parameters);
            // The signature is taken over exactly the string sent as the POST body. Any change to
            // the body after this line would no longer match the SIGN header.
            string sign = GetHMACHash("HMACSHA512", this.MarketAccount.DeSecretKey, query);
            // The method name is appended to the private API path, for example "getfunds" or
            // "placeorder".
            HttpItem http = new HttpItem() { URL = "https://bter.com/api/1/private/" + method, Method = "POST", Postdata = query, ContentType = "application/x-www-form-urlencoded" };
            http.Header["KEY"] = this.MarketAccount.DeAccessKey;
            http.Header["SIGN"] = sign;
            HttpHelper httpHelper = new HttpHelper();
            HttpResult result = httpHelper.GetHtml(http);
            // Some responses are a bare JSON array. Wrapping one as {result:[...]} gives it a
            // result property of array type, which the check below treats as success.
            if (result.Html.StartsWith("["))
            {
                //这里是用户历史记录返回本文转成json，{***}
                json = JObject.Parse("{result:" + result.Html + "}");
            }
            else
            {
                json = JObject.Parse(result.Html);
            }
            // Success is either an array result (the wrapped case) or a result that casts to true.
            // A missing result, or one that is false, falls through to the error branch.
            if (json["result"] != null && (json["result"].Type == JTokenType.Array || (bool)json["result"] == true))
            {
                return true;
            }
            else
            {
                // The message is taken from msg, else from message, else left empty. The raw body
                // is kept in ReceivedData so the failure can be inspected.
                errorMsg = new ErrorMsg() { Code = ErrorMsg.ServerUnKonwErrorCode, Message = json["msg"] != null ? json["msg"].ToString() : json["message"] != null ? json["message"].ToString() : "", MarketCode = this.Market.MarketCode, Method = method, ReceivedData = result.Html };
                return false;
            }
        }

        /// <summary>
        /// 获取指定行情的Url
        /// </summary>
        /// <param name="hqType">行情类型（ticker，depth，trade）</param>
        /// <param name="tradePair"></param>
        /// <returns>返回指定url</returns>
        private string GetHQUrl(string hqType, TradePair tradePair)
        {
            // For example, hqType "depth" and a pair whose string form is BTC_CNY give the path
            // depth/btc_cny on the data host.
            return string.Format("https://data.bter.com/api/1/{0}/{1}", hqType, ConvertTradePairToString(tradePair).ToLower());
        }

        public IList<MarketTicker> GetAllTickers(out ErrorMsg errorMsg)
        {
            errorMsg = null;

            // One GET returns every market as an object keyed by pair string, so no signing or
            // nonce is needed.
            string result = WebPageGetter.GetWebPage("https://data.bter.com/api/1/tickers", "get");
            JObject json = JObject.Parse(result);
            IDictionary<String, JToken> allTickers = json;
            IList<MarketTicker> allTickerList = new List<MarketTicker>();
            // Each property is one market: its name is the pair string and its value is that
            // market's ticker object.
            foreach (var item in allTickers)
            {
                string tradePairStr = item.Key;
                // Pair strings that the base conversion cannot map come back null. Those markets
                // are skipped rather than reported as errors.
                TradePair tradePair = ConvertStringToTradePair(tradePairStr);
                if (tradePair != null)
                {
                    var ticker = GetTickerFromJ(item.Value, tradePair);
                    ticker.TradePair = tradePair;
                    allTickerList.Add(ticker);
                }
            }

            return allTickerList;
        }

        public MarketTicker GetTicker(TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            MarketTicker ticker = null;
            string result = WebPageGetter.GetWebPage(GetHQUrl("ticker", tradePair), "get");
            JObject json = JObject.Parse(result);
            // Only the presence of result is checked here, not its value. The ticker fields are
            // read straight from the top level of the response.
            if (json["result"] != null)
            {
                ticker = GetTickerFromJ(json, tradePair);
                ticker.TradePair = tradePair;
                return ticker;
            }
            else
            {
                errorMsg = ErrorMsg.NewClientUnKnowError(this.Market.MarketCode, "GetTicker", "未获取到市场深度数据", "");
                return null;
            }

        }
        /// <summary>
        /// The same parser serves both the single-ticker response and each entry of the all-tickers
        /// object. Each field is cast directly to double.
        /// </summary>
        private MarketTicker GetTickerFromJ(JToken tickerToken, TradePair tradePair)
        {
            // Volume is read from a key built from the pair's first currency. For a first currency
            // whose string form is BTC, the key is vol_btc, so the volume is counted in that
            // currency.
            MarketTicker ticker = new MarketTicker()
            {
                High = (double)tickerToken["high"],
                Low = (double)tickerToken["low"],
                Volume = (double)tickerToken["vol_" + tradePair.FirstCurrency.ToString().ToLower()],
                Last = (double)tickerToken["last"],
                LastUpdatedDate = DateTime.Now,
                Buy = (double)tickerToken["buy"],
                Sell = (double)tickerToken["sell"]
            };
            return ticker;
        }

        public MarketDepth GetMarketDepth(TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            string reqUrl = GetHQUrl("depth", tradePair);
            string result = WebPageGetter.GetWebPage(reqUrl, "get");
            JObject json = JObject.Parse(result);
            //判断请求是否成功
            if ((bool)json["result"] == true)
            {
                // Each depth level arrives as a two-element array of [price, amount], read by
                // position.
                MarketDepth depth = new MarketDepth();
                var rawBids = json["bids"];
                var rawAsks = json["asks"];

                // Bids are kept in the order the response lists them.
                depth.Bids = rawBids.Children().Select(bid => new MarketDepthUnit
                {
                    Price = (double)bid.Children().ElementAt(0),
                    Amount = (double)bid.Children().ElementAt(1)
                }).ToList();
                // Asks are stored in the reverse of the order the response lists them. Code
                // reading Asks by index depends on this flip.
                depth.Asks = rawAsks.Children().Reverse().Select(ask => new MarketDepthUnit
                {
                    Price = (double)ask.Children().ElementAt(0),
                    Amount = (double)ask.Children().ElementAt(1)
                }).ToList();
                depth.LastUpdatedDate = DateTime.Now;
                depth.TradePair = tradePair;
                return depth;
            }
            else
            {
                errorMsg = ErrorMsg.NewClientUnKnowError(this.Market.MarketCode, "GetMarketDepth", "未获取到市场深度数据", "");
                return null;
            }
        }

        public MarketTrade GetMarketTrade(TradePair tradePair, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            string reqUrl = GetHQUrl("trade", tradePair);
            string result = WebPageGetter.GetWebPage(reqUrl, "get");
            JObject json = JObject.Parse(result);
            //判断请求是否成功
            if ((bool)json["result"] == true)
            {
                // Each trade becomes one unit, and all of them share one LastUpdatedDate taken
                // after parsing.
                MarketTrade marketTrade = new MarketTrade
                {
                    TradeList = json["data"].Children().Select(tradeUnit => new MarketTradeUnit
                    {
                        Price = (double)tradeUnit["price"],
                        Amount = (double)tradeUnit["amount"],
                        Date = new DateTime(1970, 1, 1).AddSeconds((long)tradeUnit["date"]),
                        Type = tradeUnit["type"].ToString() == "sell" ? MarketTradeUnit.MarketTradeUnitType.Sell : MarketTradeUnit.MarketTradeUnitType.Buy
                    }).ToList(),
                    TradePair = tradePair,
                    LastUpdatedDate = DateTime.Now
                };
                return marketTrade;
            }
            else
            {
                errorMsg = ErrorMsg.NewClientUnKnowError(this.Market.MarketCode, "GetMarketDepth", "未获取到市场深度数据", "");
                return null;
            }
        }

        public AccountInfo GetAccountInfo(out ErrorMsg errorMsg)
        {
            errorMsg = null;
            JObject json = null;
            // getfunds needs no parameters beyond the nonce that InvokeAPI adds. On failure,
            // errorMsg is already set by InvokeAPI.
            if (InvokeAPI("getfunds", null, out json, out errorMsg))
            {
                JToken available_funds = json["available_funds"];
                JToken locked_funds = json["locked_funds"];
                AccountInfo accInfo = new AccountInfo() { Profile = new Profile(), LastUpdatedDate = DateTime.Now };

                // The flag 0 writes free balances and 1 writes frozen ones. Both go into the same
                // AccountInfo, so a currency can carry both amounts.
                GetFinanceDataFromJ(available_funds, accInfo, 0);
                GetFinanceDataFromJ(locked_funds, accInfo, 1);


                return accInfo;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// amountType 0 means free; any other value means frozen. A missing section (a null token)
        /// simply leaves those balances unset.
        /// </summary>
        private void GetFinanceDataFromJ(JToken financeToken, AccountInfo accInfo, int amountType)
        {
            if (financeToken == null)
            {
                return;
            }
            IDictionary<string, JToken> finance = financeToken as IDictionary<string, JToken>;
            foreach (KeyValuePair<string, JToken> currencyAmount in finance)
            {
                string currencyTypeStr = currencyAmount.Key;
                // The currency key is looked up exactly as the response spells it, with no change
                // of case.
                CurrencyType currency = CurrencyType.CurrencyTypeList[currencyTypeStr];
                if (amountType == 0)
                {
                    accInfo.SetFreeAmount(currency, (double)currencyAmount.Value);
                }
                else
                {
                    accInfo.SetFrozenAmount(currency, (double)currencyAmount.Value);
                }
            }
        }

        /// <summary>
        /// Maps the single-order response. "sell" becomes ask and anything else becomes bid. The
        /// original rate and amount are parsed from their string form, while the remaining amount
        /// is cast directly.
        /// </summary>
        private MarketOrder GetOrderFromJson(JToken token)
        {
            MarketOrder order = new MarketOrder()
            {
                OrderId = token["id"].ToString(),
                Type = token["type"].ToString() == "sell" ? "ask" : "bid",
                Price = Double.Parse(token["initial_rate"].ToString()),
                AmountOriginal = Double.Parse(token["initial_amount"].ToString()),
                Amount = (double)token["amount"],
                Status = ConvertStatus(token["status"].ToString()),
                TradePair = ConvertStringToTradePair(token["pair"].ToString())
            };
            return order;
        }
        /// <summary>
        /// Bter 没有交易记录接口：不报错，返回 null
        /// </summary>
        public IList<BTCTransaction> GetBTCTransactions(string type, int limitCount, out ErrorMsg errorMsg)
        {
            errorMsg = null;
            return null;
        }

        /// <summary>
        /// Only order_id is sent. The order's pair is read back from the pair field of the response
        /// rather than taken from the argument.
        /// </summary>
        public MarketOrder GetOrder(TradePair tradePair, string orderId, out ErrorMsg errorMsg)
        {
            JObject json = null;
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("order_id", orderId);
            if (InvokeAPI("getorder", parameters, out json, out errorMsg))
            {
                return GetOrderFromJson(json["order"]);
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// The exchange lists orders as sell/buy currency amounts rather than pair, price and side.
        /// Each entry is turned back into a pair in the supported direction, with a side and a
        /// price.
        /// </summary>
        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, int maxCount, out ErrorMsg errorMsg)
        {
            JObject json = null;
            if (InvokeAPI("orderlist", null, out json, out errorMsg))
            {
                IList<MarketOrder> ordersList = new List<MarketOrder>();
                // Every entry from orderlist is taken as open; see the Status set below.
                var jToks = json["orders"].Children();
                foreach (var orderTok in jToks)
                {
                    MarketOrder order = new MarketOrder();
                    order.OrderId = orderTok["id"].ToString();
                    // Currency codes are upper-cased before lookup, for example "ltc" becomes LTC.
                    var sellCurrency = CurrencyType.CurrencyTypeList[orderTok["sell_type"].ToString().ToUpper()];
                    var buyCurrency = CurrencyType.CurrencyTypeList[orderTok["buy_type"].ToString().ToUpper()];
                    TradePair legalTradePair = new TradePair(sellCurrency, buyCurrency);
                    bool isAsk = false;
                    // If sell/buy is a supported pair, the order sells the first currency, so it
                    // is an ask priced as buy_amount / sell_amount. Example: sell LTC 2 for BTC
                    // 0.05 gives the pair LTC/BTC, amount 2 and price 0.025.
                    if (this.SupportedTradePairs.Contains(legalTradePair))
                    {
                        isAsk = true;
                        order.AmountOriginal = (double)orderTok["sell_amount"];
                        order.Price = (double)orderTok["buy_amount"] / (double)orderTok["sell_amount"];
                    }
                    else
                    {
                        isAsk = false;
                        // Otherwise the pair is flipped and the order is a bid. Example: sell BTC
                        // 0.05 for LTC 2 gives the pair LTC/BTC, amount 2 (buy_amount) and price
                        // 0.05 / 2 = 0.025.
                        legalTradePair = new TradePair(buyCurrency, sellCurrency);
                        order.AmountOriginal = (double)orderTok["buy_amount"];
                        order.Price = (double)orderTok["sell_amount"] / (double)orderTok["buy_amount"];
                    }
                    // The list response is not read for a time, so Date is left at
                    // DateTime.MinValue.
                    order.Date = DateTime.MinValue;
                    order.Type = isAsk == true ? "ask" : "bid";
                    order.Status = "open";
                    order.TradePair = legalTradePair;
                    // A null tradePair keeps orders of every pair. Otherwise only orders whose
                    // derived pair equals the argument are kept.
                    if (tradePair == null || tradePair.Equals(legalTradePair))
                    {
                        ordersList.Add(order);
                    }
                }
                // maxCount is applied after the pair filter, so it limits the matching orders, not
                // the raw list.
                return ordersList.Take(maxCount).ToList();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Convenience overload that caps the result at 50 orders.
        /// </summary>
        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, out ErrorMsg errorMsg)
        {
            return GetOrders(openOnly, tradePair, 50, out errorMsg);
        }

        /// <summary>
        /// 转换委托单的状态
        /// </summary>
        /// <param name="originalStatus">原来单的状态</param>
        /// <returns>转换后的委托单状态</returns>
        private string ConvertStatus(string originalStatus)
        {
            // Maps the exchange's status codes onto the engine's names. The code "1" becomes
            // "partly"; the other known values keep their names.
            switch (originalStatus)
            {
                case "1": return "partly";
                case "closed": return "closed";
                case "cancelled": return "cancelled";
                case "open": return "open";
            }
            // An unknown status is passed through unchanged rather than rejected.
            return originalStatus;
        }

        /// <summary>
        /// 挂单
        /// </summary>
        /// <param name="order"></param>
        /// <param name="tradeType"></param>
        /// <returns></returns>
        private bool Trade(MarketOrder order, string tradeType, out ErrorMsg errorMsg)
        {
            JObject json = null;
            errorMsg = null;
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("pair", ConvertTradePairToString(order.TradePair).ToLower());
            // tradeType arrives as "BUY" or "SELL" from BuyOrder and SellOrder. Upper-casing keeps
            // any other caller's casing consistent.
            parameters.Add("type", tradeType.ToUpper());
            // Invariant culture keeps the decimal point a dot, and the format allows at most 8
            // decimals with no exponent. Example: 0.000123456789 becomes "0.00012346" and 1.5
            // becomes "1.5".
            parameters.Add("rate", order.Price.ToString("0.########", System.Globalization.CultureInfo.InvariantCulture));
            parameters.Add("amount", order.AmountOriginal.ToString("0.########", System.Globalization.CultureInfo.InvariantCulture));

            if (InvokeAPI("placeorder", parameters, out json, out errorMsg))
            {
                // On success only Status is changed on the passed order. Price, amount and pair
                // stay as the caller set them.
                order.Status = "open";
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Both side wrappers share Trade; only the type string differs.
        /// </summary>
        public bool BuyOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            return Trade(order, "BUY", out errorMsg);
        }

        public bool SellOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            return Trade(order, "SELL", out errorMsg);
        }

        /// <summary>
        /// Cancelling needs only the order id. The pair on the order is not sent.
        /// </summary>
        public bool CancelOrder(MarketOrder order, out ErrorMsg errorMsg)
        {
            JObject json = null;
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("order_id", order.OrderId.ToString());
            if (InvokeAPI("cancelorder", parameters, out json, out errorMsg))
            {
                // Even when InvokeAPI reports success, the order counts as cancelled only if msg
                // reads "success", compared ignoring case. In that case false is returned with
                // errorMsg still null.
                if (json["msg"].ToString().ToLower() == "success")
                {
                    order.Status = "cancelled";
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
