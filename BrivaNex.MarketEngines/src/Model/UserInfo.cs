/*
 * Holds a user's id, password and client key, and encrypts or decrypts text with CryptTool using
 * that key.
 */
using BrivaNex.Utility;

namespace BrivaNex.MarketEngines.Model
{
    /// <summary>
    /// 用户信息
    /// </summary>
    public class UserInfo
    {
        #region 属性

        /// <summary>
        /// 用户
        /// </summary>
        private string userId="";

        /// <summary>
        /// 用户
        /// </summary>
        public string UserId
        {
            // All three strings start empty rather than null.
            set { userId = value; }
            get { return userId; }
        }

        /// <summary>
        /// 密码
        /// </summary>
        private string pwd = "";

        /// <summary>
        /// 密码
        /// </summary>
        public string Pwd
        {
            set { pwd = value; }
            get { return pwd; }
        }

        /// <summary>
        /// 客户端密钥
        /// </summary>
        private string clientKey = "";

        /// <summary>
        /// 客户端密钥
        /// </summary>
        public string ClientKey
        {
            set { clientKey = value; }
            get { return clientKey; }
        }
        #endregion

        /// <summary>
        /// Holds only UserId; with no Equals or GetHashCode override, two Keys with the same id are
        /// unequal.
        /// </summary>
        public class Key
        {
            private string userId;
            public string UserId
            {
                get { return userId; }
                set { userId = value; }
            }

            public Key(string userId)
            {
                this.userId = userId;
            }
        }

        /// <summary>
        /// Both methods pass the current ClientKey to CryptTool, so a round trip needs ClientKey to
        /// stay unchanged between EnText and DeText.
        /// </summary>
        public string DeText(string text)
        {
            return CryptTool.DecryptString(text, ClientKey);
        }
        public string EnText(string text)
        {
            return CryptTool.EncryptString(text, this.ClientKey);
        }
    }
}
