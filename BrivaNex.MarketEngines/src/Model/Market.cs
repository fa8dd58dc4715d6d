/*
 * Plain data object describing one exchange: its code, name, site, cash type, a SampledSafeQtyData
 * configuration object, and int flags that say which credentials an account on it needs. It also
 * carries creation and update audit fields. A nested Key class holds only the market code. Nothing
 * here validates or links these values; they are only stored and returned.
 */
using System;

namespace BrivaNex.MarketEngines.Model
{
    /// <summary>
    /// 市场
    /// </summary>
    public class Market
    {
        /// <summary>
        ///市场主键
        /// </summary>
        public class Key
        {
            private string marketCode;

            public string MarketCode
            {
                get { return marketCode; }
                set { marketCode = value; }
            }

            /// <summary>
            /// 初始化市场主键
            /// </summary>
            /// <param name="marketCode"></param>
            public Key(string marketCode)
            {
                // Only the code is kept, and Key defines no Equals or GetHashCode, so two Key
                // objects with the same code differ by reference.
                this.marketCode = marketCode;
            }
        }

        #region attributes
        private string marketCode;
        private string marketName;
        /// <summary>
        /// The flags are ints rather than bools. By default a trade password is needed, while user
        /// name, API password, access id and secret key are not.
        /// </summary>
        private int needTradePwd = 1;
        private int loginByHand = 0;
        private int needUserName=0;
        private int needPwd = 0;
        private int needAccess = 0;
        private int needSecret = 0;
        private string cashType;
        private string site;
        /// <summary>
        /// Created with each Market so that SampledSafeQtyData does not start null, though the
        /// setter can still assign null.
        /// </summary>
        private SampledSafeQtyData sampledSafeQtyData=new SampledSafeQtyData();
        #endregion

        #region public property

        /// <summary>
        /// 交易所编码
        /// </summary>
        public string MarketCode
        {
            get { return marketCode; }
            set { marketCode = value; }
        }

        /// <summary>
        /// 交易所名称
        /// </summary>
        public string MarketName
        {
            get { return marketName; }
            set { marketName = value; }
        }

        /// <summary>
        /// 是否需交易密码
        /// </summary>
        public int NeedTradePwd
        {
            get { return needTradePwd; }
            set { needTradePwd = value; }
        }

        public int LoginByHand
        {
            get { return loginByHand; }
            set { loginByHand = value; }
        }

        /// <summary>
        /// 是否需交易用户
        /// </summary>
        public int NeedUserName
        {
            get { return needUserName; }
            set { needUserName = value; }
        }

        /// <summary>
        /// 是否需交易 API密码
        /// </summary>
        public int NeedPwd
        {
            get { return needPwd; }
            set { needPwd = value; }
        }

        /// <summary>
        /// 是否需要 API access id
        /// </summary>
        public int NeedAccess
        {
            get { return needAccess; }
            set { needAccess = value; }
        }

        /// <summary>
        /// 是否需要API secret key
        /// </summary>
        public int NeedSecret
        {
            get { return needSecret; }
            set { needSecret = value; }
        }

        public string CashType
        {
            get { return cashType; }
            set { cashType = value; }
        }

        /// <summary>
        /// 交易所网站url
        /// </summary>
        public string Site
        {
            get { return site; }
            set { site = value; }
        }

        /// <summary>
        /// 取样安全深度交易量数据配置对象
        /// </summary>
        public SampledSafeQtyData SampledSafeQtyData
        {
            get { return sampledSafeQtyData; }
            set { sampledSafeQtyData = value; }
        }

        #region 通用属性

        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime CreationDate
        {
            get { return m_CreationDate; }
            // Assigning only when the value differs still leaves the stored date equal to value in
            // every case. The other audit setters below follow the same pattern.
            set { if (!m_CreationDate.Equals(value)) { m_CreationDate = value; } }
        }

        /// <summary>
        /// 创建人ID
        /// </summary>
        public string CreatedBy
        {
            get { return m_CreatedBy; }
            // The null test comes first because calling Equals on a null m_CreatedBy would throw.
            // After it, any different value, including null, is stored.
            set { if (m_CreatedBy == null || !m_CreatedBy.Equals(value)) { m_CreatedBy = value; } }
        }

        /// <summary>
        /// 最后更新日期
        /// </summary>
        public DateTime LastUpdatedDate
        {
            get { return m_LastUpdatedDate; }
            set { if (!m_LastUpdatedDate.Equals(value)) { m_LastUpdatedDate = value; } }
        }

        /// <summary>
        /// 最后更新人ID
        /// </summary>
        public string LastUpdatedBy
        {
            get { return m_LastUpdatedBy; }
            set { if (m_LastUpdatedBy == null || !m_LastUpdatedBy.Equals(value)) { m_LastUpdatedBy = value; } }
        }

        /// <summary>
        /// Both audit dates start at a fixed constructed date rather than the current time. Because
        /// the fields are protected, subclasses can set them without going through the setters.
        /// </summary>
        protected DateTime m_CreationDate = new DateTime(1900, 1, 1);
        protected DateTime m_LastUpdatedDate = new DateTime(1900, 1, 1);
        protected string m_CreatedBy;
        protected string m_LastUpdatedBy;

        #endregion

        #endregion
    }
}
