/*
 * STAND-IN dialect of FxBtc, written from FxBtcMarketAPI: data.fxbtc.com/api answers the public ops
 * query_ticker, query_depth and query_last_trades; trade.fxbtc.com/api hands out a token for the
 * user name and password (get_token) and answers check_token, get_info, get_orders, trade and
 * cancel_order only with a token it gave out that has not run out. Every answer but the recent trades
 * carries "result"; a refusal comes as {"result":false,"error":{"code","msg"}}, which CheckErrorMsg reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrivaNex.Stubs.ExchangeServer.Dialects
{
    public class FxBtcDialect : Dialect
    {
        /// <summary>How long a token from get_token lives.</summary>
        private static readonly TimeSpan TokenLife = TimeSpan.FromHours(2);

        /// <summary>The currencies get_info reports.</summary>
        private static readonly string[] Currencies = { "CNY", "BTC", "LTC" };

        private readonly object synObj = new object();

        /// <summary>Tokens given out, with the UTC time each runs out.</summary>
        private readonly Dictionary<string, DateTime> tokens = new Dictionary<string, DateTime>();

        public override string[] Hosts
        {
            get { return new[] { "data.fxbtc.com", "trade.fxbtc.com" }; }
        }

        public override void Handle(StandInRequest request, StandInResponse response)
        {
            Exchange market = State.GetExchange("fxbtc");
            if (request.Path.TrimEnd('/') != "/api")
            {
                NotFound(response);
                return;
            }
            string op = request["op"];
            if (request.Host == "data.fxbtc.com")
            {
                Public(market, op, request, response);
            }
            else
            {
                Private(market, op, request, response);
            }
        }

        private static void Public(Exchange market, string op, StandInRequest request, StandInResponse response)
        {
            string pair = Pair(market, request["symbol"]);
            if (pair == null)
            {
                Error(response, "4009", "Invalid parameter: symbol");
                return;
            }
            switch (op)
            {
                case "query_ticker":
                    Ticker ticker = market.Ticker(pair);
                    Json(response, new { result = true, ticker = new { high = ticker.High, low = ticker.Low, vol = ticker.Volume, last_rate = ticker.Last, bid = ticker.Bid, ask = ticker.Ask } });
                    return;
                case "query_depth":
                    Json(response, new
                    {
                        result = true,
                        depth = new
                        {
                            asks = market.Asks(pair).Select(l => new { rate = l.Price, vol = l.Amount }),
                            bids = market.Bids(pair).Select(l => new { rate = l.Price, vol = l.Amount })
                        }
                    });
                    return;
                case "query_last_trades":
                    int count;
                    if (!int.TryParse(request["count"] ?? "100", out count) || count <= 0)
                    {
                        Error(response, "4009", "Invalid parameter: count");
                        return;
                    }
                    // Newest first, as the connector turns the list around; the bare list, with no result.
                    Json(response, new
                    {
                        datas = market.Trades(pair).AsEnumerable().Reverse().Take(count).Select(t => new
                        {
                            rate = t.Price,
                            vol = t.Amount,
                            date = UnixSeconds(t.Date),
                            type = t.Type == "buy" ? "bid" : "ask",
                            ticket = t.Id.ToString()
                        })
                    });
                    return;
            }
            Error(response, "4004", "Invalid parameter: op");
        }

        private void Private(Exchange market, string op, StandInRequest request, StandInResponse response)
        {
            if (op == "get_token")
            {
                if (request["username"] != market.Account.UserName || request["password"] != market.Account.Password)
                {
                    Error(response, "4001", "Invalid username or password");
                    return;
                }
                string token = Guid.NewGuid().ToString("N");
                DateTime timeout = DateTime.UtcNow.Add(TokenLife);
                lock (synObj)
                {
                    tokens[token] = timeout;
                }
                Json(response, new { result = true, token = token, timeout = UnixSeconds(timeout) });
                return;
            }

            DateTime runsOut;
            bool known;
            lock (synObj)
            {
                known = tokens.TryGetValue(request["token"] ?? "", out runsOut);
            }
            bool valid = known && runsOut > DateTime.UtcNow;
            if (op == "check_token")
            {
                Json(response, new { result = valid });
                return;
            }
            if (!valid)
            {
                Error(response, "4002", known ? "Token expired" : "Invalid token");
                return;
            }

            switch (op)
            {
                case "get_info":
                    Json(response, new
                    {
                        result = true,
                        info = new
                        {
                            funds = new
                            {
                                free = Currencies.ToDictionary(c => c.ToLowerInvariant(), c => market.GetBalance(c).Free),
                                locked = Currencies.ToDictionary(c => c.ToLowerInvariant(), c => market.GetBalance(c).Frozen)
                            }
                        }
                    });
                    return;
            }

            string pair = Pair(market, request["symbol"]);
            if (pair == null)
            {
                Error(response, "4009", "Invalid parameter: symbol");
                return;
            }
            switch (op)
            {
                case "get_orders":
                    Json(response, new { result = true, orders = market.OwnOrders(pair, true).Select(OrderJson) });
                    return;
                case "trade":
                    string error;
                    Order order = market.Place(pair, request["type"], Number(request["rate"]), Number(request["vol"]), out error);
                    if (order == null)
                    {
                        Error(response, error == "insufficient funds" ? "4005" : "4009", error == "insufficient funds" ? "Insufficient balance" : "Invalid parameter: type, rate or vol");
                        return;
                    }
                    Json(response, new
                    {
                        result = true,
                        trade_info = new
                        {
                            limit_orders = order.IsOpen ? new[] { OrderJson(order) } : new object[0],
                            traded_orders = order.DealAmount > 0 ? new object[] { new { rate = order.AvgPrice, vol = order.DealAmount } } : new object[0]
                        }
                    });
                    return;
                case "cancel_order":
                    if (market.Cancel(request["id"]))
                    {
                        Json(response, new { result = true });
                        return;
                    }
                    Error(response, "4006", "Order not found");
                    return;
            }
            Error(response, "4004", "Invalid parameter: op");
        }

        /// <summary>The pair a symbol such as btc_cny names, or null.</summary>
        private static string Pair(Exchange market, string symbol)
        {
            string[] parts = (symbol ?? "").Split('_');
            return parts.Length == 2 ? market.FindPair(parts[0], parts[1]) : null;
        }

        private static void Error(StandInResponse response, string code, string message)
        {
            Json(response, new { result = false, error = new { code = code, msg = message } });
        }

        /// <summary>An open order: vol is what is left of it.</summary>
        private static object OrderJson(Order order)
        {
            return new { id = order.Id, type = order.Side == "buy" ? "bid" : "ask", rate = order.Price, vol = order.Remaining, date = UnixSeconds(order.Date) };
        }
    }
}
