/*
 * Record of one market's sampled buy and sell prices with source and local currencies, a
 * conversion rate, and audit fields for creation and last update. Key pairs a market code with a
 * creation date to identify one sample.
 */
namespace BrivaNex.MarketEngines.Model
{
    using System;

    /// <summary>
    /// Every public property can be read or written freely, with no validation or derived values.
    /// </summary>
    public class SampledDepthData
    {
        #region 属性
        /// <summary>
        /// 创建者的ID
        /// </summary>
        protected string m_CreatedBy;

        /// <summary>
        /// 最后一次更新者的ID
        /// </summary>
        protected string m_LastUpdatedBy;

        #endregion

        #region 属性
        /// <summary>
        /// 交易平台代码
        /// </summary>
        public string MarketCode
        {
            get;
            set;
        }

        /// <summary>
        /// 买入价格
        /// </summary>
        public double Buy
        {
            get;
            set;
        }

        /// <summary>
        /// 卖出价格
        /// </summary>
        public double Sell
        {
            get;
            set;
        }

        /// <summary>
        /// 原始货币
        /// </summary>
        public CurrencyType Currency
        {
            get;
            set;
        }

        /// <summary>
        /// 本地货币
        /// </summary>
        public CurrencyType LocalCurrency
        {
            get;
            set;
        }

        /// <summary>
        /// 原始货币对本地货币汇率（如果原始货币为美元则原始货币对人民银行间美元汇率，如果为比特币则为比特币对交易平台人民币汇率）
        /// 默认原始货币对本地货币汇率为1比1
        /// </summary>
        public double RateToLocal
        {
            // As an auto-property it holds 0 until a caller assigns it.
            get;
            set;
        }

        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime CreationDate
        {
            get
            {
                // Until assigned, returns the value from the m_CreationDate initializer rather
                // than DateTime.MinValue.
                return this.m_CreationDate;
            }
            set
            {
                // The equality check changes nothing observable: equal values are skipped and
                // unequal ones stored, so the field always ends equal to value.
                if (!this.m_CreationDate.Equals(value))
                {
                    this.m_CreationDate = value;
                }
            }
        }

        /// <summary>
        /// 创建者的ID
        /// </summary>
        public string CreatedBy
        {
            get
            {
                return this.m_CreatedBy;
            }
            set
            {
                // A null field is always assigned. Otherwise Equals decides, and "a".Equals(null)
                // is false, so assigning null over "a" stores null; the setter acts as plain
                // assignment.
                if (this.m_CreatedBy == null || !this.m_CreatedBy.Equals(value))
                {
                    this.m_CreatedBy = value;
                }
            }
        }

        /// <summary>
        /// 最后一次更新日期
        /// </summary>
        public DateTime LastUpdatedDate
        {
            get
            {
                return this.m_LastUpdatedDate;
            }
            set
            {
                // Same guarded assignment as CreationDate, with the same result as assigning
                // directly.
                if (!this.m_LastUpdatedDate.Equals(value))
                {
                    this.m_LastUpdatedDate = value;
                }
            }
        }

        /// <summary>
        /// 最后一次更新者的ID
        /// </summary>
        public string LastUpdatedBy
        {
            get
            {
                return this.m_LastUpdatedBy;
            }
            set
            {
                // Same null-then-Equals pattern as CreatedBy, so null values are stored too.
                if (this.m_LastUpdatedBy == null || !this.m_LastUpdatedBy.Equals(value))
                {
                    this.m_LastUpdatedBy = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// 创建日期
        /// </summary>
        protected DateTime m_CreationDate = new DateTime(1900, 1, 1);

        /// <summary>
        /// 最后一次更新日期
        /// </summary>
        protected DateTime m_LastUpdatedDate = new DateTime(1900, 1, 1);

        #region 构造函数
        public SampledDepthData()
        {
        }
        #endregion

        #region Key类
        /// <summary>
        /// Key defines no Equals or GetHashCode, so two Key instances with the same market code and
        /// date compare by reference, including as dictionary keys.
        /// </summary>
        public class Key
        {
            #region 属性
            /// <summary>
            /// 交易平台代码
            /// </summary>
            public string MarketCode { get; set; }
            /// <summary>
            /// 创建日期
            /// </summary>
            public DateTime CreationDate { get; set; }
            #endregion

            #region 构造函数
            public Key(string MarketCode, DateTime CreationDate)
            {
                // Parameter names match the property names, so this qualification is what targets
                // the properties rather than the parameters.
                this.MarketCode = MarketCode;
                this.CreationDate = CreationDate;
            }
            #endregion
        }
        #endregion
    }
}
