/*
 * STAND-IN for the three currency rate sites, written from the rate getters and answered from the
 * state's rate table (ServerState.Rate):
 * - download.finance.yahoo.com/d/quotes.html?s=USDCNY=X&f=l1 (YahooExchangeRateGetter): one line
 *   per symbol with the rate to four decimals, N/A for a symbol that is not two three-letter codes
 *   and =X or whose rate the table does not link;
 * - hk.finance.yahoo.com/connection/currency-investing (YahooExchangeRateGetter2): a form POST of
 *   currencySym1 and currencySym2 answered with list.resources[0].resource.fields.price, and an
 *   empty resources list for an unknown pair;
 * - qq.ip138.com/hl.asp?from=USD&to=CNY&q=100 (IP138ExchangeRateGetter): a GB2312 page with a
 *   table of the query, then the rate table that has the 当前汇率 heading in its second row and the
 *   rate in the second cell of the third row; an unknown pair gets the page without the rate table.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace BrivaNex.Stubs.ExchangeServer.Dialects
{
    public class RateSitesDialect : Dialect
    {
        public override string[] Hosts
        {
            get { return new[] { "download.finance.yahoo.com", "hk.finance.yahoo.com", "qq.ip138.com" }; }
        }

        public override void Handle(StandInRequest request, StandInResponse response)
        {
            switch (request.Host + request.Path)
            {
                case "download.finance.yahoo.com/d/quotes.html":
                    YahooQuotes(request, response);
                    return;
                case "hk.finance.yahoo.com/connection/currency-investing":
                    YahooCurrencyInvesting(request, response);
                    return;
                case "qq.ip138.com/hl.asp":
                    Ip138(request, response);
                    return;
            }
            NotFound(response);
        }

        private void YahooQuotes(StandInRequest request, StandInResponse response)
        {
            StringBuilder lines = new StringBuilder();
            foreach (string symbol in (request.Query["s"] ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Match match = Regex.Match(symbol, "^([A-Za-z]{3})([A-Za-z]{3})=X$");
                double rate = match.Success ? State.Rate(match.Groups[1].Value, match.Groups[2].Value) : 0;
                lines.Append(rate > 0 ? rate.ToString("0.0000", CultureInfo.InvariantCulture) : "N/A").Append("\r\n");
            }
            response.ContentType = "text/plain; charset=utf-8";
            response.Body = lines.ToString();
        }

        private void YahooCurrencyInvesting(StandInRequest request, StandInResponse response)
        {
            string from = request.Form["currencySym1"] ?? "", to = request.Form["currencySym2"] ?? "";
            double rate = request.Method == "POST" && from != "" && to != "" ? State.Rate(from, to) : 0;
            object[] resources = rate > 0
                ? new object[]
                {
                    new
                    {
                        resource = new
                        {
                            classname = "Quote",
                            fields = new { name = from + "/" + to, price = Text(rate), symbol = from + to + "=X", ts = UnixSeconds(DateTime.Now).ToString(), type = "currency", volume = "0" }
                        }
                    }
                }
                : new object[0];
            Json(response, new { list = new { meta = new { type = "resource-list", start = 0, count = resources.Length }, resources = resources } });
        }

        private void Ip138(StandInRequest request, StandInResponse response)
        {
            string from = request.Query["from"] ?? "", to = request.Query["to"] ?? "";
            double amount = Number(request.Query["q"]);
            if (double.IsNaN(amount))
            {
                amount = 1;
            }
            double rate = from != "" && to != "" ? State.Rate(from, to) : 0;
            string result = rate > 0
                ? "<table width=\"500\" border=\"1\" align=\"center\">\r\n"
                    + "<tr><td colspan=\"3\" align=\"center\">" + Text(amount) + " " + from + " 兑换 " + to + "</td></tr>\r\n"
                    + "<tr><td>货币</td><td>当前汇率</td><td>兑换金额</td></tr>\r\n"
                    + "<tr><td>" + from + "/" + to + "</td><td>" + Text(rate) + "</td><td>" + Text(Math.Round(rate * amount, 4)) + "</td></tr>\r\n"
                    + "</table>\r\n"
                : "<p align=\"center\">对不起，没有找到您要查询的货币。</p>\r\n";
            string page = "<html>\r\n<head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=gb2312\"><title>汇率换算</title></head>\r\n<body>\r\n"
                + "<form action=\"hl.asp\" method=\"get\"><input name=\"from\" value=\"" + from + "\"><input name=\"to\" value=\"" + to + "\"><input name=\"q\" value=\"" + Text(amount) + "\"><input type=\"submit\" value=\"换算\"></form>\r\n"
                + "<table><tr><td>从</td><td>" + from + "</td></tr><tr><td>到</td><td>" + to + "</td></tr><tr><td>数量</td><td>" + Text(amount) + "</td></tr></table>\r\n"
                + result + "</body>\r\n</html>";
            response.ContentType = "text/html; charset=gb2312";
            response.Bytes = Encoding.GetEncoding("gb2312").GetBytes(page);
        }
    }
}
