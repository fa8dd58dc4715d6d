/*
 * STAND-IN dialect of btc-e.com, written from BtcEMarketAPI: public /api/2/{pair}/ticker, depth
 * and trades for pairs such as btc_usd; /tapi form POSTs (getInfo, ActiveOrders, OrderList,
 * Trade, CancelOrder) with the key in the Key header, the lower-case hex HMAC-SHA512 of the whole body in
 * Sign, and a nonce that must grow. Every private answer is {"success":1,"return":...} or
 * {"success":0,"error":...}.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrivaNex.Stubs.ExchangeServer.Dialects
{
    public class BtcEDialect : Dialect
    {
        private const long MaxNonce = 4294967294;
        private readonly object synObj = new object();
        private long lastNonce;

        public override string[] Hosts
        {
            get { return new[] { "btc-e.com" }; }
        }

        /// <summary>The pair named like btc_usd, or null.</summary>
        private static string Pair(Exchange market, string name)
        {
            string[] parts = (name ?? "").Split('_');
            return parts.Length == 2 ? market.FindPair(parts[0], parts[1]) : null;
        }

        private static string Name(string pair)
        {
            return pair.Replace("/", "_").ToLowerInvariant();
        }

        public override void Handle(StandInRequest request, StandInResponse response)
        {
            Exchange market = State.GetExchange("btc-e");
            string[] parts = request.Path.Trim('/').Split('/');
            if (parts.Length == 4 && parts[0] == "api" && parts[1] == "2")
            {
                string pair = Pair(market, parts[2]);
                if (pair == null)
                {
                    Json(response, new { error = "invalid pair" });
                    return;
                }
                Public(market, parts[3], pair, response);
                return;
            }
            if (request.Path.TrimEnd('/') != "/tapi")
            {
                NotFound(response);
                return;
            }

            if (request.Method != "POST" || request.Headers["Key"] != market.Account.AccessKey)
            {
                Error(response, "invalid api key");
                return;
            }
            if (request.Headers["Sign"] != Hmac("HMACSHA512", market.Account.SecretKey, request.Body))
            {
                Error(response, "invalid sign");
                return;
            }
            long nonce;
            lock (synObj)
            {
                if (!long.TryParse(request.Form["nonce"], out nonce) || nonce <= lastNonce || nonce > MaxNonce)
                {
                    Error(response, "invalid nonce parameter; on key:" + lastNonce + ", you sent:'" + request.Form["nonce"] + "', you should send:" + (lastNonce + 1));
                    return;
                }
                lastNonce = nonce;
            }
            Order order;
            switch (request.Form["method"])
            {
                case "getInfo":
                    // The rights are fixed in this stub (info and trade on, withdraw off), while
                    // the live service reports what the key in use is allowed to do.
                    Success(response, new
                    {
                        funds = Funds(market),
                        rights = new { info = 1, trade = 1, withdraw = 0 },
                        transaction_count = 0,
                        open_orders = market.OwnOrders(null, true).Count,
                        server_time = UnixSeconds(DateTime.Now)
                    });
                    return;
                case "ActiveOrders":
                case "OrderList":
                    // ActiveOrders lists the open orders with what remains of each; OrderList lists
                    // the newest count orders of every status with their whole amount.
                    bool active = request.Form["method"] == "ActiveOrders";
                    string only = request.Form["pair"] == null ? null : Pair(market, request.Form["pair"]);
                    if (request.Form["pair"] != null && only == null)
                    {
                        Error(response, "invalid pair");
                        return;
                    }
                    List<Order> listed = market.OwnOrders(only, active).Take(active ? int.MaxValue : (int)Number(request.Form["count"] ?? "1000")).ToList();
                    if (listed.Count == 0)
                    {
                        Error(response, "no orders");
                        return;
                    }
                    Success(response, listed.ToDictionary(o => o.Id, o => new
                    {
                        pair = Name(o.Pair),
                        type = o.Side,
                        amount = active ? o.Remaining : o.Amount,
                        rate = o.Price,
                        timestamp_created = UnixSeconds(o.Date),
                        status = active ? 0 : Array.IndexOf(new[] { "open", "closed", "cancelled", "partly" }, o.Status)
                    }));
                    return;
                case "Trade":
                    string pair = Pair(market, request.Form["pair"]);
                    if (pair == null)
                    {
                        Error(response, "invalid pair");
                        return;
                    }
                    string side = request.Form["type"], error;
                    order = market.Place(pair, side, Number(request.Form["rate"]), Number(request.Form["amount"]), out error);
                    if (order == null)
                    {
                        Error(response, error != "insufficient funds" ? error
                            : side == "buy" ? "It is not enough " + Exchange.Second(pair) + " for purchase" : "It is not enough " + Exchange.First(pair) + " in the account for sale.");
                        return;
                    }
                    // An order that fills at once has no id left to look up: the site answers 0.
                    Success(response, new
                    {
                        received = side == "buy" ? order.DealAmount : order.DealMoney,
                        remains = order.Remaining,
                        order_id = order.IsOpen ? long.Parse(order.Id) : 0,
                        funds = Funds(market)
                    });
                    return;
                case "CancelOrder":
                    order = market.FindOrder(request.Form["order_id"]);
                    if (order == null)
                    {
                        Error(response, "invalid order");
                        return;
                    }
                    if (!market.Cancel(order.Id))
                    {
                        Error(response, "bad status");
                        return;
                    }
                    Success(response, new { order_id = long.Parse(order.Id), funds = Funds(market) });
                    return;
            }
            Error(response, "invalid method");
        }

        private static void Public(Exchange market, string method, string pair, StandInResponse response)
        {
            switch (method)
            {
                case "ticker":
                    // buy is what one pays buying now (the lowest ask), sell what one gets selling (the highest bid).
                    Ticker ticker = market.Ticker(pair);
                    double money = market.Trades(pair).Where(t => t.Date > DateTime.Now.AddDays(-1)).Sum(t => t.Price * t.Amount);
                    Json(response, new
                    {
                        ticker = new
                        {
                            high = ticker.High, low = ticker.Low, avg = Math.Round((ticker.High + ticker.Low) / 2, 8),
                            vol = Math.Round(money, 8), vol_cur = ticker.Volume, last = ticker.Last,
                            buy = ticker.Ask, sell = ticker.Bid, updated = UnixSeconds(DateTime.Now), server_time = UnixSeconds(DateTime.Now)
                        }
                    });
                    return;
                case "depth":
                    Json(response, new
                    {
                        asks = market.Asks(pair).Select(l => new[] { l.Price, l.Amount }),
                        bids = market.Bids(pair).Select(l => new[] { l.Price, l.Amount })
                    });
                    return;
                case "trades":
                    // Newest first; the taker's buy is a bid.
                    Json(response, market.Trades(pair).AsEnumerable().Reverse().Select(t => new
                    {
                        date = UnixSeconds(t.Date), price = t.Price, amount = t.Amount, tid = t.Id,
                        price_currency = Exchange.Second(pair), item = Exchange.First(pair), trade_type = t.Type == "buy" ? "bid" : "ask"
                    }));
                    return;
            }
            Json(response, new { error = "invalid method" });
        }

        /// <summary>Free amounts only, by lower-case currency, as getInfo, Trade and CancelOrder send them.</summary>
        private static Dictionary<string, double> Funds(Exchange market)
        {
            return market.Balances.Keys.ToList().ToDictionary(c => c.ToLowerInvariant(), c => market.GetBalance(c).Free);
        }

        private static void Success(StandInResponse response, object result)
        {
            Json(response, new Dictionary<string, object> { { "success", 1 }, { "return", result } });
        }

        private static void Error(StandInResponse response, string message)
        {
            Json(response, new { success = 0, error = message });
        }
    }
}
