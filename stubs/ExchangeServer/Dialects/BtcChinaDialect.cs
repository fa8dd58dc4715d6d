/*
 * STAND-IN dialect of data.btcchina.com and api.btcchina.com, written from BtcChinaMarketAPI:
 * public /data/ticker (one market, or market=all), /data/orderbook and /data/historydata for
 * markets such as btccny; JSON-RPC POSTs to /api_trade_v1.php (getAccountInfo, getTransactions,
 * getOrder, getOrders, buyOrder2, sellOrder2, cancelOrder) carrying the Json-Rpc-Tonce header and
 * Authorization "Basic base64(accesskey:hash)", where hash is the lower-case HMAC-SHA1 of
 * tonce=..&accesskey=..&requestmethod=post&id=..&method=..&params=.. rebuilt from the body. A wrong
 * key or hash is answered 401 Unauthorized; refused calls answer a JSON-RPC error object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace BrivaNex.Stubs.ExchangeServer.Dialects
{
    public class BtcChinaDialect : Dialect
    {
        public override string[] Hosts
        {
            get { return new[] { "data.btcchina.com", "api.btcchina.com" }; }
        }

        /// <summary>btccny for BTC/CNY.</summary>
        private static string MarketName(string pair)
        {
            return pair.Replace("/", "").ToLowerInvariant();
        }

        /// <summary>The pair a market name such as btccny or BTCCNY stands for; null when there is none.</summary>
        private static string FindPair(Exchange market, string name)
        {
            return market.Pairs.FirstOrDefault(p => string.Equals(MarketName(p), name, StringComparison.OrdinalIgnoreCase));
        }

        public override void Handle(StandInRequest request, StandInResponse response)
        {
            Exchange market = State.GetExchange("btcchina");
            if (request.Host == "data.btcchina.com")
            {
                Public(market, request, response);
                return;
            }
            if (request.Path != "/api_trade_v1.php" || request.Method != "POST")
            {
                NotFound(response);
                return;
            }

            JObject call = JObject.Parse(request.Body);
            string method = (string)call["method"];
            JArray parameters = call["params"] as JArray ?? new JArray();
            string id = (string)call["id"];
            if (!Authorized(market, request, method, parameters, id))
            {
                response.Status = 401;
                response.ContentType = "text/plain; charset=utf-8";
                response.Body = "401 Unauthorized";
                return;
            }
            string pair;
            Order order;
            switch (method)
            {
                case "getAccountInfo":
                    Dictionary<string, object> balance = new Dictionary<string, object>(), frozen = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, Balance> funds in market.Balances.ToList())
                    {
                        balance[funds.Key.ToLowerInvariant()] = Amount(funds.Key, funds.Value.Free);
                        frozen[funds.Key.ToLowerInvariant()] = Amount(funds.Key, funds.Value.Frozen);
                    }
                    // The profile flags are fixed in this stub (trade password on, one-time
                    // password off), while the live service reports the account's own settings.
                    Result(response, id, new { profile = new { username = market.Account.UserName, trade_password_enabled = true, otp_enabled = false }, balance = balance, frozen = frozen });
                    return;
                case "getTransactions":
                    string type = parameters.Count > 0 ? (string)parameters[0] : "all";
                    int limit = parameters.Count > 1 ? (int)parameters[1] : 10;
                    Result(response, id, new
                    {
                        transaction = market.OwnOrders(null, false).Where(o => o.DealAmount > 0)
                            .Select(Transaction).Where(t => type == "all" || (string)t["type"] == type).Take(limit)
                    });
                    return;
                case "getOrder":
                    order = parameters.Count > 0 ? market.FindOrder((string)parameters[0]) : null;
                    pair = parameters.Count > 1 ? FindPair(market, (string)parameters[1]) : null;
                    if (order == null || (parameters.Count > 1 && order.Pair != pair))
                    {
                        Error(response, id, -32025, "Order not found");
                        return;
                    }
                    Result(response, id, new { order = OrderJson(order) });
                    return;
                case "getOrders":
                    bool openOnly = parameters.Count == 0 || (bool)parameters[0];
                    string name = parameters.Count > 1 ? (string)parameters[1] : "btccny";
                    int count = parameters.Count > 2 ? (int)parameters[2] : 1000;
                    Dictionary<string, object> lists = new Dictionary<string, object>();
                    if (string.Equals(name, "ALL", StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (string each in market.Pairs)
                        {
                            lists["order_" + MarketName(each)] = market.OwnOrders(each, openOnly).Take(count).Select(OrderJson);
                        }
                    }
                    else if ((pair = FindPair(market, name)) != null)
                    {
                        lists["order"] = market.OwnOrders(pair, openOnly).Take(count).Select(OrderJson);
                    }
                    else
                    {
                        Error(response, id, -32602, "Invalid params");
                        return;
                    }
                    Result(response, id, lists);
                    return;
                case "buyOrder2":
                case "sellOrder2":
                    string side = method == "buyOrder2" ? "buy" : "sell";
                    pair = parameters.Count > 2 ? FindPair(market, (string)parameters[2]) : FindPair(market, "btccny");
                    string error = "invalid params";
                    order = parameters.Count > 1 && pair != null && parameters[0].Type != JTokenType.Null
                        ? market.Place(pair, side, (double)parameters[0], (double)parameters[1], out error) : null;
                    if (order == null)
                    {
                        if (error == "insufficient funds")
                        {
                            Error(response, id, side == "buy" ? -32003 : -32004, "Insufficient " + (side == "buy" ? Exchange.Second(pair) : Exchange.First(pair)) + " balance");
                            return;
                        }
                        Error(response, id, -32602, "Invalid params");
                        return;
                    }
                    Result(response, id, long.Parse(order.Id));
                    return;
                case "cancelOrder":
                    order = parameters.Count > 0 ? market.FindOrder((string)parameters[0]) : null;
                    if (order == null)
                    {
                        Error(response, id, -32025, "Order not found");
                        return;
                    }
                    if (!market.Cancel(order.Id))
                    {
                        Error(response, id, -32026, "Order already completed");
                        return;
                    }
                    Result(response, id, true);
                    return;
            }
            Error(response, id, -32601, "Method not found");
        }

        /// <summary>
        /// Checks the Authorization header against the account: its access key, and its hash over the
        /// signed query rebuilt from the tonce header and the body, with params joined by commas,
        /// true as 1 and false as nothing.
        /// </summary>
        private static bool Authorized(Exchange market, StandInRequest request, string method, JArray parameters, string id)
        {
            string authorization = request.Headers["Authorization"] ?? "";
            if (!authorization.StartsWith("Basic "))
            {
                return false;
            }
            string credentials;
            try
            {
                credentials = Encoding.ASCII.GetString(Convert.FromBase64String(authorization.Substring(6)));
            }
            catch (FormatException)
            {
                return false;
            }
            int colon = credentials.IndexOf(':');
            if (colon < 0 || credentials.Substring(0, colon) != market.Account.AccessKey)
            {
                return false;
            }
            string values = string.Join(",", parameters.Select(p =>
                p.Type == JTokenType.Boolean ? ((bool)p ? "1" : "") :
                p.Type == JTokenType.Float ? ((double)p).ToString(CultureInfo.InvariantCulture) :
                p.Type == JTokenType.Null ? "" : (string)p));
            string query = "tonce=" + request.Headers["Json-Rpc-Tonce"] + "&accesskey=" + market.Account.AccessKey
                + "&requestmethod=post&id=" + id + "&method=" + method + "&params=" + values;
            return credentials.Substring(colon + 1) == Hmac("HMACSHA1", market.Account.SecretKey, query);
        }

        private void Public(Exchange market, StandInRequest request, StandInResponse response)
        {
            string name = request.Query["market"] ?? "btccny";
            string pair = FindPair(market, name);
            switch (request.Path)
            {
                case "/data/ticker":
                    if (name == "all")
                    {
                        Json(response, market.Pairs.ToDictionary(p => "ticker_" + MarketName(p), p => TickerJson(market, p)));
                        return;
                    }
                    if (pair != null)
                    {
                        Json(response, new { ticker = TickerJson(market, pair) });
                        return;
                    }
                    break;
                case "/data/orderbook":
                    if (pair != null)
                    {
                        // Asks come from the highest price down, bids from the highest down.
                        Json(response, new
                        {
                            asks = market.Asks(pair).AsEnumerable().Reverse().Select(l => new[] { l.Price, l.Amount }),
                            bids = market.Bids(pair).Select(l => new[] { l.Price, l.Amount }),
                            date = UnixSeconds(DateTime.Now)
                        });
                        return;
                    }
                    break;
                case "/data/historydata":
                    if (pair != null)
                    {
                        Json(response, market.Trades(pair).Select(t => new { date = UnixSeconds(t.Date).ToString(), price = t.Price, amount = t.Amount, tid = t.Id.ToString(), type = t.Type }));
                        return;
                    }
                    break;
                default:
                    NotFound(response);
                    return;
            }
            Json(response, new { error = "invalid market" });
        }

        private static object TickerJson(Exchange market, string pair)
        {
            Ticker ticker = market.Ticker(pair);
            List<Trade> day = market.Trades(pair).Where(t => t.Date > DateTime.Now.AddDays(-1)).ToList();
            return new
            {
                high = Text(ticker.High),
                low = Text(ticker.Low),
                buy = Text(ticker.Bid),
                sell = Text(ticker.Ask),
                last = Text(ticker.Last),
                vol = Text(ticker.Volume),
                date = UnixSeconds(DateTime.Now),
                vwap = Text(ticker.Volume > 0 ? Math.Round(day.Sum(t => t.Price * t.Amount) / ticker.Volume, 8) : 0),
                open = Text(day.Count > 0 ? day[0].Price : 0)
            };
        }

        private static object Amount(string currency, double amount)
        {
            return new { currency = currency.ToUpperInvariant(), amount = amount.ToString("0.00000000", CultureInfo.InvariantCulture), amount_integer = ((long)Math.Round(amount * 1e8)).ToString(), amount_decimal = 8 };
        }

        /// <summary>An order as getOrder and getOrders tell it, typed buy or sell as ConvertJTokenToOrder reads it; a partly filled one is still open.</summary>
        private static object OrderJson(Order order)
        {
            return new
            {
                id = long.Parse(order.Id),
                type = order.Side,
                price = Text(order.Price),
                currency = Exchange.Second(order.Pair),
                amount = Text(order.Remaining),
                amount_original = Text(order.Amount),
                date = UnixSeconds(order.Date),
                status = order.IsOpen ? "open" : order.Status
            };
        }

        /// <summary>What a filled order of the account moved: buyltc, sellbtc and so on.</summary>
        private static JObject Transaction(Order order)
        {
            string first = Exchange.First(order.Pair).ToLowerInvariant(), second = Exchange.Second(order.Pair).ToLowerInvariant();
            double sign = order.Side == "buy" ? 1 : -1;
            JObject transaction = new JObject
            {
                { "id", long.Parse(order.Id) },
                { "type", order.Side + first },
                { "btc_amount", "0" },
                { "ltc_amount", "0" },
                { "cny_amount", "0" },
                { "date", UnixSeconds(order.Date) }
            };
            transaction[first + "_amount"] = Text(sign * order.DealAmount);
            transaction[second + "_amount"] = Text(-sign * order.DealMoney);
            return transaction;
        }

        private static void Result(StandInResponse response, string id, object result)
        {
            Json(response, new { result = result, id = id });
        }

        private static void Error(StandInResponse response, string id, int code, string message)
        {
            Json(response, new { error = new { code = code, message = message, id = id }, id = id });
        }
    }
}
