/*
 * Fetches an HTML rate page for the two normalized codes with a GET, then reads the number from a
 * fixed table cell using HtmlAgilityPack.
 */
using System.Linq;
using BrivaNex.Utility;
using HtmlAgilityPack;
using BrivaNex.MarketEngines.Model;

namespace BrivaNex.MarketEngines.CurrencyExchangeRate
{
    public class IP138ExchangeRateGetter : IExchangeRateGetter
    {

        #region IExchangeRateGetter 成员

        public double GetExchangeRate(CurrencyType firstCurrency, CurrencyType secondCurrency)
        {
            string exchangeRateUrl = string.Format("http://qq.ip138.com/hl.asp?from={0}&to={1}&q=100",
                                                        ExchangeRateHelper.GetCurrencyString(firstCurrency),
                                                        ExchangeRateHelper.GetCurrencyString(secondCurrency));
            string text = WebPageGetter.GetWebPage(exchangeRateUrl, "get", false);

            HtmlDocument rateHtmlDocument = new HtmlDocument();
            rateHtmlDocument.LoadHtml(text);

            // Finds the td holding the label and climbs from the td through its tr to the element
            // whose rows the next line indexes; with no match SelectSingleNode gives null and this
            // line throws.
            HtmlNode rateTableNode = rateHtmlDocument.DocumentNode.SelectSingleNode("//td[text()[contains(.,'当前汇率')]]").ParentNode.ParentNode;
            // XPath positions start at 1, so this is the third row and second cell.
            HtmlNode rateNode = rateTableNode.SelectSingleNode("./tr[3]/td[2]");
            // Text that is not a number throws, and ExchangeRateHelper counts that as a failed
            // attempt.
            return double.Parse(rateNode.InnerText);
        }

        #endregion
    }
}
