/*
 * STAND-IN dialect of market.huobi.com and api.huobi.com, written from HuoBiMarketAPI: the static
 * ticker_, depth_ and detail_{btc|ltc}_json.js files of /staticmarket (asks from the highest price
 * down, trades newest first with Beijing times of day); get_account_info, get_orders, order_info,
 * buy, sell and cancel_order as form POSTs to /api.php, signed with the lower-case MD5 of every
 * sent field but sign plus secret_key, sorted by name. coin_type 1 is BTC/CNY, 2 LTC/CNY.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace BrivaNex.Stubs.ExchangeServer.Dialects
{
    public class HuoBiDialect : Dialect
    {
        public override string[] Hosts
        {
            get { return new[] { "market.huobi.com", "api.huobi.com" }; }
        }

        /// <summary>The CNY pair of a coin (btc, ltc) that this market trades, or null.</summary>
        private static string PairOf(Exchange market, string coin)
        {
            return coin == null ? null : market.FindPair(coin, "CNY");
        }

        public override void Handle(StandInRequest request, StandInResponse response)
        {
            Exchange market = State.GetExchange("huobi");
            if (request.Host == "market.huobi.com")
            {
                Public(market, request, response);
                return;
            }
            if (request.Path != "/api.php")
            {
                NotFound(response);
                return;
            }

            if (request.Method != "POST" || request.Form["access_key"] != market.Account.AccessKey)
            {
                Error(response, 66, "无效的访问密钥");
                return;
            }
            // Huobi's trade API also requires a created timestamp among the signed fields; this
            // stub signs whatever fields arrive and never asks for created, so a request without
            // it is still accepted.
            if (request.Form["sign"] != Sign(request, market.Account.SecretKey))
            {
                Error(response, 65, "签名错误");
                return;
            }
            string coinType = request.Form["coin_type"];
            string pair = PairOf(market, coinType == "1" ? "BTC" : coinType == "2" ? "LTC" : null);
            string method = request.Form["method"];
            Order order;
            switch (method)
            {
                case "get_account_info":
                    Dictionary<string, string> funds = new Dictionary<string, string>();
                    foreach (string currency in new[] { "cny", "btc", "ltc" })
                    {
                        funds["available_" + currency + "_display"] = Text(market.GetBalance(currency).Free);
                        funds["frozen_" + currency + "_display"] = Text(market.GetBalance(currency).Frozen);
                    }
                    Json(response, funds);
                    return;
                case "get_orders":
                    if (pair == null)
                    {
                        Error(response, 64, "无效的请求");
                        return;
                    }
                    Json(response, market.OwnOrders(pair, true).Select(o => new
                    {
                        id = long.Parse(o.Id),
                        type = o.Side == "buy" ? 1 : 2,
                        order_price = Text(o.Price),
                        order_amount = Text(o.Amount),
                        processed_amount = Text(o.DealAmount),
                        order_time = UnixSeconds(o.Date)
                    }));
                    return;
                case "order_info":
                    order = market.FindOrder(request.Form["id"]);
                    if (order == null || order.Pair != pair)
                    {
                        Error(response, 26, "订单不存在");
                        return;
                    }
                    Json(response, new
                    {
                        id = long.Parse(order.Id),
                        type = order.Side == "buy" ? 1 : 2,
                        order_price = Text(order.Price),
                        order_amount = Text(order.Amount),
                        processed_price = Text(order.AvgPrice),
                        processed_amount = Text(order.DealAmount),
                        vot = Text(order.DealMoney),
                        fee = "0",
                        total = Text(order.Price * order.Amount),
                        status = Status(order)
                    });
                    return;
                case "buy":
                case "sell":
                    string error;
                    order = market.Place(pair, method, Number(request.Form["price"]), Number(request.Form["amount"]), out error);
                    if (order == null)
                    {
                        if (error == "insufficient funds")
                        {
                            Error(response, method == "buy" ? 2 : 3, method == "buy" ? "没有足够的人民币" : Exchange.First(pair) == "BTC" ? "没有足够的比特币" : "没有足够的莱特币");
                            return;
                        }
                        Error(response, 64, "无效的请求");
                        return;
                    }
                    Json(response, new { result = "success", id = long.Parse(order.Id) });
                    return;
                case "cancel_order":
                    order = market.FindOrder(request.Form["id"]);
                    if (order == null || order.Pair != pair || !market.Cancel(order.Id))
                    {
                        Error(response, 26, "订单不存在");
                        return;
                    }
                    Json(response, new { result = "success" });
                    return;
            }
            Error(response, 64, "无效的请求");
        }

        /// <summary>MD5 of name=value for every field but sign, plus secret_key, sorted by name and joined by &amp;.</summary>
        private static string Sign(StandInRequest request, string secret)
        {
            List<string> fields = request.Form.AllKeys.Where(k => k != null && k != "sign").Select(k => k + "=" + request.Form[k]).ToList();
            fields.Add("secret_key=" + secret);
            fields.Sort(StringComparer.Ordinal);
            using (MD5 md5 = MD5.Create())
            {
                return Hex(md5.ComputeHash(Encoding.ASCII.GetBytes(string.Join("&", fields))));
            }
        }

        /// <summary>0 open, 1 partly filled, 2 filled, 3 cancelled, 6 cancelled after a part filled.</summary>
        private static int Status(Order order)
        {
            switch (order.Status)
            {
                case "partly":
                    return 1;
                case "closed":
                    return 2;
                case "cancelled":
                    return order.DealAmount > 0 ? 6 : 3;
                default:
                    return 0;
            }
        }

        /// <summary>GET /staticmarket/{ticker|depth|detail}_{btc|ltc}_json.js.</summary>
        private static void Public(Exchange market, StandInRequest request, StandInResponse response)
        {
            Match match = Regex.Match(request.Path, "^/staticmarket/(ticker|depth|detail)_([a-z]+)_json\\.js$");
            string pair = match.Success ? PairOf(market, match.Groups[2].Value) : null;
            if (pair == null)
            {
                NotFound(response);
                return;
            }
            switch (match.Groups[1].Value)
            {
                case "ticker":
                    Ticker ticker = market.Ticker(pair);
                    Json(response, new
                    {
                        time = UnixSeconds(DateTime.Now).ToString(),
                        ticker = new { high = ticker.High, low = ticker.Low, last = ticker.Last, vol = ticker.Volume, buy = ticker.Bid, sell = ticker.Ask }
                    });
                    return;
                case "depth":
                    Json(response, DepthDown(market, pair));
                    return;
                default:
                    Json(response, new
                    {
                        trades = market.Trades(pair).AsEnumerable().Reverse().Take(60).Select(t => new
                        {
                            time = t.Date.ToUniversalTime().AddHours(8).ToString("HH:mm:ss", CultureInfo.InvariantCulture),
                            price = t.Price,
                            amount = t.Amount,
                            type = t.Type == "sell" ? "卖出" : "买入"
                        })
                    });
                    return;
            }
        }

        /// <summary>Errors come as code and msg, which CheckErrorMsg reads.</summary>
        private static void Error(StandInResponse response, int code, string message)
        {
            Json(response, new { code = code, msg = message, time = UnixSeconds(DateTime.Now) });
        }
    }
}
