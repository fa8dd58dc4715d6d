/*
 * STAND-IN dialect of www.bitstamp.net, written from BitStampMarketAPI: public ticker, order_book
 * and transactions for BTC/USD; balance, open_orders, buy, sell and cancel_order as form POSTs
 * signed with key, nonce and the upper-case HMAC-SHA256 of nonce + customer id + key.
 */
using System.Globalization;
using System.Linq;

namespace BrivaNex.Stubs.ExchangeServer.Dialects
{
    public class BitStampDialect : Dialect
    {
        private const string Pair = "BTC/USD";

        public override string[] Hosts
        {
            get { return new[] { "www.bitstamp.net" }; }
        }

        public override void Handle(StandInRequest request, StandInResponse response)
        {
            Exchange market = State.GetExchange("bitstamp");
            string method = request.Path.Trim('/').Replace("api/", "");
            switch (method)
            {
                case "ticker":
                    Ticker ticker = market.Ticker(Pair);
                    Json(response, new { last = Text(ticker.Last), high = Text(ticker.High), low = Text(ticker.Low), volume = Text(ticker.Volume), bid = Text(ticker.Bid), ask = Text(ticker.Ask) });
                    return;
                case "order_book":
                    Json(response, new
                    {
                        timestamp = UnixSeconds(System.DateTime.Now).ToString(),
                        bids = market.Bids(Pair).Select(l => new[] { Text(l.Price), Text(l.Amount) }),
                        asks = market.Asks(Pair).Select(l => new[] { Text(l.Price), Text(l.Amount) })
                    });
                    return;
                case "transactions":
                    Json(response, market.Trades(Pair).AsEnumerable().Reverse().Select(t => new { date = UnixSeconds(t.Date).ToString(), tid = t.Id, price = Text(t.Price), amount = Text(t.Amount) }));
                    return;
            }

            string signature = Hmac("HMACSHA256", market.Account.SecretKey, request.Form["nonce"] + market.Account.UserName + market.Account.AccessKey).ToUpperInvariant();
            if (request.Method != "POST" || request.Form["key"] != market.Account.AccessKey)
            {
                Json(response, new { error = "API key not found" });
                return;
            }
            if (request.Form["signature"] != signature)
            {
                Json(response, new { error = "Invalid signature" });
                return;
            }
            switch (method)
            {
                case "balance":
                    Balance btc = market.GetBalance("BTC"), usd = market.GetBalance("USD");
                    // The fee is always the fixed text 0.5000 in this stub, while the live service
                    // reports the account's own trading fee.
                    Json(response, new
                    {
                        btc_available = Text(btc.Free), btc_reserved = Text(btc.Frozen), btc_balance = Text(btc.Free + btc.Frozen),
                        usd_available = Text(usd.Free), usd_reserved = Text(usd.Frozen), usd_balance = Text(usd.Free + usd.Frozen),
                        fee = "0.5000"
                    });
                    return;
                case "open_orders":
                    Json(response, market.OwnOrders(Pair, true).Select(OrderJson));
                    return;
                case "buy":
                case "sell":
                    string error;
                    Order order = market.Place(Pair, method, Number(request.Form["price"]), Number(request.Form["amount"]), out error);
                    if (order == null)
                    {
                        Error(response, error == "insufficient funds" ? "You have only " + Text(market.GetBalance(method == "buy" ? "USD" : "BTC").Free) + (method == "buy" ? " USD" : " BTC") + " available. Check your account balance for details." : "Invalid price or amount.");
                        return;
                    }
                    Json(response, OrderJson(order));
                    return;
                case "cancel_order":
                    if (market.Cancel(request.Form["id"]))
                    {
                        response.Body = "true";
                        return;
                    }
                    Error(response, "Order not found");
                    return;
            }
            NotFound(response);
        }

        /// <summary>
        /// Refused orders and cancels come as an object whose __all__ holds the text; a refused key
        /// or signature comes as plain text in error. CheckErrorMsg reads both.
        /// </summary>
        private static void Error(StandInResponse response, string message)
        {
            Json(response, new { error = new { __all__ = message } });
        }

        private static object OrderJson(Order order)
        {
            return new { id = long.Parse(order.Id), datetime = order.Date.ToString("yyyy-MM-dd HH:mm:ss"), type = order.Side == "buy" ? 0 : 1, price = Text(order.Price), amount = Text(order.Remaining) };
        }
    }
}
