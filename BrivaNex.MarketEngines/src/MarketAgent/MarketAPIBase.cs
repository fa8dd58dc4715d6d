/*
 * Holds the market, account and settings shared by exchange API clients, plus request-building
 * helpers. These cover trade-pair string conversion with a separator each subclass defines, HMAC
 * and plain hashing rendered as lowercase hex, and query strings joined with '&'. The context is
 * set in the constructor and can be replaced later through SetMarketContext.
 */
using BrivaNex.MarketEngines.Model;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace BrivaNex.MarketEngines.MarketAgent
{
    public abstract class MarketAPIBase
    {
        public Market Market { get; set; }
        public MarketAccount MarketAccount { get; set; }
        public MarketSetting MarketSetting { get; set; }
        /// <summary>
        /// Stays empty unless a subclass fills it, since the base IniErrorMsgList does nothing.
        /// </summary>
        protected NameValueCollection ErrorMsgList = new NameValueCollection();

        public MarketAPIBase(Market market, MarketAccount marketAccount, MarketSetting marketSetting)
        {
            SetMarketContext(market, marketAccount, marketSetting);
        }
        public void SetMarketContext(Market market, MarketAccount marketAccount, MarketSetting marketSetting)
        {
            this.Market = market;
            this.MarketAccount = marketAccount;
            this.MarketSetting = marketSetting;
        }

        protected virtual void IniErrorMsgList()
        {
        }

        public virtual TradePair ConvertStringToTradePair(string tradePairStr)
        {
            // Input is upper-cased before parsing, so with '_' as separator 'btc_usdt' and
            // 'BTC_USDT' give the same pair.
            return TradePair.FromString(tradePairStr.ToUpper(), TradePairSplitStr);
        }

        public virtual string ConvertTradePairToString(TradePair tp)
        {
            return tp.ToString(TradePairSplitStr, false);
        }

        protected string GetHMACHash(string algorithm, string secret, string input)
        {
            System.Security.Cryptography.HMAC hmac = System.Security.Cryptography.HMAC.Create(algorithm);
            // Secret and input are both ASCII-encoded, so non-ASCII characters become '?' bytes
            // and change the signature.
            hmac.Key = System.Text.Encoding.ASCII.GetBytes(secret);
            byte[] retVal = hmac.ComputeHash(System.Text.Encoding.ASCII.GetBytes(input));
            return GetHexString(retVal);
        }

        protected byte[] GetHash(string algorithm, byte[] input)
        {
            System.Security.Cryptography.HashAlgorithm hashAlgorithm = System.Security.Cryptography.HashAlgorithm.Create(algorithm);
            return hashAlgorithm.ComputeHash(input);
        }

        protected string GetHash(string algorithm, string input)
        {
            return GetHexString(GetHash(algorithm, System.Text.Encoding.ASCII.GetBytes(input)));
        }

        protected string GetHexString(byte[] bytes)
        {
            StringBuilder result = new StringBuilder();
            foreach (byte b in bytes)
                result.Append(b.ToString("x2"));
            return result.ToString();
        }

        protected string BuildQueryString(NameValueCollection parameters)
        {
            return BuildQueryString(parameters, false);
        }

        protected string BuildQueryString(NameValueCollection parameters, bool sort)
        {
            List<string> values = new List<string>();
            foreach (string name in parameters)
                values.Add(name + "=" + parameters[name]);
            if (sort)
                values.Sort();
            return String.Join("&", values.ToArray());
        }
        /// <summary>
        /// Separator used by both trade-pair conversions; each exchange client must define it.
        /// </summary>
        protected abstract string TradePairSplitStr
        {
            get;
        }
    }
}
