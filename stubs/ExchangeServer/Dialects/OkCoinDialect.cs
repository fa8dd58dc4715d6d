/*
 * STAND-IN dialect of www.okcoin.com, written from OkCoinMarketAPI: public ticker.do, depth.do and
 * trades.do taking symbol=btc_cny; userinfo.do, trade.do, cancelorder.do and getorder.do as form
 * POSTs carrying partner and sign, the upper-case MD5 of the other fields sorted by name and
 * joined as a=1&b=2, followed by the secret key. Errors answer {"result":false,"errorCode":N}.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BrivaNex.Stubs.ExchangeServer.Dialects
{
    public class OkCoinDialect : Dialect
    {
        public override string[] Hosts
        {
            get { return new[] { "www.okcoin.com" }; }
        }

        public override void Handle(StandInRequest request, StandInResponse response)
        {
            Exchange market = State.GetExchange("okcoin");
            string method = request.Path.Trim('/').Replace("api/", "").Replace(".do", "");
            // symbol names the pair as btc_cny; the public calls default to BTC/CNY without it.
            string[] symbol = (request["symbol"] ?? "btc_cny").Split('_');
            string pair = symbol.Length == 2 ? market.FindPair(symbol[0], symbol[1]) : null;
            switch (method)
            {
                case "ticker":
                case "depth":
                case "trades":
                    if (pair == null)
                    {
                        Error(response, 10012);
                        return;
                    }
                    Public(market, pair, method, response);
                    return;
            }

            if (request.Method != "POST" || request.Form["partner"] != market.Account.AccessKey)
            {
                Error(response, 10006);
                return;
            }
            List<string> fields = request.Form.AllKeys.Where(k => k != "sign").Select(k => k + "=" + request.Form[k]).ToList();
            fields.Sort(System.StringComparer.Ordinal);
            string sign;
            using (MD5 md5 = MD5.Create())
            {
                sign = Hex(md5.ComputeHash(Encoding.ASCII.GetBytes(string.Join("&", fields) + market.Account.SecretKey))).ToUpperInvariant();
            }
            if (request.Form["sign"] != sign)
            {
                Error(response, 10007);
                return;
            }
            if (method != "userinfo" && pair == null)
            {
                Error(response, 10012);
                return;
            }
            switch (method)
            {
                case "userinfo":
                    Dictionary<string, string> free = new Dictionary<string, string>(), freezed = new Dictionary<string, string>();
                    foreach (string currency in new[] { "btc", "ltc", "cny" })
                    {
                        Balance balance = market.GetBalance(currency.ToUpperInvariant());
                        free[currency] = Text(balance.Free);
                        freezed[currency] = Text(balance.Frozen);
                    }
                    Json(response, new { info = new { funds = new { free = free, freezed = freezed } }, result = true });
                    return;
                case "trade":
                    string error;
                    Order order = market.Place(pair, request.Form["type"], Number(request.Form["rate"]), Number(request.Form["amount"]), out error);
                    if (order == null)
                    {
                        Error(response, error == "insufficient funds" ? 10010 : error == "invalid price or amount" ? 10014 : 10008);
                        return;
                    }
                    Json(response, new { result = true, order_id = long.Parse(order.Id) });
                    return;
                case "cancelorder":
                    Order toCancel = market.FindOrder(request.Form["order_id"]);
                    if (toCancel == null || toCancel.Pair != pair || !market.Cancel(toCancel.Id))
                    {
                        Error(response, 10009);
                        return;
                    }
                    Json(response, new { result = true, order_id = long.Parse(toCancel.Id) });
                    return;
                case "getorder":
                    // order_id -1 lists the unfilled orders of the pair; any other id finds that order whatever its state.
                    List<Order> orders;
                    if (request.Form["order_id"] == "-1")
                    {
                        orders = market.OwnOrders(pair, true);
                    }
                    else
                    {
                        Order found = market.FindOrder(request.Form["order_id"]);
                        if (found == null || found.Pair != pair)
                        {
                            Error(response, 10009);
                            return;
                        }
                        orders = new List<Order> { found };
                    }
                    Json(response, new { result = true, orders = orders.Select(OrderJson) });
                    return;
            }
            NotFound(response);
        }

        private static void Public(Exchange market, string pair, string method, StandInResponse response)
        {
            switch (method)
            {
                case "ticker":
                    Ticker ticker = market.Ticker(pair);
                    Json(response, new { ticker = new { buy = Text(ticker.Bid), high = Text(ticker.High), last = Text(ticker.Last), low = Text(ticker.Low), sell = Text(ticker.Ask), vol = Text(ticker.Volume) } });
                    return;
                case "depth":
                    Json(response, DepthDown(market, pair));
                    return;
                case "trades":
                    Json(response, market.Trades(pair).Select(t => new { date = UnixSeconds(t.Date), price = t.Price, amount = t.Amount, tid = t.Id.ToString(), type = t.Type }));
                    return;
            }
        }

        private static void Error(StandInResponse response, int errorCode)
        {
            Json(response, new { result = false, errorCode = errorCode });
        }

        private static object OrderJson(Order order)
        {
            int status = order.Status == "cancelled" ? -1 : order.Status == "partly" ? 1 : order.Status == "closed" ? 2 : 0;
            return new { orders_id = long.Parse(order.Id), status = status, symbol = order.Pair.Replace('/', '_').ToLowerInvariant(), type = order.Side, rate = order.Price, amount = order.Amount, deal_amount = order.DealAmount, avg_rate = order.AvgPrice };
        }
    }
}
