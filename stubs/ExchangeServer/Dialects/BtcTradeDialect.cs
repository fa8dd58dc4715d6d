/*
 * STAND-IN dialect of www.btctrade.com, an HTML site, written from BtcTradeMarketAPI. A PHPSESSID
 * cookie names the session. The home page shows "您的资产信息" and the quick_login balances only to
 * a logged-in session; /index/captcha draws the state's captcha code as a PNG and remembers it for
 * the session; /user/login/ checks captcha, email and password and answers with a script that
 * either goes on (self.location) or alerts the reason. /{coin}_order.js and /{coin}_sum.js are
 * public; the trust pages, /ajax/trustbtc/ (with the trade password) and /ajax/trustcancel/id/{id}
 * need a logged-in session.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BrivaNex.Stubs.ExchangeServer.Dialects
{
    public class BtcTradeDialect : Dialect
    {
        private const string SessionCookie = "PHPSESSID";
        private const string TrustPath = "/user_exchange/trust/status/";
        private const int PageSize = 15;

        /// <summary>The coins the site trades against CNY, with the names its pages show.</summary>
        private static readonly Dictionary<string, string> Coins = new Dictionary<string, string> { { "btc", "比特币" }, { "ltc", "莱特币" }, { "ybc", "元宝币" } };

        private static readonly Dictionary<string, string> StatusNames = new Dictionary<string, string> { { "open", "未成交" }, { "partly", "部分成交" }, { "closed", "全部成交" }, { "cancelled", "已撤销" } };

        private class Session
        {
            public bool LoggedIn;
            /// <summary>The code the last captcha picture of this session showed; null once used.</summary>
            public string Captcha;
        }

        private readonly object synObj = new object();
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();

        public override string[] Hosts
        {
            get { return new[] { "www.btctrade.com" }; }
        }

        public override void Handle(StandInRequest request, StandInResponse response)
        {
            Exchange market = State.GetExchange("btctrade");
            string path = request.Path.TrimEnd('/');
            Match js = Regex.Match(path, "^/([a-z]+)_(order|sum)\\.js$");
            if (js.Success)
            {
                string pair = Coins.ContainsKey(js.Groups[1].Value) ? market.FindPair(js.Groups[1].Value, "CNY") : null;
                if (pair == null)
                {
                    NotFound(response);
                    return;
                }
                if (js.Groups[2].Value == "order")
                {
                    // Latest trades first, times of day only.
                    Ticker ticker = market.Ticker(pair);
                    Json(response, new
                    {
                        d = market.Trades(pair).AsEnumerable().Reverse().Take(50).Select(t => new { t = t.Date.ToString("HH:mm:ss"), p = t.Price, n = t.Amount, s = t.Type }),
                        max = ticker.High,
                        min = ticker.Low,
                        sum = ticker.Volume
                    });
                }
                else
                {
                    Json(response, new
                    {
                        sale = market.Asks(pair).Select(l => new { p = l.Price, n = l.Amount }),
                        buy = market.Bids(pair).Select(l => new { p = l.Price, n = l.Amount })
                    });
                }
                return;
            }

            Session session = SessionOf(request, response);
            Match cancel = Regex.Match(path, "^/ajax/trustcancel/id/(\\d+)$");
            if (path == "")
            {
                Page(response, session.LoggedIn ? Assets(market) : LoginForm());
            }
            else if (path == "/index/captcha")
            {
                lock (synObj)
                {
                    // The code shown comes from the exchange's shared state, not from a new random
                    // draw for each picture as on a real site.
                    session.Captcha = market.Captcha;
                }
                response.ContentType = "image/png";
                response.Bytes = CaptchaPng(market.Captcha ?? "");
            }
            else if (path == "/user/login" && request.Method == "POST")
            {
                Login(market, session, request, response);
            }
            else if (path == "/user/login" || ((path.StartsWith(TrustPath) || path.StartsWith("/ajax/")) && !session.LoggedIn))
            {
                // Pages behind the login show the login form; ajax calls are refused in their own shape.
                if (path.StartsWith("/ajax/"))
                {
                    Json(response, new { status = 0, msg = "请先登录" });
                    return;
                }
                Page(response, LoginForm());
            }
            else if (path == TrustPath + "now" || path == TrustPath + "all")
            {
                Page(response, Trusts(market, path.Substring(TrustPath.Length), request.Query["p"]));
            }
            else if (path == "/ajax/trustbtc" && request.Method == "POST")
            {
                Trust(market, request, response);
            }
            else if (cancel.Success)
            {
                bool done = market.Cancel(cancel.Groups[1].Value);
                Json(response, new { status = done ? 1 : 0, msg = done ? "撤销成功" : "该委托不能撤销" });
            }
            else
            {
                NotFound(response);
            }
        }

        /// <summary>The session the cookie names; a request without a known one gets a new session and its cookie.</summary>
        private Session SessionOf(StandInRequest request, StandInResponse response)
        {
            string id = request.Cookie(SessionCookie);
            lock (synObj)
            {
                Session session;
                if (id == null || !sessions.TryGetValue(id, out session))
                {
                    id = Guid.NewGuid().ToString("N");
                    session = sessions[id] = new Session();
                    response.SetCookies[SessionCookie] = id;
                }
                return session;
            }
        }

        private void Login(Exchange market, Session session, StandInRequest request, StandInResponse response)
        {
            string captcha;
            lock (synObj)
            {
                // A captcha code serves one attempt only.
                captcha = session.Captcha;
                session.Captcha = null;
            }
            string refusal = null;
            if (captcha == null || !string.Equals(captcha, request.Form["captcha"], StringComparison.OrdinalIgnoreCase))
            {
                refusal = "验证码错误";
            }
            else if (request.Form["email"] != market.Account.UserName)
            {
                refusal = "账号不存在";
            }
            else if (request.Form["pwd"] != market.Account.Password)
            {
                refusal = "密码错误";
            }
            if (refusal == null)
            {
                lock (synObj)
                {
                    session.LoggedIn = true;
                }
            }
            Page(response, refusal == null ? "<script>self.location='/';</script>" : "<script>alert('" + refusal + "');history.go(-1);</script>");
        }

        private static void Trust(Exchange market, StandInRequest request, StandInResponse response)
        {
            string coin = request.Form["coin"] ?? "";
            string pair = Coins.ContainsKey(coin) ? market.FindPair(coin, "CNY") : null;
            string type = request.Form["type"];
            string msg = null;
            if (pair == null || (type != "in" && type != "out"))
            {
                msg = "参数错误";
            }
            else if (request.Form["pwdtrade"] != market.Account.TradePassword)
            {
                msg = "交易密码错误";
            }
            else
            {
                string error;
                if (market.Place(pair, type == "in" ? "buy" : "sell", Number(request.Form["price"]), Number(request.Form["number"]), out error) == null)
                {
                    msg = error == "insufficient funds" ? "余额不足" : "价格或数量错误";
                }
            }
            Json(response, new { status = msg == null ? 1 : 0, msg = msg ?? "挂单成功" });
        }

        private static void Page(StandInResponse response, string body)
        {
            response.ContentType = "text/html; charset=utf-8";
            response.Body = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>比特币交易网</title></head><body>" + body + "</body></html>";
        }

        private static string LoginForm()
        {
            return "<div class=\"quick_login\"><form action=\"/user/login/\" method=\"post\">"
                + "<input name=\"email\"><input name=\"pwd\" type=\"password\"><input name=\"hotp\">"
                + "<input name=\"captcha\"><img src=\"/index/captcha\"><button>登录</button></form></div>";
        }

        /// <summary>The quick_login block of a logged-in session: free, then frozen, of each currency.</summary>
        private static string Assets(Exchange market)
        {
            StringBuilder html = new StringBuilder("<div class=\"quick_login\"><h3>您的资产信息</h3><table>");
            foreach (KeyValuePair<string, string> currency in new[] { new KeyValuePair<string, string>("rmb", "人民币") }.Concat(Coins))
            {
                Balance balance = market.GetBalance(currency.Key == "rmb" ? "CNY" : currency.Key);
                html.AppendFormat("<tr><td>{0}</td><td>可用 <i class=\"{1}\">{2}</i></td><td>冻结 <i class=\"{1}\">{3}</i></td></tr>",
                    currency.Value, currency.Key, Text(balance.Free), Text(balance.Frozen));
            }
            return html.Append("</table></div>").ToString();
        }

        /// <summary>One page of the account's orders, newest first: the open ones (now) or all of them.</summary>
        private static string Trusts(Exchange market, string kind, string page)
        {
            List<Order> orders = market.OwnOrders(null, kind == "now");
            int pageNo, pageCount = (orders.Count + PageSize - 1) / PageSize;
            if (!int.TryParse(page, out pageNo) || pageNo < 1)
            {
                pageNo = 1;
            }
            StringBuilder html = new StringBuilder("<h2>委托管理</h2><table class=\"table_list\"><tbody>");
            html.Append("<tr><th>委托时间</th><th>币种</th><th>类型</th><th>委托数量</th><th>委托价格</th><th>成交数量</th><th>尚未成交</th><th>状态</th><th>操作</th></tr>");
            List<Order> shown = orders.Skip((pageNo - 1) * PageSize).Take(PageSize).ToList();
            if (shown.Count == 0)
            {
                html.Append("<tr><td colspan=\"9\" class=\"norecord\">暂无记录</td></tr>");
            }
            foreach (Order order in shown)
            {
                html.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>￥{4}</td><td>{5}</td><td>{6}</td><td id=\"t_s_{7}\">{8}</td><td>{9}</td></tr>",
                    order.Date.ToString("yyyy-MM-dd HH:mm:ss"), Coins[Exchange.First(order.Pair).ToLowerInvariant()], order.Side == "buy" ? "买入" : "卖出",
                    Text(order.Amount), Text(order.Price), Text(order.DealAmount), Text(order.Remaining), order.Id, StatusNames[order.Status],
                    order.IsOpen ? "<a href=\"javascript:;\" onclick=\"trustcancel(" + order.Id + ")\">撤销</a>" : "");
            }
            html.Append("</tbody></table><div class=\"page\">");
            for (int n = 1; pageCount > 1 && n <= pageCount; n++)
            {
                html.AppendFormat("<a href=\"{0}{1}?user_exchange/trust/status/{1}=&p={2}\">{2}</a>", TrustPath, kind, n);
            }
            return html.Append("</div>").ToString();
        }

        /// <summary>The captcha picture: the code in dark type on a light ground.</summary>
        private static byte[] CaptchaPng(string code)
        {
            using (Bitmap bitmap = new Bitmap(90, 34))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Font font = new Font(FontFamily.GenericMonospace, 18, FontStyle.Bold))
            using (MemoryStream stream = new MemoryStream())
            {
                graphics.Clear(Color.WhiteSmoke);
                graphics.DrawString(code, font, Brushes.DarkBlue, 4, 3);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
