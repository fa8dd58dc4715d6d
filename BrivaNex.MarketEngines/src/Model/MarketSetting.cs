/*
 * Holds one market's settings: buy and sell fee rates with their rate-type strings, safety figures
 * with defaults, refresh intervals for each kind of market data, and audit fields. The nested Key
 * carries just MarketCode and JLUserId, and FeeRateType lists two rate-type strings. Every
 * property is a plain get and set, apart from the audit setters' equality guards.
 */
using System;

namespace BrivaNex.MarketEngines.Model
{
    /// <summary>
    /// 市场设置
    /// </summary>
    public class MarketSetting
    {
        #region 属性

        /// <summary>
        /// 市场
        /// </summary>
        private string marketCode;

        /// <summary>
        /// 市场
        /// </summary>
        public string MarketCode
        {
            set { marketCode = value; }
            get { return marketCode; }
        }

        /// <summary>
        /// Paired with MarketCode in the nested Key class.
        /// </summary>
        private string jLUserId;

        public string JLUserId
        {
            get { return jLUserId; }
            set { jLUserId = value; }
        }

        /// <summary>
        /// 交易费
        /// </summary>
        private double sellFeeRate;

        /// <summary>
        /// 交易费
        /// </summary>
        public double SellFeeRate
        {
            // Stored as given; nothing here checks it against SellFeeRateType.
            get { return sellFeeRate; }
            set { sellFeeRate = value; }
        }

        /// <summary>
        /// SellFeeRateType
        /// </summary>
        private string sellFeeRateType;

        /// <summary>
        /// SellFeeRateType
        /// </summary>
        public string SellFeeRateType
        {
            // A plain string; nothing here restricts it to the FeeRateType values.
            get { return sellFeeRateType; }
            set { sellFeeRateType = value; }
        }

        /// <summary>
        /// 交易费
        /// </summary>
        private double buyFeeRate;

        /// <summary>
        /// 交易费
        /// </summary>
        public double BuyFeeRate
        {
            // Same shape as SellFeeRate, kept separately for the buy side.
            get { return buyFeeRate; }
            set { buyFeeRate = value; }
        }

        /// <summary>
        /// BuyFeeRateType
        /// </summary>
        private string buyFeeRateType;

        /// <summary>
        /// BuyFeeRateType
        /// </summary>
        public string BuyFeeRateType
        {
            // Also an unchecked string, like SellFeeRateType.
            get { return buyFeeRateType; }
            set { buyFeeRateType = value; }
        }

        /// <summary>
        /// 深度比数量
        /// </summary>
        private double safeQtyRate = 20.0;

        /// <summary>
        /// 深度比数量
        /// </summary>
        public double SafeQtyRate
        {
            // Defaults to 20.0. Like the other safety figures it is not range-checked, so zero or
            // negative values pass through.
            get { return safeQtyRate; }
            set { safeQtyRate = value; }
        }

        /// <summary>
        /// 最小深度比数量
        /// </summary>
        private double minSafeQty = 1.0;

        /// <summary>
        /// 最小深度比数量
        /// </summary>
        public double MinSafeQty
        {
            // Defaults to 1.0; IMarketAgent's safe-price methods take a parameter with the same
            // name.
            get { return minSafeQty; }
            set { minSafeQty = value; }
        }

        /// <summary>
        /// 深度比时间(秒)
        /// </summary>
        private double safeTime = 5.0;

        /// <summary>
        /// 深度比时间(秒)
        /// </summary>
        public double SafeTime
        {
            // Defaults to 5.0 and is held as a double, so fractional seconds are allowed.
            get { return safeTime; }
            set { safeTime = value; }
        }

        /// <summary>
        /// 刷新深度数据间隔
        /// </summary>
        private double intervalOfRefreshDepthData;

        /// <summary>
        /// 刷新深度数据间隔
        /// </summary>
        public double IntervalOfRefreshDepthData
        {
            // Unlike the safety figures, the refresh intervals have no initializer, so each starts
            // at 0.0 until assigned.
            set { intervalOfRefreshDepthData = value; }
            get { return intervalOfRefreshDepthData; }
        }

        /// <summary>
        /// 刷新成交数据间隔
        /// </summary>
        private double intervalOfRefreshTradeData;

