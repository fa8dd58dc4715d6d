/*
 * STAND-IN: base of one site's dialect. A subclass names the hosts it serves and answers each
 * request from State in the shapes that site's connector parses, checking private calls the way
 * that site does.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace BrivaNex.Stubs.ExchangeServer
{
    public abstract class Dialect
    {
        public ServerState State { get; set; }

        /// <summary>The real host names this dialect answers for, such as www.bitstamp.net.</summary>
        public abstract string[] Hosts { get; }

        public abstract void Handle(StandInRequest request, StandInResponse response);

        protected static void Json(StandInResponse response, object value)
        {
            response.ContentType = "application/json; charset=utf-8";
            response.Body = JsonConvert.SerializeObject(value);
        }

        protected static void NotFound(StandInResponse response)
        {
            response.Status = 404;
            response.ContentType = "text/plain; charset=utf-8";
            response.Body = "not found";
        }

        /// <summary>Lower-case hex HMAC, as MarketAPIBase.GetHMACHash computes it.</summary>
        protected static string Hmac(string algorithm, string secret, string text)
        {
            using (HMAC hmac = HMAC.Create(algorithm))
            {
                hmac.Key = Encoding.ASCII.GetBytes(secret ?? "");
                return Hex(hmac.ComputeHash(Encoding.ASCII.GetBytes(text)));
            }
        }

        protected static string Hex(byte[] bytes)
        {
            StringBuilder result = new StringBuilder();
            foreach (byte b in bytes)
            {
                result.Append(b.ToString("x2"));
            }
            return result.ToString();
        }

        /// <summary>A number as the sites write it in text: invariant culture, up to eight decimals.</summary>
        protected static string Text(double value)
        {
            return value.ToString("0.########", CultureInfo.InvariantCulture);
        }

        /// <summary>Parses a number sent as text in the invariant culture; NaN when it is not one.</summary>
        protected static double Number(string text)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : double.NaN;
        }

        /// <summary>A pair's book as [price, amount] arrays: asks from the highest price down, bids from the highest down.</summary>
        protected static object DepthDown(Exchange market, string pair)
        {
            return new
            {
                asks = market.Asks(pair).AsEnumerable().Reverse().Select(l => new[] { l.Price, l.Amount }),
                bids = market.Bids(pair).Select(l => new[] { l.Price, l.Amount })
            };
        }

        protected static long UnixSeconds(DateTime date)
        {
            return (long)(date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}
