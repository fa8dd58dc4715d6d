/*
 * STAND-IN dialect of coinsave.com, written from CoinSaveMarketAPI: under /exchange/api/v1/, public
 * ticker, depth and trades (GET, pair=btc_cny); balance, orders/new, orders/cancel, orders/detail
 * and orders/history as form POSTs with the access key in the Key header and the HMAC-SHA512 of
 * the form body, keyed by the secret, in the Sign header. orders/history lists filled orders
 * only; orders/detail finds one order of any status. Every answer has result true or false.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrivaNex.Stubs.ExchangeServer.Dialects
{
    public class CoinSaveDialect : Dialect
    {
        private const string Root = "/exchange/api/v1/";

        public override string[] Hosts
        {
            get { return new[] { "coinsave.com" }; }
        }

        public override void Handle(StandInRequest request, StandInResponse response)
        {
            Exchange market = State.GetExchange("coinsave");
            if (!request.Path.StartsWith(Root))
            {
                NotFound(response);
                return;
            }
            string method = request.Path.Substring(Root.Length).Trim('/');
            string[] pairText = (request["pair"] ?? "").Split('_');
            string pair = pairText.Length == 2 ? market.FindPair(pairText[0], pairText[1]) : null;
            switch (method)
            {
                case "ticker":
                case "depth":
                case "trades":
                    if (pair == null)
                    {
                        Error(response, "无效的交易对");
                        return;
                    }
                    Public(market, pair, method, response);
                    return;
            }

            if (request.Method != "POST" || request.Headers["Key"] != market.Account.AccessKey)
            {
                Error(response, "无效的API Key");
                return;
            }
            if (request.Headers["Sign"] != Hmac("HMACSHA512", market.Account.SecretKey, request.Body))
            {
                Error(response, "签名错误");
                return;
            }
            switch (method)
            {
                case "balance":
                    Dictionary<string, double> available = new Dictionary<string, double>(), frozen = new Dictionary<string, double>();
                    foreach (string code in market.Balances.Keys.ToList())
                    {
                        Balance balance = market.GetBalance(code);
                        available[code.ToUpperInvariant()] = balance.Free;
                        frozen[code.ToUpperInvariant()] = balance.Frozen;
                    }
                    Json(response, new { result = true, available = available, frozen = frozen });
                    return;
                case "orders/new":
                    string error;
                    Order order = market.Place(pair, request.Form["type"], Number(request.Form["price"]), Number(request.Form["amount"]), out error);
                    if (order == null)
                    {
                        Error(response, error == "insufficient funds" ? "余额不足" : error == "invalid price or amount" ? "无效的价格或数量" : "无效的交易对");
                        return;
                    }
                    Json(response, new { result = true, order_id = order.Id });
                    return;
                case "orders/cancel":
                    if (market.Cancel(request.Form["order_id"]))
                    {
                        Json(response, new { result = true });
                        return;
                    }
                    Error(response, "订单不存在");
                    return;
                case "orders/detail":
                    Order found = market.FindOrder(request.Form["order_id"]);
                    if (found == null)
                    {
                        Error(response, "订单不存在");
                        return;
                    }
                    Json(response, new { result = true, order = OrderJson(found) });
                    return;
                case "orders/history":
                    int limit;
                    if (pair == null || !int.TryParse(request.Form["limit"], out limit) || limit < 1)
                    {
                        Error(response, "无效的参数");
                        return;
                    }
                    Json(response, new { result = true, orders = market.OwnOrders(pair, false).Where(o => o.Status == "closed").Take(limit).Select(OrderJson) });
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
                    Json(response, new { result = true, high = ticker.High, low = ticker.Low, buy = ticker.Bid, sell = ticker.Ask, last = ticker.Last, vol = ticker.Volume });
                    return;
                case "depth":
                    Json(response, new
                    {
                        result = true,
                        asks = market.Asks(pair).Select(l => new[] { l.Price, l.Amount }),
                        bids = market.Bids(pair).Select(l => new[] { l.Price, l.Amount })
                    });
                    return;
                default:
                    // Newest first.
                    Json(response, new { result = true, data = market.Trades(pair).AsEnumerable().Reverse().Select(t => new { tid = t.Id, date = UnixSeconds(t.Date), price = t.Price, amount = t.Amount, type = t.Type }) });
                    return;
            }
        }

        private static void Error(StandInResponse response, string message)
        {
            Json(response, new { result = false, message = message });
        }

        private static object OrderJson(Order order)
        {
            return new
            {
                order_id = order.Id,
                pair = order.Pair.Replace('/', '_').ToLowerInvariant(),
                type = order.Side,
                price = order.Price,
                amount = order.Amount,
                deal_amount = order.DealAmount,
                avg_price = order.AvgPrice,
                status = order.Status == "closed" ? "filled" : order.Status == "partly" ? "partial" : order.Status,
                created = UnixSeconds(order.Date)
            };
        }
    }
}
