/*
 * STAND-IN state and matching engine behind every dialect. Loaded from JSON:
 * {
 *   "rates":   { "USD/CNY": 6.2, ... },                       // 1 USD = 6.2 CNY
 *   "markets": { "<market code>": {
 *       "account":  { "accessKey", "secretKey", "userName", "password", "tradePassword" },
 *       "captcha":  "4821",                                     // only where the site demands one
 *       "balances": { "BTC": 10, "CNY": 50000 },                // free amounts
 *       "books":    { "BTC/CNY": { "asks": [[price, amount], ...], "bids": [[price, amount], ...] } },
 *       "trades":   { "BTC/CNY": [[price, amount, "buy"|"sell", secondsAgo], ...] } } }
 * }
 * Book orders belong to other traders. An order of the account reserves its funds, fills at once
 * against crossing orders of others at their price (moving the account's balances and recording
 * a trade) and rests with what is left; a cancel gives back what is still reserved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BrivaNex.Stubs.ExchangeServer
{
    public class Account
    {
        public string AccessKey, SecretKey, UserName, Password, TradePassword;
    }

    public class Balance
    {
        public double Free, Frozen;
    }

    public class Order
    {
        public string Id;
        /// <summary>FIRST/SECOND, such as BTC/CNY.</summary>
        public string Pair;
        /// <summary>buy or sell.</summary>
        public string Side;
        public double Price, Amount, Remaining, DealMoney;
        /// <summary>open, partly, closed or cancelled.</summary>
        public string Status;
        public DateTime Date;
        public bool Own;

        public double DealAmount { get { return Math.Round(Amount - Remaining, 8); } }
        public double AvgPrice { get { return DealAmount > 0 ? Math.Round(DealMoney / DealAmount, 8) : 0; } }
        public bool IsOpen { get { return Status == "open" || Status == "partly"; } }
    }

    public class Trade
    {
        public long Id;
        public string Pair;
        public double Price, Amount;
        /// <summary>The taker's side: buy or sell.</summary>
        public string Type;
        public DateTime Date;
    }

    public class Level
    {
        public double Price, Amount;
    }

    public class Ticker
    {
        public double High, Low, Last, Bid, Ask, Volume;
    }

    public class Exchange
    {
        private readonly object synObj = new object();
        private readonly List<Order> orders = new List<Order>();
        private readonly List<Trade> trades = new List<Trade>();
        private long nextId = 1000;

        public string Code;
        public Account Account = new Account();
        public string Captcha;
        public List<string> Pairs = new List<string>();
        public Dictionary<string, Balance> Balances = new Dictionary<string, Balance>(StringComparer.OrdinalIgnoreCase);

        public static string First(string pair) { return pair.Split('/')[0]; }
        public static string Second(string pair) { return pair.Split('/')[1]; }

        /// <summary>The pair named by FIRST and SECOND in any casing, or null when the market has none.</summary>
        public string FindPair(string first, string second)
        {
            return Pairs.FirstOrDefault(p => string.Equals(p, first + "/" + second, StringComparison.OrdinalIgnoreCase));
        }

        public Balance GetBalance(string currency)
        {
            lock (synObj)
            {
                Balance balance;
                if (!Balances.TryGetValue(currency, out balance))
                {
                    balance = Balances[currency.ToUpperInvariant()] = new Balance();
                }
                return balance;
            }
        }

        private void Move(string currency, double free, double frozen)
        {
            Balance balance = GetBalance(currency);
            balance.Free = Math.Round(balance.Free + free, 8);
            balance.Frozen = Math.Round(balance.Frozen + frozen, 8);
        }

        /// <summary>
        /// The book orders of other traders change only when an order of the account fills them,
        /// unlike a real market, where other traders keep adding, filling and cancelling orders.
        /// </summary>
        public void AddOther(string pair, string side, double price, double amount)
        {
            orders.Add(new Order { Id = (nextId++).ToString(), Pair = pair, Side = side, Price = price, Amount = amount, Remaining = amount, Status = "open", Date = DateTime.Now, Own = false });
        }

        public void AddTrade(string pair, double price, double amount, string type, DateTime date)
        {
            trades.Add(new Trade { Id = nextId++, Pair = pair, Price = price, Amount = amount, Type = type, Date = date });
        }

        /// <summary>Places an order of the account. Returns null with error set when it is refused.</summary>
        public Order Place(string pair, string side, double price, double amount, out string error)
        {
            lock (synObj)
            {
                error = null;
                if (pair == null || !Pairs.Contains(pair) || (side != "buy" && side != "sell"))
                {
                    error = "invalid pair or side";
                    return null;
                }
                if (!(price > 0) || !(amount > 0))
                {
                    error = "invalid price or amount";
                    return null;
                }
                string payCurrency = side == "buy" ? Second(pair) : First(pair);
                double reserve = side == "buy" ? Math.Round(price * amount, 8) : amount;
                if (GetBalance(payCurrency).Free + 1e-9 < reserve)
                {
                    error = "insufficient funds";
                    return null;
                }
                Move(payCurrency, -reserve, reserve);
                Order order = new Order { Id = (nextId++).ToString(), Pair = pair, Side = side, Price = price, Amount = amount, Remaining = amount, Status = "open", Date = DateTime.Now, Own = true };
                orders.Add(order);

                IEnumerable<Order> candidates = orders.Where(o => !o.Own && o.IsOpen && o.Pair == pair && o.Side != side
                    && (side == "buy" ? o.Price <= price : o.Price >= price));
                IOrderedEnumerable<Order> crossing = side == "buy" ? candidates.OrderBy(o => o.Price) : candidates.OrderByDescending(o => o.Price);
                foreach (Order resting in crossing.ThenBy(o => o.Date).ToList())
                {
                    double fill = Math.Min(order.Remaining, resting.Remaining);
                    if (side == "buy")
                    {
                        Move(Second(pair), Math.Round(fill * (price - resting.Price), 8), -Math.Round(fill * price, 8));
                        Move(First(pair), fill, 0);
                    }
                    else
                    {
                        Move(First(pair), 0, -fill);
                        Move(Second(pair), Math.Round(fill * resting.Price, 8), 0);
                    }
                    Fill(resting, fill, resting.Price);
                    Fill(order, fill, resting.Price);
                    AddTrade(pair, resting.Price, fill, side, DateTime.Now);
                    if (order.Remaining <= 0)
                    {
                        break;
                    }
                }
                return order;
            }
        }

        private static void Fill(Order order, double fill, double price)
        {
            order.Remaining = Math.Round(order.Remaining - fill, 8);
            order.DealMoney = Math.Round(order.DealMoney + fill * price, 8);
            order.Status = order.Remaining <= 0 ? "closed" : "partly";
        }

        /// <summary>Cancels an open order of the account and gives back what it still reserves.</summary>
        public bool Cancel(string id)
        {
            lock (synObj)
            {
                Order order = FindOrder(id);
                if (order == null || !order.IsOpen)
                {
                    return false;
                }
                if (order.Side == "buy")
                {
                    double reserved = Math.Round(order.Remaining * order.Price, 8);
                    Move(Second(order.Pair), reserved, -reserved);
                }
                else
                {
                    Move(First(order.Pair), order.Remaining, -order.Remaining);
                }
                order.Status = "cancelled";
                return true;
            }
        }

        /// <summary>An order of the account by id, or null.</summary>
        public Order FindOrder(string id)
        {
            lock (synObj)
            {
                return orders.FirstOrDefault(o => o.Own && o.Id == id);
            }
        }

        /// <summary>The account's orders, newest first; pair null means every pair.</summary>
        public List<Order> OwnOrders(string pair, bool openOnly)
        {
            lock (synObj)
            {
                return orders.Where(o => o.Own && (pair == null || o.Pair == pair) && (!openOnly || o.IsOpen)).Reverse().ToList();
            }
        }

        /// <summary>Open orders of one side summed by price: asks from the lowest up, bids from the highest down.</summary>
        public List<Level> Depth(string pair, string side)
        {
            lock (synObj)
            {
                var levels = orders.Where(o => o.IsOpen && o.Pair == pair && o.Side == side)
                    .GroupBy(o => o.Price)
                    .Select(g => new Level { Price = g.Key, Amount = Math.Round(g.Sum(o => o.Remaining), 8) });
                return (side == "sell" ? levels.OrderBy(l => l.Price) : levels.OrderByDescending(l => l.Price)).ToList();
            }
        }

        public List<Level> Asks(string pair) { return Depth(pair, "sell"); }
        public List<Level> Bids(string pair) { return Depth(pair, "buy"); }

        /// <summary>Trades of the pair, oldest first.</summary>
        public List<Trade> Trades(string pair)
        {
            lock (synObj)
            {
                return trades.Where(t => t.Pair == pair).OrderBy(t => t.Date).ThenBy(t => t.Id).ToList();
            }
        }

        public Ticker Ticker(string pair)
        {
            List<Trade> list = Trades(pair).Where(t => t.Date > DateTime.Now.AddDays(-1)).ToList();
            List<Level> asks = Asks(pair), bids = Bids(pair);
            return new Ticker
            {
                High = list.Count > 0 ? list.Max(t => t.Price) : 0,
                Low = list.Count > 0 ? list.Min(t => t.Price) : 0,
                Last = list.Count > 0 ? list.Last().Price : 0,
                Volume = Math.Round(list.Sum(t => t.Amount), 8),
                Bid = bids.Count > 0 ? bids[0].Price : 0,
                Ask = asks.Count > 0 ? asks[0].Price : 0
            };
        }
    }

    public class ServerState
    {
        public Dictionary<string, Exchange> Markets = new Dictionary<string, Exchange>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, double> Rates = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);

        public Exchange GetExchange(string code)
        {
            Exchange market;
            return Markets.TryGetValue(code, out market) ? market : null;
        }

        /// <summary>How many TO one FROM buys: stored directly, inverted, or through one common currency; 0 when unknown.</summary>
        public double Rate(string from, string to)
        {
            if (string.Equals(from, to, StringComparison.OrdinalIgnoreCase))
            {
                return 1;
            }
            double direct = DirectRate(from, to);
            if (direct > 0)
            {
                return direct;
            }
            foreach (string key in Rates.Keys)
            {
                foreach (string via in key.Split('/'))
                {
                    double first = DirectRate(from, via), second = DirectRate(via, to);
                    if (first > 0 && second > 0)
                    {
                        return Math.Round(first * second, 8);
                    }
                }
            }
            return 0;
        }

        private double DirectRate(string from, string to)
        {
            double rate;
            if (Rates.TryGetValue(from + "/" + to, out rate))
            {
                return rate;
            }
            if (Rates.TryGetValue(to + "/" + from, out rate) && rate > 0)
            {
                return Math.Round(1 / rate, 8);
            }
            return 0;
        }

        public static ServerState Load(string json)
        {
            JObject root = JObject.Parse(json);
            ServerState state = new ServerState();
            foreach (JProperty rate in (root["rates"] as JObject ?? new JObject()).Properties())
            {
                state.Rates[rate.Name] = (double)rate.Value;
            }
            foreach (JProperty property in (root["markets"] as JObject ?? new JObject()).Properties())
            {
                JToken marketJson = property.Value;
                Exchange market = new Exchange { Code = property.Name, Captcha = (string)marketJson["captcha"] };
                JToken account = marketJson["account"] ?? new JObject();
                market.Account = new Account
                {
                    AccessKey = (string)account["accessKey"],
                    SecretKey = (string)account["secretKey"],
                    UserName = (string)account["userName"],
                    Password = (string)account["password"],
                    TradePassword = (string)account["tradePassword"]
                };
                foreach (JProperty balance in (marketJson["balances"] as JObject ?? new JObject()).Properties())
                {
                    market.GetBalance(balance.Name).Free = (double)balance.Value;
                }
                foreach (JProperty book in (marketJson["books"] as JObject ?? new JObject()).Properties())
                {
                    string pair = book.Name.ToUpperInvariant();
                    market.Pairs.Add(pair);
                    foreach (JToken ask in book.Value["asks"] ?? new JArray())
                    {
                        market.AddOther(pair, "sell", (double)ask[0], (double)ask[1]);
                    }
                    foreach (JToken bid in book.Value["bids"] ?? new JArray())
                    {
                        market.AddOther(pair, "buy", (double)bid[0], (double)bid[1]);
                    }
                }
                foreach (JProperty list in (marketJson["trades"] as JObject ?? new JObject()).Properties())
                {
                    foreach (JToken trade in list.Value)
                    {
                        market.AddTrade(list.Name.ToUpperInvariant(), (double)trade[0], (double)trade[1], (string)trade[2], DateTime.Now.AddSeconds(-(double)trade[3]));
                    }
                }
                state.Markets[market.Code] = market;
            }
            return state;
        }
    }
}