        /// <summary>
        /// 刷新成交数据间隔
        /// </summary>
        public double IntervalOfRefreshTradeData
        {
            set { intervalOfRefreshTradeData = value; }
            get { return intervalOfRefreshTradeData; }
        }

        /// <summary>
        /// 刷新会话数据间隔
        /// </summary>
        private double intervalOfRefreshSession;

        /// <summary>
        /// 刷新会话数据间隔
        /// </summary>
        public double IntervalOfRefreshSession
        {
            set { intervalOfRefreshSession = value; }
            get { return intervalOfRefreshSession; }
        }

        /// <summary>
        /// 刷新帐户信息数据间隔
        /// </summary>
        private double intervalOfRefreshAccountInfo;

        /// <summary>
        /// 刷新帐户信息数据间隔
        /// </summary>
        public double IntervalOfRefreshAccountInfo
        {
            set { intervalOfRefreshAccountInfo = value; }
            get { return intervalOfRefreshAccountInfo; }
        }

        /// <summary>
        /// 刷新行情数据间隔
        /// </summary>
        private double intervalOfRefreshTicker;

        /// <summary>
        /// 刷新行情数据间隔
        /// </summary>
        public double IntervalOfRefreshTicker
        {
            set { intervalOfRefreshTicker = value; }
            get { return intervalOfRefreshTicker; }
        }

        /// <summary>
        /// CreationDate
        /// </summary>
        protected DateTime m_CreationDate = new DateTime(1900, 1, 1);

        /// <summary>
        /// CreationDate
        /// </summary>
        public DateTime CreationDate
        {
            // Starts at the fixed default above rather than DateTime.MinValue, so an unset value
            // reads as that default.
            get { return m_CreationDate; }
            set
            {
                // The Equals check only skips a store that would change nothing, so the setter
                // acts like plain assignment.
                if (!m_CreationDate.Equals(value))
                {
                    m_CreationDate = value;
                }
            }
        }

        /// <summary>
        /// CreatedBy
        /// </summary>
        protected string m_CreatedBy;

        /// <summary>
        /// CreatedBy
        /// </summary>
        public string CreatedBy
        {
            get { return m_CreatedBy; }
            set
            {
                // Stores value when the field is null or differs. If the field is set and value is
                // null, Equals returns false and null is stored, so the field always ends equal to
                // value.
                if ((null == m_CreatedBy) || (!m_CreatedBy.Equals(value)))
                {
                    m_CreatedBy = value;
                }
            }
        }

        /// <summary>
        /// LastUpdatedDate
        /// </summary>
        protected DateTime m_LastUpdatedDate = new DateTime(1900, 1, 1);

        /// <summary>
        /// LastUpdatedDate
        /// </summary>
        public DateTime LastUpdatedDate
        {
            get { return m_LastUpdatedDate; }
            set
            {
                // Guarded like CreationDate; an equal value leaves the field untouched.
                if (!m_LastUpdatedDate.Equals(value))
                {
                    m_LastUpdatedDate = value;
                }
            }
        }

        /// <summary>
        /// LastUpdatedBy
        /// </summary>
        protected string m_LastUpdatedBy;

        /// <summary>
        /// LastUpdatedBy
        /// </summary>
        public string LastUpdatedBy
        {
            get { return m_LastUpdatedBy; }
            set
            {
                // Same rule as CreatedBy: the field always ends equal to value, null included.
                if ((null == m_LastUpdatedBy) || (!m_LastUpdatedBy.Equals(value)))
                {
                    m_LastUpdatedBy = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// These are static fields rather than constants, so they are read at run time and can be
        /// reassigned.
        /// </summary>
        public static class FeeRateType
        {
            public static string Amount = "Amount";
            public static string Percent = "Percent";
        }

        /// <summary>
        /// Holds only MarketCode and JLUserId. It overrides neither Equals nor GetHashCode, so two
        /// Keys with the same values are different objects to a dictionary or an equality check.
        /// </summary>
        public class Key
        {
            private string marketCode;
            private string jLUserId;
            public string MarketCode
            {
                get { return marketCode; }
                set { marketCode = value; }
            }

            public string JLUserId
            {
                get { return jLUserId; }
                set { jLUserId = value; }
            }

            /// <summary>
            /// Copies both codes straight into the backing fields, with no null check.
            /// </summary>
            public Key(string marketCode, string jlUserId)
            {
                this.marketCode = marketCode;
                this.jLUserId = jlUserId;
            }
        }
    }
}
