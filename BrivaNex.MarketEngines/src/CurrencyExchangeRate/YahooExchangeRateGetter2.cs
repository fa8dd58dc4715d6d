/*
 * Posts a form carrying both normalized codes to a rate endpoint through HttpHelper and reads the
 * price from the JSON reply.
 */
using System;
using System.Linq;
using BrivaNex.Utility;
using Newtonsoft.Json.Linq;
using BrivaNex.MarketEngines.Model;

namespace BrivaNex.MarketEngines.CurrencyExchangeRate
{
    public class YahooExchangeRateGetter2 : IExchangeRateGetter
    {

        #region IExchangeRateGetter 成员

        public double GetExchangeRate(CurrencyType firstCurrency, CurrencyType secondCurrency)
        {
            string getExchangeRateUrl = "https://hk.finance.yahoo.com/connection/currency-investing";
            // Each code fills two fields, because {0} and {1} each appear twice in the format.
            string postData = string.Format("currencyfrInput1={0}&currencySym1={0}&currencyName1=&currencyfrInput2={1}&currencySym2={1}&currencyName2=&currencyInput=flatrates", ExchangeRateHelper.GetCurrencyString(firstCurrency), ExchangeRateHelper.GetCurrencyString(secondCurrency));
            HttpHelper httpHelper = new HttpHelper();
            // Expect100Continue is false so the request does not wait for a 100 Continue reply
            // before sending the form body.
            HttpItem httpItem = new HttpItem()
            {
                ContentType = "application/x-www-form-urlencoded",
                URL = getExchangeRateUrl,
                Method = "POST",
                PostDataType = PostDataType.String,
                Postdata = postData,
                Expect100Continue = false
            };
            HttpResult httpResult = httpHelper.GetHtml(httpItem);
            
            JObject jsonResult = JObject.Parse(httpResult.Html);
            // Takes the first entry of list.resources. First() throws when that list is empty, and
            // a missing key gives null, so the next lookup throws.
            var price = jsonResult["list"]["resources"].Children().First()["resource"]["fields"]["price"];
            return (double)price;
        }

        #endregion
    }
}
