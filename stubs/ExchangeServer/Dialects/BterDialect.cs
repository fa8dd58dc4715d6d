/*
 * STAND-IN dialect of data.bter.com and bter.com, written from BterMarketAPI: public tickers,
 * ticker, depth and trade under /api/1/ for pairs such as btc_cny; getfunds, getorder, orderlist,
 * placeorder and cancelorder as form POSTs to /api/1/private/ with the KEY header and the SIGN
 * header, the lower-case HMAC-SHA512 of the body. Every answer carries result "true" or "false".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BrivaNex.Stubs.ExchangeServer.Dialects
{
    public class BterDialect : Dialect
    {
        public override string[] Hosts
        {
            get { return new[] { "data.bter.com", "bter.com" }; }
        }

        /// <summary>btc_cny for BTC/CNY.</summary>
        private static string PairName(string pair)
        {
            return pair.Replace('/', '_').ToLowerInvariant();
        }

        private static string FindPair(Exchange market, string name)
        {
            string[] parts = (name ?? "").Split('_');
            return parts.Length == 2 ? market.FindPair(parts[0], parts[1]) : null;
        }

        public override void Handle(StandInRequest request, StandInResponse response)
        {
            Exchange market = State.GetExchange("bter");
            string[] segments = request.Path.Trim('/').Split('/');
            if (segments.Length < 3 || segments[0] != "api" || segments[1] != "1")
            {
                NotFound(response);
                return;
            }
            if (request.Host == "data.bter.com")
            {
                Public(market, segments, response);
                return;
            }
            if (segments[2] != "private" || segments.Length != 4)
            {
                NotFound(response);
                return;
            }

            if (request.Method != "POST" || request.Headers["KEY"] != market.Account.AccessKey
                || request.Headers["SIGN"] != Hmac("HMACSHA512", market.Account.SecretKey, request.Body))
            {
                Error(response, "Error: invalid key or sign, please re-generate it from your account");
                return;
            }
            Order order;
            switch (segments[3])
            {
                case "getfunds":
                    Dictionary<string, string> available = new Dictionary<string, string>(), locked = new Dictionary<string, string>();
                    foreach (KeyValuePair<string, Balance> balance in market.Balances.ToList())
                    {
                        if (balance.Value.Free > 0)
                        {
                            available[balance.Key.ToUpperInvariant()] = Text(balance.Value.Free);
                        }
                        if (balance.Value.Frozen > 0)
                        {
                            locked[balance.Key.ToUpperInvariant()] = Text(balance.Value.Frozen);
                        }
                    }
                    Json(response, new { result = "true", available_funds = available, locked_funds = locked });
                    return;
                case "orderlist":
                    Json(response, new { result = "true", orders = market.OwnOrders(null, true).Select(OrderListJson), msg = "Success" });
                    return;
                case "getorder":
                    order = market.FindOrder(request.Form["order_id"]);
                    if (order == null)
                    {
                        Error(response, "Error: invalid order id or order is already closed");
                        return;
                    }
                    Json(response, new
                    {
                        result = "true",
                        order = new
                        {
                            id = order.Id,
                            status = order.IsOpen ? "open" : order.Status,
                            pair = PairName(order.Pair),
                            type = order.Side,
                            rate = Text(order.Price),
                            amount = Text(order.Remaining),
                            initial_rate = Text(order.Price),
                            initial_amount = Text(order.Amount)
                        },
                        msg = "Success"
                    });
                    return;
                case "placeorder":
                    string error;
                    order = market.Place(FindPair(market, request.Form["pair"]), (request.Form["type"] ?? "").ToLowerInvariant(), Number(request.Form["rate"]), Number(request.Form["amount"]), out error);
                    if (order == null)
                    {
                        Error(response, error == "insufficient funds" ? "Error: you don't have enough fund" : "Error: invalid pair, type, rate or amount");
                        return;
                    }
                    Json(response, new { result = "true", order_id = order.Id, msg = "Success" });
                    return;
                case "cancelorder":
                    if (market.Cancel(request.Form["order_id"]))
                    {
                        Json(response, new { result = "true", msg = "Success" });
                        return;
                    }
                    Error(response, "Error: invalid order id or order is already closed");
                    return;
            }
            NotFound(response);
        }

        private void Public(Exchange market, string[] segments, StandInResponse response)
        {
            if (segments[2] == "tickers" && segments.Length == 3)
            {
                Dictionary<string, object> tickers = new Dictionary<string, object>();
                foreach (string name in market.Pairs)
                {
                    tickers[PairName(name)] = TickerJson(market, name);
                }
                Json(response, tickers);
                return;
            }
            string pair = segments.Length == 4 ? FindPair(market, segments[3]) : null;
            if (pair == null)
            {
                Error(response, "Error: invalid pair");
                return;
            }
            switch (segments[2])
            {
                case "ticker":
                    Json(response, TickerJson(market, pair));
                    return;
                case "depth":
                    // Asks come from the highest price down, bids from the highest down.
                    Json(response, new
                    {
                        result = "true",
                        asks = market.Asks(pair).AsEnumerable().Reverse().Select(l => new[] { l.Price, l.Amount }),
                        bids = market.Bids(pair).Select(l => new[] { l.Price, l.Amount })
                    });
                    return;
                case "trade":
                    Json(response, new
                    {
                        result = "true",
                        data = market.Trades(pair).Select(t => new { date = UnixSeconds(t.Date).ToString(), price = t.Price, amount = t.Amount, tid = t.Id.ToString(), type = t.Type }),
                        elapsed = "0.1ms"
                    });
                    return;
            }
            Error(response, "Error: invalid method");
        }

        private static Dictionary<string, object> TickerJson(Exchange market, string pair)
        {
            Ticker ticker = market.Ticker(pair);
            List<Trade> day = market.Trades(pair).Where(t => t.Date > DateTime.Now.AddDays(-1)).ToList();
            return new Dictionary<string, object>
            {
                { "result", "true" },
                { "last", ticker.Last },
                { "high", ticker.High },
                { "low", ticker.Low },
                { "avg", ticker.Volume > 0 ? Math.Round(day.Sum(t => t.Price * t.Amount) / ticker.Volume, 8) : 0 },
                { "sell", ticker.Ask },
                { "buy", ticker.Bid },
                { "vol_" + Exchange.First(pair).ToLowerInvariant(), ticker.Volume },
                { "vol_" + Exchange.Second(pair).ToLowerInvariant(), Math.Round(day.Sum(t => t.Price * t.Amount), 8) }
            };
        }

        /// <summary>An open order as orderlist tells it: what it sells and what it buys, in what it still wants.</summary>
        private static object OrderListJson(Order order)
        {
            string first = Exchange.First(order.Pair), second = Exchange.Second(order.Pair);
            string money = Text(Math.Round(order.Price * order.Remaining, 8)), amount = Text(order.Remaining);
            bool buy = order.Side == "buy";
            return new
            {
                id = order.Id,
                pair = PairName(order.Pair),
                sell_type = buy ? second : first,
                sell_amount = buy ? money : amount,
                buy_type = buy ? first : second,
                buy_amount = buy ? amount : money
            };
        }

        /// <summary>Errors come as result false with a message, which InvokeAPI reads into its ErrorMsg.</summary>
        private static void Error(StandInResponse response, string message)
        {
            Json(response, new { result = "false", message = message });
        }
    }
}
