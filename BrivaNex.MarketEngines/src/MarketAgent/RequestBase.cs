/*
 * Base of the connectors that drive an exchange's web pages instead of an API. One cookie
 * container belongs to the instance, so the session cookie that the site's login sets is sent
 * with every later request of this market, whatever its scheme.
 */
using System.Net;
using BrivaNex.MarketEngines.Model;
using BrivaNex.Utility;

namespace BrivaNex.MarketEngines.MarketAgent
{
    public abstract class RequestBase
    {
        private readonly CookieContainer cookies = new CookieContainer();

        /// <summary>
        /// 交易所网站，作为请求的来源页
        /// </summary>
        protected string Site { get; private set; }

        public RequestBase(Market market, string site)
        {
            Site = site;
        }

        /// <summary>
        /// 新建请求，withCookie 为 true 时带上本市场的会话 Cookie
        /// </summary>
        protected HttpItem NewHttpItem(string url, bool withCookie)
        {
            HttpItem item = new HttpItem() { URL = url, Referer = Site };
            if (withCookie)
            {
                item.CookieContainer = cookies;
            }
            return item;
        }

        /// <summary>
        /// 打开页面，接收并保存网站下发的 Cookie，返回页面内容
        /// </summary>
        protected string IniCookie(string url)
        {
            return new HttpHelper().GetHtml(NewHttpItem(url, true)).Html;
        }
    }
}
