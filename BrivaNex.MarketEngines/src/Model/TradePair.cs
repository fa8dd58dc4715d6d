/*
 * Pairs two CurrencyType values and gives them a text form: ToString joins the two currencies
 * upper-cased around a separator, "/" by default, and FromString parses such text back. Equality
 * and hashing both go through the default ToString. Two pairs are therefore equal exactly when
 * their upper-case strings with "/" match, which is what lets TradePair serve as a dictionary key
 * in MarketDataDic.
 */
using System;
using BrivaNex.Utility;

namespace BrivaNex.MarketEngines.Model
{
    /// <summary>
    /// 交易对信息
    /// </summary>
    public class TradePair 
    {
        #region public property
            #region 交易对信息
            /// <summary>
            /// 左币种
            /// </summary>
            public CurrencyType FirstCurrency
            {
                get; set;
            }

            /// <summary>
            /// 右币种
            /// </summary>
            public CurrencyType SecondCurrency
            {
                get; set;
            }
        #endregion

        #endregion

        #region constructors

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="firstCurrency">左币种</param>
        /// <param name="secondCurrency">右币种</param>
        public TradePair(CurrencyType firstCurrency, CurrencyType secondCurrency)
        { 
             FirstCurrency = firstCurrency;
             SecondCurrency = secondCurrency;
        }

        /// <summary>
        ///  初始化
        /// </summary>
        /// <param name="firstCurrency"></param>
        /// <param name="secondCurrency"></param>
        public TradePair(string firstCurrency, string secondCurrency)
        {
            // Both codes are looked up directly in CurrencyTypeList; FromString checks them with
            // ContainsKey before it calls this constructor.
            FirstCurrency = CurrencyType.CurrencyTypeList[firstCurrency];
            SecondCurrency = CurrencyType.CurrencyTypeList[secondCurrency]; 
        }
        
        #endregion

        /// <summary>
        ///  交易对信息的缺省分割串
        /// </summary>
        private const string DefaultSplitStr = "/";


        #region override members of object
        /// <summary>
        /// 显示交易对的字符串
        /// </summary>
        /// <param name="splitStr">交易对字符串的中间的交易代码间的分割符</param>
        /// <param name="toLower">小写输出bool开关</param>
        /// <returns>交易对的中文描述</returns>
        public string ToString(string splitStr,bool toLower)
        {
            if (toLower)
            {
                // Each CurrencyType's ToString text is cased the same way and joined by splitStr;
                // an empty splitStr joins the two directly.
                return this.FirstCurrency.ToString().ToLower() + splitStr + this.SecondCurrency.ToString().ToLower();
            }
            else
            {
                return this.FirstCurrency.ToString().ToUpper() + splitStr + this.SecondCurrency.ToString().ToUpper();
            }
        }

        /// <summary>
        /// 交易对的描述用交易对字符串，缺省分割符为斜杠
        /// </summary>
        /// <returns>交易对的中文描述</returns>
        public override string ToString()
        {
            return ToString(DefaultSplitStr, false);
        }
        

        /// <summary>
        /// 交易对信息的string类型必须用“/”做分割符，左右均为3位币种字符
        /// </summary>
        /// <param name="tradePairStr">
        /// 交易对的字符串
        /// </param>
        /// <returns></returns>
        public static TradePair FromString(string tradePairStr)
        {
            return FromString(tradePairStr, DefaultSplitStr);
        }

        /// <summary>
        /// 交易对信息的string类型必须用splitStr做分割符，
        /// 左币种若在Not3LitterCurrencyList中则按其代码长度截取，否则按3位截取
        /// </summary>
        /// <param name="tradePairStr">交易对的字符串</param>
        /// <param name="splitStr">交易对字符串的中间的交易代码间的分割符</param>
        /// <returns></returns>
        public static TradePair FromString(string tradePairStr, string splitStr)
        {
            // The first code is taken as 3 characters by default. A currency in
            // Not3LitterCurrencyList whose code starts the text, compared case-insensitively, sets
            // the length instead, and the first match in the list wins.
            int firstCodeLength = 3; 
            foreach (CurrencyType currency in CurrencyType.Not3LitterCurrencyList )
            { 
                if (tradePairStr.ToLower().StartsWith( currency.Code .ToLower()))
                {
                    firstCodeLength = currency.Code.Length;
                    break;
                }
            }
            // Text too short to hold the first code and the separator returns null instead of
            // letting Substring throw.
            if (tradePairStr.Length < firstCodeLength + splitStr.Length)
            {
                return null;
            }
            string firstCode = tradePairStr.Substring(0, firstCodeLength);
            // The separator itself is never compared, only skipped by its length. For example,
            // "xyz/abc" with "/" gives "xyz" and "abc", and "xyz-abc" splits the same way.
            string secondCode = tradePairStr.Substring(firstCodeLength + splitStr.Length);
            // Codes are looked up as written, with their case kept; if either code is unknown, the
            // result is null.
            if (CurrencyType.CurrencyTypeList.ContainsKey(firstCode) &&
                CurrencyType.CurrencyTypeList.ContainsKey(secondCode))
            {
                return new TradePair(firstCode, secondCode);
            }
            return null;
        }


        public override bool Equals(object obj)
        {
            // Compares against obj.ToString(), so the other object's own ToString text decides
            // equality.
            return obj != null && ToString() == obj.ToString();
        }
        

        public override int GetHashCode()
        {
            // The hash comes from the same string Equals uses, so equal pairs always hash alike.
            return ToString().GetHashCode();
        }
    }
    #endregion
}
