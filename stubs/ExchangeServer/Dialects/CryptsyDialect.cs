/*
 * STAND-IN dialect of pubapi.cryptsy.com and api.cryptsy.com, written from CryptsyMarketAPI:
 * public singlemarketdata (last price, volume, recent trades newest first, book) and
 * singleorderdata (book) by market id; getinfo, myorders, allmyorders, createorder and cancelorder
 * as form POSTs to /api with the public key in the Key header and in Sign the HMAC-SHA512 of the
 * form keyed with the private key. Times are written in the server's zone, EST (UTC-5).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BrivaNex.Stubs.ExchangeServer.Dialects
{
    public class CryptsyDialect : Dialect
    {
        /// <summary>The market ids CryptsyMarketAPI names its pairs by.</summary>
        private static readonly Dictionary<string, string> MarketIds = new Dictionary<string, string>
        {
            { "2", "BTC/USD" },
            { "3", "LTC/BTC" },
            { "132", "DOGE/BTC" }
        };

        public override string[] Hosts
        {
            get { return new[] { "pubapi.cryptsy.com", "api.cryptsy.com" }; }
        }

        private static new string Text(double value)
        {
            return value.ToString("0.00000000", CultureInfo.InvariantCulture);
        }

        private static string EstTime(DateTime date)
        {
            return date.ToUniversalTime().AddHours(-5).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>The pair of a market id that this market trades, or null.</summary>
        private static string PairOf(Exchange market, string marketId)
        {
            string pair;
            return marketId != null && MarketIds.TryGetValue(marketId, out pair) && market.Pairs.Contains(pair) ? pair : null;
        }

        private static string MarketIdOf(string pair)
        {
            return MarketIds.First(kv => kv.Value == pair).Key;
        }

        public override void Handle(StandInRequest request, StandInResponse response)
        {
            Exchange market = State.GetExchange("cryptsy");
            if (request.Host == "pubapi.cryptsy.com")
            {
                Public(market, request, response);
                return;
            }
            if (request.Path != "/api")
            {
                NotFound(response);
                return;
            }

            string sign = Hmac("HMACSHA512", market.Account.SecretKey, request.Body);
            // Cryptsy refuses a private call whose nonce is not higher than the one before; this
            // stub checks only the method, the Key header and the Sign header and never reads
            // nonce, so a correctly signed body can be sent again and is answered again.
            if (request.Method != "POST" || request.Headers["Key"] != market.Account.AccessKey || request.Headers["Sign"] != sign)
            {
                Error(response, "Unable to Authorize Request - Check Your Post Data");
                return;
            }
            string pair = PairOf(market, request.Form["marketid"]);
            switch (request.Form["method"])
            {
                case "getinfo":
                    List<string> currencies = market.Balances.Keys.ToList();
                    Json(response, new
                    {
                        success = "1",
                        @return = new
                        {
                            balances_available = currencies.ToDictionary(c => c, c => Text(market.GetBalance(c).Free)),
                            balances_hold = currencies.ToDictionary(c => c, c => Text(market.GetBalance(c).Frozen)),
                            servertimestamp = UnixSeconds(DateTime.Now),
                            servertimezone = "EST",
                            serverdatetime = EstTime(DateTime.Now),
                            openordercount = market.OwnOrders(null, true).Count
                        }
                    });
                    return;
                case "myorders":
                    if (pair == null)
                    {
                        Error(response, "Invalid Market ID");
                        return;
                    }
                    Json(response, new { success = "1", @return = market.OwnOrders(pair, true).Select(o => OrderJson(o, false)) });
                    return;
                case "allmyorders":
                    Json(response, new { success = "1", @return = market.OwnOrders(null, true).Where(o => MarketIds.ContainsValue(o.Pair)).Select(o => OrderJson(o, true)) });
                    return;
                case "createorder":
                    string side = request.Form["ordertype"] == "Buy" ? "buy" : request.Form["ordertype"] == "Sell" ? "sell" : null;
                    string error;
                    Order order = market.Place(pair, side, Number(request.Form["price"]), Number(request.Form["quantity"]), out error);
                    if (order == null)
                    {
                        Error(response, error == "insufficient funds"
                            ? "Insufficient " + (side == "buy" ? Exchange.Second(pair) : Exchange.First(pair)) + " in account to complete this order."
                            : "Invalid order parameters: " + error);
                        return;
                    }
                    Json(response, new
                    {
                        success = "1",
                        orderid = order.Id,
                        moreinfo = "Your " + request.Form["ordertype"] + " order has been placed for " + Text(order.Amount) + " " + Exchange.First(pair) + " @ " + Text(order.Price) + " " + Exchange.Second(pair) + " each. Order ID: " + order.Id
                    });
                    return;
                case "cancelorder":
                    if (market.Cancel(request.Form["orderid"]))
                    {
                        Json(response, new { success = "1", @return = "Your order #" + request.Form["orderid"] + " has been cancelled." });
                        return;
                    }
                    Error(response, "Unable to cancel order #" + request.Form["orderid"]);
                    return;
            }
            NotFound(response);
        }

        /// <summary>GET /api.php?method=singlemarketdata|singleorderdata&amp;marketid=ID.</summary>
        private static void Public(Exchange market, StandInRequest request, StandInResponse response)
        {
            string method = request.Query["method"];
            string pair = PairOf(market, request.Query["marketid"]);
            if (request.Path != "/api.php" || (method != "singlemarketdata" && method != "singleorderdata"))
            {
                NotFound(response);
                return;
            }
            if (pair == null)
            {
                Error(response, "Invalid Market ID");
                return;
            }

            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "marketid", MarketIdOf(pair) },
                { "label", pair },
                { "primarycode", Exchange.First(pair) },
                { "secondarycode", Exchange.Second(pair) },
                { "sellorders", market.Asks(pair).Select(LevelJson) },
                { "buyorders", market.Bids(pair).Select(LevelJson) }
            };
            Dictionary<string, object> byCode = new Dictionary<string, object> { { Exchange.First(pair), data } };
            if (method == "singleorderdata")
            {
                Json(response, new { success = 1, @return = byCode });
                return;
            }
            Ticker ticker = market.Ticker(pair);
            List<Trade> trades = market.Trades(pair);
            data["lasttradeprice"] = Text(ticker.Last);
            data["volume"] = Text(ticker.Volume);
            data["lasttradetime"] = trades.Count > 0 ? EstTime(trades.Last().Date) : null;
            data["recenttrades"] = trades.AsEnumerable().Reverse().Take(100).Select(t => new
            {
                id = t.Id.ToString(),
                time = EstTime(t.Date),
                price = Text(t.Price),
                quantity = Text(t.Amount),
                total = Text(t.Price * t.Amount)
            });
            Json(response, new { success = 1, @return = new { markets = byCode } });
        }

        /// <summary>Errors come as success 0 with the text in error, which CheckErrorMsg reads.</summary>
        private static void Error(StandInResponse response, string message)
        {
            Json(response, new { success = "0", error = message });
        }

        private static object LevelJson(Level level)
        {
            return new { price = Text(level.Price), quantity = Text(level.Amount), total = Text(level.Price * level.Amount) };
        }

        /// <summary>quantity is what is left, orig_quantity what was ordered; allmyorders adds marketid.</summary>
        private static object OrderJson(Order order, bool withMarket)
        {
            Dictionary<string, object> json = new Dictionary<string, object>
            {
                { "orderid", order.Id },
                { "created", EstTime(order.Date) },
                { "ordertype", order.Side == "buy" ? "Buy" : "Sell" },
                { "price", Text(order.Price) },
                { "quantity", Text(order.Remaining) },
                { "orig_quantity", Text(order.Amount) },
                { "total", Text(order.Price * order.Remaining) }
            };
            if (withMarket)
            {
                json["marketid"] = MarketIdOf(order.Pair);
            }
            return json;
        }
    }
}
