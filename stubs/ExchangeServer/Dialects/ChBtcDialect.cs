/*
 * STAND-IN dialect of api.chbtc.com and trade.chbtc.com, written from ChBtcMarketAPI: public
 * /data/ticker, /data/depth and /data/trades (LTC under /data/ltc/); account calls as GET
 * /api/<method> whose query, without sign and reqTime, is signed with HMAC-MD5 keyed by the SHA-1
 * hex digest of the secret. Answers carry CHBTC's codes: 1000 success, 1003 failed check, 2001-2003
 * short of funds, 3001 order not found, 3002/3003 bad price/amount.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BrivaNex.Stubs.ExchangeServer.Dialects
{
    public class ChBtcDialect : Dialect
    {
        private static readonly string[] Statuses = { "open", "cancelled", "closed", "partly" };

        public override string[] Hosts
        {
            get { return new[] { "api.chbtc.com", "trade.chbtc.com" }; }
        }

        public override void Handle(StandInRequest request, StandInResponse response)
        {
            Exchange market = State.GetExchange("chbtc");
            string[] segments = request.Path.Trim('/').Split('/');
            if (request.Host == "api.chbtc.com" && segments[0] == "data")
            {
                string pair = market.FindPair(segments.Length == 3 ? segments[1] : "btc", "CNY");
                if (pair == null)
                {
                    NotFound(response);
                    return;
                }
                Public(market, pair, segments[segments.Length - 1], response);
                return;
            }
            if (request.Host != "trade.chbtc.com" || segments.Length != 2 || segments[0] != "api")
            {
                NotFound(response);
                return;
            }

            List<string> signed = request.Query.AllKeys.Where(k => k != "sign" && k != "reqTime").Select(k => k + "=" + request.Query[k]).ToList();
            string secret;
            using (SHA1 sha1 = SHA1.Create())
            {
                secret = Hex(sha1.ComputeHash(Encoding.ASCII.GetBytes(market.Account.SecretKey ?? "")));
            }
            if (request.Query["accesskey"] != market.Account.AccessKey || request.Query["method"] != segments[1]
                || request.Query["sign"] != Hmac("HMACMD5", secret, string.Join("&", signed)))
            {
                Code(response, 1003, "验证不通过");
                return;
            }
            Private(market, segments[1], request, response);
        }

        private static void Public(Exchange market, string pair, string type, StandInResponse response)
        {
            switch (type)
            {
                case "ticker":
                    Ticker ticker = market.Ticker(pair);
                    Json(response, new { ticker = new { buy = Text(ticker.Bid), high = Text(ticker.High), last = Text(ticker.Last), low = Text(ticker.Low), sell = Text(ticker.Ask), vol = Text(ticker.Volume) } });
                    return;
                case "depth":
                    Json(response, DepthDown(market, pair));
                    return;
                case "trades":
                    Json(response, market.Trades(pair).Select(t => new { amount = t.Amount, date = UnixSeconds(t.Date), price = t.Price, tid = t.Id, trade_type = t.Type == "buy" ? "bid" : "ask", type = t.Type }));
                    return;
            }
            NotFound(response);
        }

        private static void Private(Exchange market, string method, StandInRequest request, StandInResponse response)
        {
            string currency = request.Query["currency"] ?? "";
            string pair = market.FindPair(currency, "CNY");
            switch (method)
            {
                case "getAccountInfo":
                    Dictionary<string, object> balance = new Dictionary<string, object>(), frozen = new Dictionary<string, object>();
                    foreach (string code in market.Balances.Keys.ToList())
                    {
                        Balance b = market.GetBalance(code);
                        balance[code.ToUpperInvariant()] = new { amount = b.Free, currency = code.ToUpperInvariant() };
                        frozen[code.ToUpperInvariant()] = new { amount = b.Frozen, currency = code.ToUpperInvariant() };
                    }
                    Json(response, new { result = new { @base = new { username = market.Account.UserName }, balance = balance, frozen = frozen } });
                    return;
                case "order":
                    string error;
                    string side = request.Query["tradeType"] == "1" ? "buy" : request.Query["tradeType"] == "0" ? "sell" : null;
                    double price = Number(request.Query["price"]), amount = Number(request.Query["amount"]);
                    Order order = market.Place(pair, side, price, amount, out error);
                    if (order != null)
                    {
                        Json(response, new { code = 1000, message = "操作成功", id = order.Id });
                    }
                    else if (error == "insufficient funds")
                    {
                        string pay = side == "buy" ? "CNY" : currency.ToUpperInvariant();
                        Code(response, pay == "CNY" ? 2001 : pay == "BTC" ? 2002 : 2003, pay == "CNY" ? "人民币账户余额不足" : pay == "BTC" ? "比特币账户余额不足" : "莱特币账户余额不足");
                    }
                    else if (error == "invalid price or amount")
                    {
                        Code(response, price > 0 ? 3003 : 3002, price > 0 ? "无效的数量" : "无效的金额");
                    }
                    else
                    {
                        Code(response, 3005, "无效的参数");
                    }
                    return;
                case "cancelOrder":
                    Order toCancel = market.FindOrder(request.Query["id"]);
                    if (toCancel != null && toCancel.Pair == pair && market.Cancel(toCancel.Id))
                    {
                        Code(response, 1000, "操作成功");
                        return;
                    }
                    Code(response, 3001, "挂单没有找到");
                    return;
                case "getOrder":
                    Order found = market.FindOrder(request.Query["id"]);
                    if (found == null || found.Pair != pair)
                    {
                        Code(response, 3001, "挂单没有找到");
                        return;
                    }
                    Json(response, OrderJson(found));
                    return;
                case "getOrdersIgnoreTradeType":
                case "getUnfinishedOrdersIgnoreTradeType":
                    int pageIndex, pageSize;
                    if (pair == null || !int.TryParse(request.Query["pageIndex"], out pageIndex) || !int.TryParse(request.Query["pageSize"], out pageSize) || pageIndex < 1 || pageSize < 1)
                    {
                        Code(response, 3005, "无效的参数");
                        return;
                    }
                    List<Order> orders = market.OwnOrders(pair, method == "getUnfinishedOrdersIgnoreTradeType").Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                    if (orders.Count == 0)
                    {
                        Code(response, 3001, "挂单没有找到");
                        return;
                    }
                    Json(response, orders.Select(OrderJson));
                    return;
            }
            Code(response, 3005, "无效的参数");
        }

        private static void Code(StandInResponse response, int code, string message)
        {
            Json(response, new { code = code, message = message });
        }

        private static object OrderJson(Order order)
        {
            return new
            {
                currency = Exchange.First(order.Pair).ToLowerInvariant(),
                id = order.Id,
                price = order.Price,
                status = System.Array.IndexOf(Statuses, order.Status),
                total_amount = order.Amount,
                trade_amount = order.DealAmount,
                trade_date = UnixSeconds(order.Date) * 1000,
                trade_money = order.DealMoney,
                type = order.Side == "buy" ? 1 : 0
            };
        }
    }
}
