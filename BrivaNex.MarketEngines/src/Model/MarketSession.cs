using System;

namespace BrivaNex.MarketEngines.Model
{
    /// <summary>
    /// 市场登录会话
    /// </summary>
    public class MarketSession
    {
        /// <summary>
        /// 是否已登录
        /// </summary>
        public bool LoginFlag { get; set; }

        /// <summary>
        /// 最后登录时间
        /// </summary>
        public DateTime LastUpdatedDate { get; set; }
    }
}
