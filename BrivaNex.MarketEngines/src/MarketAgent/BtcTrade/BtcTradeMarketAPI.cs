/*
 * Implements the market API for one exchange by scraping its web pages and JSON feeds over HTTP,
 * with every request item built by NewHttpItem(url, true). Login first reads the home page through
 * IniCookie and treats a logged-in marker as success. Otherwise it passes itself to the captcha
 * viewer as an IValidNumHandle, and GetValidPic and DoValid fetch the captcha image and post the
 * credentials. Ticker, depth and trade data come from per-coin .js JSON feeds, while balances and
 * orders are parsed from HTML with HtmlAgilityPack. Orders are placed and cancelled through ajax
 * endpoints that answer with JSON holding status and msg. GetOrder is built on the paged
 * GetOrders.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.ValidNum;
using BrivaNex.Utility;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;

namespace BrivaNex.MarketEngines.MarketAgent.BtcTrade
{
    public class BtcTradeMarketAPI : RequestBase, IMarketAPI, IValidNumHandle
    {
        private Market market;
        /// <summary>
        /// Filled by GetMarketTrade as a side effect of parsing the order feed, with high, low,
        /// volume, last price and time.
        /// </summary>
        private MarketTicker cachedTicker;
        public Market Market {
            get { return market; }
            set { market = value;}
        }
        private IList<TradePair> supportedTradePairs = new List<TradePair>();
        public IList<TradePair> SupportedTradePairs
        {
            get { 
                // Filled lazily on the first read with three pairs, all quoted in CNY; the same
                // list instance is returned every time, so a caller that changes it changes what
                // later reads see.
                if (supportedTradePairs.Count == 0)
                {
                    supportedTradePairs.Add(new TradePair(CurrencyType.BTC, CurrencyType.CNY));
                    supportedTradePairs.Add(new TradePair(CurrencyType.LTC, CurrencyType.CNY));
                    supportedTradePairs.Add(new TradePair(CurrencyType.YBC, CurrencyType.CNY));
                }
                return supportedTradePairs;
            }
        }

        /// <summary>
        /// Empty because feed and trade codes are built from the first currency alone, as in
        /// GetHQUrl and Trade.
        /// </summary>
        protected string TradePairSplitStr
        {
            get { return ""; }
        }

        /// <summary>
        /// False because GetAllTickers returns null; tickers must be fetched per pair through
        /// GetTicker.
        /// </summary>
        public bool CanGetAllTickers
        {
            get { return false; }
        }

        public MarketAccount MarketAccount { get; set; }

        public MarketSetting MarketSetting { get; set; }

        /// <summary>
        /// With the fixed seed 1, the captcha query values follow the same sequence in each
        /// process.
        /// </summary>
        private Random random = new Random(1);
        private IValidNumViewer validNumViewer;

        private IList<CurrencyType> allCurrency;

/// <summary>
/// The market and the site root go to RequestBase; the viewer is kept for the captcha step in
/// LoginByWebRequest.
/// </summary>
public BtcTradeMarketAPI(Model.Market market, MarketAccount marketAccount, MarketSetting marketSetting, IValidNumViewer validNumViewer)
	: base(market, "http://www.btctrade.com")
{
	SetMarketContext(market, marketAccount, marketSetting);
	this.validNumViewer = validNumViewer;
}

public void SetMarketContext(Model.Market market, MarketAccount marketAccount, MarketSetting marketSetting)
{
	Market = market;
	MarketAccount = marketAccount;
	MarketSetting = marketSetting;
}

		#region IValidNumHandle 成员

		/// <summary>
		/// Part of IValidNumHandle, the handle LoginByWebRequest hands to the viewer. The random t
		/// value, from 100000 to 999999, changes the URL on each call. Setting Encoding to null and
		/// ResultType to Byte keeps the reply as raw bytes in ResultByte rather than decoded text.
		/// </summary>
		public Image GetValidPic()
		{

			HttpHelper helper = new HttpHelper();
			HttpItem Item = NewHttpItem(string.Format("http://www.btctrade.com/index/captcha?t={0}", random.Next(100000, 999999)),true);
			Item.Accept = "image/webp,*/*;q=0.8";
			Item.Encoding = null;
			Item.ResultType = ResultType.Byte;
			HttpResult result = helper.GetHtml(Item);

			return byteArrayToImage(result.ResultByte);
		}

		/// <summary>
		/// The stream is left open because System.Drawing needs the source stream to stay alive for
		/// as long as an image made by Image.FromStream is used.
		/// </summary>
		private Image byteArrayToImage(byte[] Bytes)
		{
			MemoryStream ms = new MemoryStream(Bytes);
			return Image.FromStream(ms);
		}

		/// <summary>
		/// Null user name, password or captcha become empty strings, and each is URL-escaped before
		/// the form is posted with an empty hotp field. A reply holding a self.location redirect
		/// script counts as success. Three known error texts are copied into msg, and any other
		/// reply returns false with msg still null.
		/// </summary>
		public bool DoValid(string validNum, out string msg)
		{
			msg = null;
			string url = "https://www.btctrade.com/user/login/";
			HttpHelper helper = new HttpHelper();
			HttpItem Item = NewHttpItem(url,true);
			Item.Method = "POST";
			Item.PostDataType = PostDataType.String;
			Item.Postdata = string.Format("email={0}&pwd={1}&hotp=&captcha={2}", Uri.EscapeDataString(MarketAccount.DeUserName ?? ""), Uri.EscapeDataString(MarketAccount.DePwd ?? ""), Uri.EscapeDataString(validNum ?? ""));
			HttpResult result = helper.GetHtml(Item);
			string html = result.Html;
			if (html.Contains("self.location"))
			{
				return true;
			}
			if (html.Contains("验证码错误"))
			{
				msg = "验证码错误";
				return false;
			}
			if (html.Contains("密码错误"))
			{
				msg = "密码错误";
				return false;
			}
			if (html.Contains("账号不存在"))
			{
				msg = "账号不存在";
				return false;
			}
			return false;
		}
		#endregion

		public bool Login(ref MarketSession marketSession, out ErrorMsg errorMsg)
		{
			return LoginByWebRequest(ref marketSession, out errorMsg);
		}

		/// <summary>
		/// Every path replaces marketSession with a new session stamped with the current time. If
		/// the home page already shows the asset-information marker, the existing cookies are still
		/// logged in and no captcha is asked for. On failure, the viewer's msg becomes the error
		/// text.
		/// </summary>
		private bool LoginByWebRequest(ref MarketSession marketSession, out ErrorMsg errorMsg)
		{
			errorMsg = null;
			string html = IniCookie("http://www.btctrade.com/");
			if (html.Contains("您的资产信息"))
			{
				marketSession = new MarketSession { LastUpdatedDate = DateTime.Now, LoginFlag = true };
				return true;
			}

			string msg = "";
			bool valid = validNumViewer.ShowValidWinAndDoValid(this, out msg);
			if (valid)
			{
				marketSession = new MarketSession { LastUpdatedDate = DateTime.Now, LoginFlag = true };
				return true;
			}
			marketSession = new MarketSession { LastUpdatedDate = DateTime.Now, LoginFlag = false };
			errorMsg = ErrorMsg.NewClientUnKnowError(market.MarketCode, "Login", msg, "");
			return false;
		}

		/// <summary>
		/// Always null with no error, which matches CanGetAllTickers being false.
		/// </summary>
		public IList<MarketTicker> GetAllTickers(out ErrorMsg errorMsg)
		{
			errorMsg = null;
			return null;
		}

		private string GetHQUrl(string type, TradePair tradePair)
		{
			return string.Format("http://www.btctrade.com/{0}_{1}.js", tradePair.FirstCurrency.ToString().ToLower(), type);
		}

		/// <summary>
		/// Makes two downloads. The order feed supplies max, min, sum and the last price, taken
		/// from the first entry of "d". The sum feed supplies the bid and ask, taken from the first
		/// entries of "buy" and "sale". Parse failures are logged and return null, with the order
		/// JSON kept in the error.
		/// </summary>
		public MarketTicker GetTicker(TradePair tradePair, out ErrorMsg errorMsg)
		{
			errorMsg = null;
			string orderJson = WebPageGetter.GetWebPage(GetHQUrl("order", tradePair), "get", false);
			string sumJson = WebPageGetter.GetWebPage(GetHQUrl("sum", tradePair), "get", false);
			try
			{
				JObject orderObj = JObject.Parse(orderJson);
				JObject sumObj = JObject.Parse(sumJson);
				// Only these three keys are checked; if max, min or sum is missing, the double
				// cast throws and the catch below handles it.
				if (orderObj["d"] != null && sumObj["sale"] != null && sumObj["buy"] != null)
				{
					MarketTicker ticker = new MarketTicker
					{
						High = (double)orderObj["max"],
						Low = (double)orderObj["min"],
						Volume = (double)orderObj["sum"],
						Last = (double)orderObj["d"].Children().First()["p"],
						Buy = (double)sumObj["buy"].Children().First()["p"],
						Sell = (double)sumObj["sale"].Children().First()["p"],
						LastUpdatedDate = DateTime.Now,
						TradePair = tradePair
					};
					return ticker;
				}
				errorMsg = ErrorMsg.NewClientUnKnowError(market.MarketCode, "GetMarketTrade", "未获取到市场历史交易数据", "");
				return null;
			}
			catch (Exception ex)
			{
				BrivaNexLogger.Error(ex.Message + "\r\n" + ex.StackTrace);
				errorMsg = ErrorMsg.NewClientDataParseError(market.MarketCode, "getMarketTrade", "", orderJson);
				return null;
			}
		}

		/// <summary>
		/// Reads only the sum feed: every "buy" entry becomes a bid and every "sale" entry an ask,
		/// each with p as the price and n as the amount, kept in feed order.
		/// </summary>
		public MarketDepth GetMarketDepth(TradePair tradePair, out ErrorMsg errorMsg)
		{
			errorMsg = null;
			try
			{
				string json = WebPageGetter.GetWebPage(GetHQUrl("sum", tradePair), "get", false);
				JObject obj = JObject.Parse(json);
				if (obj["sale"] != null && obj["buy"] != null)
				{
					return new MarketDepth
					{
						Bids = obj["buy"].Children().Select(bid => new MarketDepthUnit { Price = (double)bid["p"], Amount = (double)bid["n"] }).ToList(),
						Asks = obj["sale"].Children().Select(ask => new MarketDepthUnit { Price = (double)ask["p"], Amount = (double)ask["n"] }).ToList(),
						LastUpdatedDate = DateTime.Now,
						TradePair = tradePair
					};
				}
				errorMsg = ErrorMsg.NewClientUnKnowError(market.MarketCode, "GetMarketDepth", "未获取到市场深度数据", "");
				return null;
			}
			catch (Exception ex)
			{
				BrivaNexLogger.Error(ex.Message + "\r\n" + ex.StackTrace);
				errorMsg = ErrorMsg.NewClientDataParseError(market.MarketCode, "getMarketDepth", ex.Message, "");
				return null;
			}
		}

		/// <summary>
		/// Each feed entry carries only a time of day in "t", so its date is built from today's
		/// date. Inserting each item at index 0 reverses the feed order, so the list ends oldest
		/// first. When the new head is later than the entry after it, the head has crossed midnight
		/// and is moved back one day.
		/// </summary>
		public MarketTrade GetMarketTrade(TradePair tradePair, out ErrorMsg errorMsg)
		{
			errorMsg = null;
			string json = WebPageGetter.GetWebPage(GetHQUrl("order", tradePair), "get", false);
			MarketTrade marketTrade = new MarketTrade();
			marketTrade.TradeList = new List<MarketTradeUnit>();
			try
			{
				JObject obj = JObject.Parse(json);
				if (obj["d"] != null)
				{
					cachedTicker = new MarketTicker
					{
						High = (double)obj["max"],
						Low = (double)obj["min"],
						Volume = (double)obj["sum"]
					};
					foreach (JToken item in obj["d"].Children())
					{
						MarketTradeUnit unit = new MarketTradeUnit();
						unit.Amount = (double)item["n"];
						unit.Price = (double)item["p"];
						unit.Type = (string)item["s"];
						// For example, with a feed of 00:05 then 23:58, the list becomes [23:58
						// today, 00:05 today]; 23:58 is later than 00:05, so it becomes 23:58
						// yesterday.
						unit.Date = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd") + " " + item["t"].ToString());
						marketTrade.TradeList.Insert(0, unit);
						if (marketTrade.TradeList.Count > 1 && marketTrade.TradeList[0].Date > marketTrade.TradeList[1].Date)
						{
							marketTrade.TradeList[0].Date = marketTrade.TradeList[0].Date.AddDays(-1d);
						}
					}
					// The last list item is the first feed entry, which is the same price
					// GetTicker uses as Last; an empty "d" makes Last() throw, and the catch
					// handles it.
					cachedTicker.Last = marketTrade.TradeList.Last().Price;
					cachedTicker.LastUpdatedDate = DateTime.Now;
					marketTrade.LastUpdatedDate = DateTime.Now;
					return marketTrade;
				}
				errorMsg = ErrorMsg.NewClientUnKnowError(market.MarketCode, "GetMarketTrade", "未获取到市场历史交易数据", "");
				return null;
			}
			catch (Exception ex)
			{
				BrivaNexLogger.Error(ex.Message + "\r\n" + ex.StackTrace);
				errorMsg = ErrorMsg.NewClientDataParseError(market.MarketCode, "getMarketTrade", "", json);
				return null;
			}
		}

		/// <summary>
		/// Collects the distinct currencies of SupportedTradePairs in the order first seen (BTC,
		/// CNY, LTC, YBC) and caches them after the first read.
		/// </summary>
		private IList<CurrencyType> AllCurrency
		{
			get
			{
				if (allCurrency == null)
				{
					allCurrency = new List<CurrencyType>();
					foreach (TradePair tradePair in SupportedTradePairs)
					{
						if (!allCurrency.Contains(tradePair.FirstCurrency))
						{
							allCurrency.Add(tradePair.FirstCurrency);
						}
						if (!allCurrency.Contains(tradePair.SecondCurrency))
						{
							allCurrency.Add(tradePair.SecondCurrency);
						}
					}
				}
				return allCurrency;
			}
		}

		/// <summary>
		/// The asset-information marker shows the session is logged in; without it, the page HTML
		/// is returned inside a format error. For each currency, the i elements under
		/// div.quick_login whose class is the lowercased code ("rmb" for CNY) are read: the first
		/// gives the free amount and the second the frozen amount. No exceptions are caught here.
		/// </summary>
		public AccountInfo GetAccountInfo(out ErrorMsg errorMsg)
		{
			errorMsg = null;
			string url = "https://www.btctrade.com/";
			HttpHelper helper = new HttpHelper();
			HttpItem Item = NewHttpItem(url, true);
			HttpResult result = helper.GetHtml(Item);
			string html = result.Html;
			if (html.Contains("您的资产信息"))
			{
				HtmlDocument doc = new HtmlDocument();
				doc.LoadHtml(html);
				AccountInfo accountInfo = new AccountInfo { Profile = new Profile() };
				HtmlNode container = doc.DocumentNode.SelectSingleNode("//div[@class='quick_login']");
				HtmlNodeCollection amountNodes;
				foreach (CurrencyType currency in AllCurrency)
				{
					amountNodes = container.SelectNodes(string.Format(".//i[@class='{0}']", currency == CurrencyType.CNY ? "rmb" : currency.ToString().ToLower()));
					accountInfo.SetFreeAmount(currency, double.Parse(amountNodes[0].InnerText));
					accountInfo.SetFrozenAmount(currency, double.Parse(amountNodes[1].InnerText));
				}
				accountInfo.LastUpdatedDate = DateTime.Now;
				return accountInfo;
			}
			errorMsg = ErrorMsg.NewServerDataFormatError(market.MarketCode, "getAccountInfo", "未找到账号标志信息", html);
			return null;
		}

		/// <summary>
		/// BtcTrade 没有交易记录接口：不报错，返回 null
		/// </summary>
		public IList<BTCTransaction> GetBTCTransactions(string type, int limitCount, out ErrorMsg errorMsg)
		{
			errorMsg = null;
			return null;
		}

		/// <summary>
		/// Searches all orders, not only open ones, within the default limit of 50; it returns null
		/// when no order id matches, and passes GetOrders' error through.
		/// </summary>
		public MarketOrder GetOrder(TradePair tradePair, string orderId, out ErrorMsg errorMsg)
		{
			IList<MarketOrder> orders = GetOrders(false, tradePair, out errorMsg);
			if (orders == null || orders.Count == 0)
			{
				return null;
			}
			return orders.Where(order => order.OrderId == orderId).FirstOrDefault();
		}

		public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, out ErrorMsg errorMsg)
		{
			return GetOrders(openOnly, tradePair, 50, out errorMsg);
		}

		/// <summary>
		/// Uses status "now" when openOnly is set and "all" otherwise. The page count is read once,
		/// from the first page, as the largest &amp;p= number in its links; if there is none, it
		/// stays 0 and only page 1 is fetched. maxCount is checked after each page, so the result
		/// can exceed it by up to one page. A null tradePair keeps every pair, and the pair filter
		/// runs after paging.
		/// </summary>
		public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, int maxCount, out ErrorMsg errorMsg)
		{
			errorMsg = null;
			int pageCount = 0;
			int pageNo = 1;
			HttpHelper helper = new HttpHelper();
			IList<MarketOrder> orderList = new List<MarketOrder>();
			string urlFormat = "http://www.btctrade.com/user_exchange/trust/status/{0}?user_exchange/trust/status/{0}=&p={1}";
			try
			{
				do
				{
					string url = "";
					if (openOnly)
					{
						url = string.Format(urlFormat, "now", pageNo);
					}
					else
					{
						url = string.Format(urlFormat, "all", pageNo);
					}
					HttpItem Item = NewHttpItem(url, true);
					HttpResult result = helper.GetHtml(Item);
					string html = result.Html;
					// A page without the order-management heading ends the whole call with a
					// format error holding that page.
					if (html.Contains("委托管理"))
					{
						if (pageCount == 0)
						{
							// For example, if the first page links to &p=2 and &p=3, pageCount
							// becomes 3 and pages 1 to 3 are read unless 50 orders come first.
							Regex regex = new Regex("&p=(?<pn>\\d*)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
							MatchCollection matches = regex.Matches(html);
							foreach (Match match in matches)
							{
								int pn = 0;
								if (int.TryParse(match.Groups["pn"].Captures[0].Value, out pn) && pn > pageCount)
								{
									pageCount = pn;
								}
							}
						}
						HtmlDocument doc = new HtmlDocument();
						doc.LoadHtml(html);
						HtmlNode table = doc.DocumentNode.SelectSingleNode("//table[@class='table_list']");
						if (table != null)
						{
							GetOrderListFromHtmlContainer(orderList, table);
						}
					}
					else
					{
						errorMsg = ErrorMsg.NewServerDataFormatError(market.MarketCode, "getOrders", "", html);
						return null;
					}
					pageNo++;
				} while (pageNo <= pageCount && orderList.Count < maxCount);
				return orderList.Where(order => tradePair == null || tradePair.Equals(order.TradePair)).ToList();
			}
			catch (Exception ex)
			{
				BrivaNexLogger.Error(ex.Message + "\r\n" + ex.StackTrace);
				errorMsg = ErrorMsg.NewClientDataParseError(market.MarketCode, "getOrders", "", "");
				return null;
			}
		}

		/// <summary>
		/// A "norecord" marker or a missing tbody means the page adds nothing. The first row is
		/// removed as the header. Column 1 holds the date, 2 the coin name, 3 the side (the buy
		/// label maps to "bid" and anything else to "ask"), 4 the original amount, 5 the price with
		/// ￥ stripped (used for both Price and DealPrice), 7 the amount and 8 the status. The order
		/// id comes from a t_s_&lt;digits&gt; pattern in column 8's HTML and is left empty when
		/// that pattern is absent.
		/// </summary>
		private void GetOrderListFromHtmlContainer(IList<MarketOrder> orderList, HtmlNode table)
		{
			if (table.InnerHtml.Contains("norecord"))
			{
				return;
			}
			HtmlNodeCollection rows = table.SelectNodes("./tbody/tr");
			if (rows == null)
			{
				return;
			}
			rows.RemoveAt(0);
			foreach (HtmlNode row in rows)
			{
				string operateHtml = row.SelectSingleNode("./td[8]").OuterHtml;
				string orderId = "";
				Regex regex = new Regex("t_s_(?<id>\\d*)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				Match match = regex.Match(operateHtml);
				if (match.Success)
				{
					orderId = regex.Match(operateHtml).Groups["id"].Captures[0].ToString().Trim();
				}
				else
				{
					orderId = "";
				}
				orderList.Add(new MarketOrder
				{
					Date = DateTime.Parse(row.SelectSingleNode("./td[1]").InnerText.Trim()),
					TradePair = ConTradePairForOrder(row.SelectSingleNode("./td[2]").InnerText.Trim()),
					Type = row.SelectSingleNode("./td[3]").InnerText.Trim() == "买入" ? "bid" : "ask",
					Price = double.Parse(row.SelectSingleNode("./td[5]").InnerText.Trim().Replace("￥", "")),
					DealPrice = double.Parse(row.SelectSingleNode("./td[5]").InnerText.Trim().Replace("￥", "")),
					AmountOriginal = double.Parse(row.SelectSingleNode("./td[4]").InnerText.Trim()),
					Amount = double.Parse(row.SelectSingleNode("./td[7]").InnerText.Trim()),
					Status = ConvertStatus(row.SelectSingleNode("./td[8]").InnerText.Trim()),
					OrderId = orderId
				});
			}
		}

		/// <summary>
		/// Maps the three coin names shown in the order table to CNY pairs; any other name gives
		/// null.
		/// </summary>
		private TradePair ConTradePairForOrder(string tradePairStr)
		{
			switch (tradePairStr)
			{
				case "比特币":
					return new TradePair(CurrencyType.BTC, CurrencyType.CNY);
				case "莱特币":
					return new TradePair(CurrencyType.LTC, CurrencyType.CNY);
				case "元宝币":
					return new TradePair(CurrencyType.YBC, CurrencyType.CNY);
			}
			return null;
		}

		/// <summary>
		/// Maps the four known status labels to closed, partly, cancelled and open; any other label
		/// is passed through unchanged.
		/// </summary>
		private string ConvertStatus(string originalStatus)
		{
			switch (originalStatus)
			{
				case "全部成交":
					return "closed";
				case "部分成交":
					return "partly";
				case "已撤销":
					return "cancelled";
				case "未成交":
					return "open";
			}
			return originalStatus;
		}

		/// <summary>
		/// Price and AmountOriginal are put into the form by string.Format, which uses the current
		/// culture's number format. A JSON reply with "status" is recognised, and success is
		/// decided by the success text inside msg rather than by the status value. On success the
		/// order only becomes "open"; no id is read from the reply. A reply that is not JSON makes
		/// JObject.Parse throw, and it is not caught here.
		/// </summary>
		private bool Trade(MarketOrder order, string tradeType, out ErrorMsg errorMsg)
		{
			errorMsg = null;
			string url = "https://www.btctrade.com/ajax/trustbtc/";
			HttpHelper helper = new HttpHelper();
			HttpItem Item = NewHttpItem(url, true);
			Item.Method = "POST";
			Item.PostDataType = PostDataType.String;
			Item.Postdata = string.Format("type={0}&coin={1}&price={2}&number={3}&pwdtrade={4}", tradeType, order.TradePair.FirstCurrency.ToString().ToLower(), order.Price, order.AmountOriginal, Uri.EscapeDataString(MarketAccount.DeTradePwd ?? ""));
			HttpResult result = helper.GetHtml(Item);
			JObject obj = JObject.Parse(result.Html);
			if (obj["status"] != null)
			{
				string msg = obj["msg"].ToString();
				if (msg.Contains("成功"))
				{
					order.Status = "open";
					return true;
				}
				errorMsg = ErrorMsg.NewServerUnKnowError(market.MarketCode, tradeType == "in" ? "buyOrder" : "sellOrder", msg, result.Html);
				return false;
			}
			errorMsg = ErrorMsg.NewServerUnKnowError(market.MarketCode, "BuyOrder", "返回数据无法识别，失败", result.Html);
			return false;
		}

		public bool BuyOrder(MarketOrder order, out ErrorMsg errorMsg)
		{
			// "in" is the buy type code that Trade posts.
			return Trade(order, "in", out errorMsg);
		}

		public bool SellOrder(MarketOrder order, out ErrorMsg errorMsg)
		{
			// "out" is the sell type code that Trade posts.
			return Trade(order, "out", out errorMsg);
		}

		/// <summary>
		/// Sends a GET request with the order id in the path and the order list page as Referer.
		/// The reply is read the same way as in Trade, and on success the order's status becomes
		/// "cancelled".
		/// </summary>
		public bool CancelOrder(MarketOrder order, out ErrorMsg errorMsg)
		{
			errorMsg = null;
			string url = "http://www.btctrade.com/ajax/trustcancel/id/" + order.OrderId;
			HttpHelper helper = new HttpHelper();
			HttpItem Item = NewHttpItem(url, true);
			Item.Referer = "http://www.btctrade.com/user_exchange/trust/status/all";
			HttpResult result = helper.GetHtml(Item);
			JObject obj = JObject.Parse(result.Html);
			if (obj["status"] != null)
			{
				string msg = obj["msg"].ToString();
				if (msg.Contains("成功"))
				{
					order.Status = "cancelled";
					return true;
				}
				errorMsg = ErrorMsg.NewServerUnKnowError(market.MarketCode, "CancelOrder", msg, result.Html);
				return false;
			}
			errorMsg = ErrorMsg.NewServerUnKnowError(market.MarketCode, "CancelOrder", "返回数据无法识别，失败", result.Html);
			return false;
		}
    }
}
