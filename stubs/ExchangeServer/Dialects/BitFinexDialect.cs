/*
 * STAND-IN dialect of api.bitfinex.com, written from BitFinexMarketAPI: public pubticker, book and
 * trades by symbol (such as btcusd); balances, orders, orders/hist, order/status, order/new and
 * order/cancel as POSTs whose parameters come base64-encoded in X-BFX-PAYLOAD, signed in X-BFX-SIGNATURE with the
 * lower-case hex HMAC-SHA384 of that payload, with a nonce that must grow. A refused call answers
 * 400 with a message.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace BrivaNex.Stubs.ExchangeServer.Dialects
{
    public class BitFinexDialect : Dialect
    {
        private readonly object synObj = new object();
        private long lastNonce;

        public override string[] Hosts
        {
            get { return new[] { "api.bitfinex.com" }; }
        }

        /// <summary>FIRST/SECOND written the way the site names a symbol: btcusd.</summary>
        private static string Symbol(string pair)
        {
            return pair.Replace("/", "").ToLowerInvariant();
        }

        private static string Pair(Exchange market, string symbol)
        {
            symbol = symbol ?? "";
            return symbol.Length == 6 ? market.FindPair(symbol.Substring(0, 3), symbol.Substring(3)) : null;
        }

        public override void Handle(StandInRequest request, StandInResponse response)
        {
            Exchange market = State.GetExchange("bitfinex");
            string[] parts = request.Path.Trim('/').Split('/');
            if (parts.Length == 3 && parts[0] == "v1" && (parts[1] == "pubticker" || parts[1] == "book" || parts[1] == "trades"))
            {
                string pair = Pair(market, parts[2]);
                if (pair == null)
                {
                    Error(response, "Unknown symbol");
                    return;
                }
                Public(market, parts[1], pair, response);
                return;
            }

            string payload = request.Headers["X-BFX-PAYLOAD"] ?? "";
            if (request.Method != "POST" || request.Headers["X-BFX-APIKEY"] != market.Account.AccessKey)
            {
                Error(response, "Could not find a key matching the given X-BFX-APIKEY.");
                return;
            }
            if (request.Headers["X-BFX-SIGNATURE"] != Hmac("HMACSHA384", market.Account.SecretKey, payload))
            {
                Error(response, "Invalid X-BFX-SIGNATURE.");
                return;
            }
            JObject parameters = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            long nonce;
            lock (synObj)
            {
                if (!long.TryParse((string)parameters["nonce"], out nonce) || nonce <= lastNonce)
                {
                    Error(response, "Nonce is too small.");
                    return;
                }
                lastNonce = nonce;
            }
            Order order;
            switch (request.Path.TrimEnd('/'))
            {
                case "/v1/balances":
                    // This stub gives each currency once, as an exchange wallet; the site's
                    // balances also list its other wallet types, such as trading and deposit.
                    Json(response, market.Balances.Keys.ToList().Select(currency => new
                    {
                        type = "exchange",
                        currency = currency.ToLowerInvariant(),
                        amount = Text(market.GetBalance(currency).Free + market.GetBalance(currency).Frozen),
                        available = Text(market.GetBalance(currency).Free)
                    }));
                    return;
                case "/v1/orders":
                    Json(response, market.OwnOrders(null, true).Select(o => OrderJson(o)));
                    return;
                case "/v1/orders/hist":
                    // The newest finished orders, at most limit of them.
                    Json(response, market.OwnOrders(null, false).Where(o => !o.IsOpen).Take(parameters["limit"] == null ? 100 : (int)parameters["limit"]).Select(o => OrderJson(o)));
                    return;
                case "/v1/order/status":
                    order = market.FindOrder((string)parameters["order_id"]);
                    if (order == null)
                    {
                        Error(response, "No such order found.");
                        return;
                    }
                    Json(response, OrderJson(order));
                    return;
                case "/v1/order/new":
                    string error;
                    string pair = Pair(market, (string)parameters["symbol"]);
                    // The order type sent in the payload is ignored here: the order is placed at
                    // the sent price, and OrderJson always reports exchange limit, whereas the
                    // site also accepts market and other order types.
                    order = market.Place(pair, (string)parameters["side"], Number((string)parameters["price"]), Number((string)parameters["amount"]), out error);
                    if (order == null)
                    {
                        Error(response, error == "insufficient funds"
                            ? "Invalid order: not enough exchange balance for " + (string)parameters["amount"] + " " + Symbol(pair).ToUpperInvariant() + " at " + (string)parameters["price"]
                            : "Invalid order: " + error);
                        return;
                    }
                    JObject placed = OrderJson(order);
                    placed["order_id"] = long.Parse(order.Id);
                    Json(response, placed);
                    return;
                case "/v1/order/cancel":
                    string id = (string)parameters["order_id"];
                    if (!market.Cancel(id))
                    {
                        Error(response, "Order could not be cancelled.");
                        return;
                    }
                    Json(response, OrderJson(market.FindOrder(id)));
                    return;
            }
            NotFound(response);
        }

        private static void Public(Exchange market, string method, string pair, StandInResponse response)
        {
            string now = UnixSeconds(DateTime.Now) + ".0";
            switch (method)
            {
                case "pubticker":
                    Ticker ticker = market.Ticker(pair);
                    Json(response, new
                    {
                        mid = Text((ticker.Bid + ticker.Ask) / 2), bid = Text(ticker.Bid), ask = Text(ticker.Ask), last_price = Text(ticker.Last),
                        low = Text(ticker.Low), high = Text(ticker.High), volume = Text(ticker.Volume), timestamp = now
                    });
                    return;
                // The site can cut the book with limit_bids and limit_asks, and the trades with
                // limit_trades and timestamp; this stub reads none of these and sends whatever
                // Bids, Asks and Trades return.
                case "book":
                    Json(response, new
                    {
                        bids = market.Bids(pair).Select(l => new { price = Text(l.Price), amount = Text(l.Amount), timestamp = now }),
                        asks = market.Asks(pair).Select(l => new { price = Text(l.Price), amount = Text(l.Amount), timestamp = now })
                    });
                    return;
                default:
                    // Newest first, as the site sends them.
                    Json(response, market.Trades(pair).AsEnumerable().Reverse().Select(t => new
                    {
                        timestamp = UnixSeconds(t.Date), tid = t.Id, price = Text(t.Price), amount = Text(t.Amount), exchange = "bitfinex", type = t.Type
                    }));
                    return;
            }
        }

        /// <summary>A refused call: status 400 with the message that CheckErrorMsg reads.</summary>
        private static void Error(StandInResponse response, string message)
        {
            Json(response, new { message = message });
            response.Status = 400;
        }

        private static JObject OrderJson(Order order)
        {
            return JObject.FromObject(new
            {
                id = long.Parse(order.Id),
                symbol = Symbol(order.Pair),
                exchange = "bitfinex",
                price = Text(order.Price),
                avg_execution_price = Text(order.AvgPrice),
                side = order.Side,
                type = "exchange limit",
                timestamp = UnixSeconds(order.Date) + ".0",
                is_live = order.IsOpen,
                is_cancelled = order.Status == "cancelled",
                is_hidden = false,
                was_forced = false,
                original_amount = Text(order.Amount),
                remaining_amount = Text(order.Remaining),
                executed_amount = Text(order.DealAmount)
            });
        }
    }
}
