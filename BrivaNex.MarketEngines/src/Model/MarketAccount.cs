/*
 * Holds one user's credentials for one market, identified by market code plus user id as in the
 * nested Key. User name, password, trade password, access key and secret key are stored as given.
 * Each De-prefixed property returns the matching stored string passed through User.DeText, so User
 * must be assigned before any of them is read, or a NullReferenceException follows. The audit
 * fields use the same change-checked setter pattern as Market.
 */
using System;

namespace BrivaNex.MarketEngines.Model
{
    /// <summary>
    /// 市场账号
    /// </summary>
    public class MarketAccount
    {
        #region inner class
        /// <summary>
        /// 复合主键
        /// </summary>
        public class Key
        {
            private string marketCode;
            /// <summary>
            ///市场编码
            /// </summary>
            public string MarketCode
            {
                get { return marketCode; }
                set { marketCode = value; }
            }
            private string jLUserId;

            /// <summary>
            ///用户ID
            /// </summary>
            public string JLUserId
            {
                get { return jLUserId; }
                set { jLUserId = value; }
            }

            /// <summary>
            /// The jlUserId parameter fills the JLUserId field. Key has no Equals override, so keys
            /// compare by reference.
            /// </summary>
            public Key(string marketCode, string jlUserId)
            {
                this.marketCode = marketCode;
                this.jLUserId = jlUserId;
            }
        }
        #endregion
      
        #region attributes
        private string marketCode;
        private string jLUserId;
        private string tradePwd;
        private string userName;
        private string pwd;
        private string accessKey;
        private string secretKey;
        #endregion

        #region public property

        /// <summary>
        /// 市场唯一编码
        /// </summary>
        public string MarketCode
        {
            get { return marketCode; }
            set { marketCode = value; }
        }

        /// <summary>
        /// 用户ID
        /// </summary>
        public string JLUserId
        {
            get { return jLUserId; }
            set { jLUserId = value; }
        }

        /// <summary>
        /// 用户交易密码
        /// </summary>
        public string TradePwd
        {
            get { return tradePwd; }
            set { tradePwd = value; }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public string Pwd
        {
            get { return pwd; }
            set { pwd = value; }
        }

        public string AccessKey
        {
            get { return accessKey; }
            set { accessKey = value; }
        }

        public string SecretKey
        {
            get { return secretKey; }
            set { secretKey = value; }
        }

        /// <summary>
        /// Auto-property with no default; every De-prefixed getter below dereferences it.
        /// </summary>
        public UserInfo User { get; set; }

        public string DeUserName
        {
            // Reads UserName through the property on each call and caches nothing, so the result
            // follows the latest stored value.
            get { return User.DeText(UserName); }
        }

        public string DePwd
        {
            get { return User.DeText(Pwd); }
        }

        public string DeTradePwd
        {
            get { return User.DeText(TradePwd); }
        }

        public string DeAccessKey
        {
            get { return User.DeText(AccessKey); }
        }

        public string DeSecretKey
        {
            // Follows the same pattern as the other De-prefixed properties, so a null User throws
            // here too.
            get { return User.DeText(SecretKey); }
        }

        #region 通用属性

        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime CreationDate
        {
            get { return m_CreationDate; }
            set { if (!m_CreationDate.Equals(value)) { m_CreationDate = value; } }
        }

        /// <summary>
        /// 创建人ID
        /// </summary>
        public string CreatedBy
        {
            get { return m_CreatedBy; }
            // The null test guards the Equals call on an unset m_CreatedBy. An equal value is
            // skipped, and any other value, including null, is stored.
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
        /// Audit dates start at a fixed constructed date rather than DateTime.Now, so a new account
        /// shows that date until one is assigned.
        /// </summary>
        protected DateTime m_CreationDate = new DateTime(1900, 1, 1);
        protected DateTime m_LastUpdatedDate = new DateTime(1900, 1, 1);
        protected string m_CreatedBy;
        protected string m_LastUpdatedBy;

        #endregion

        #endregion
    }
}
