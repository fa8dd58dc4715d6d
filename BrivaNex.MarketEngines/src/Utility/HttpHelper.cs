/*
 * Sends one HTTP request described by an HttpItem and returns the answer's body as text or bytes.
 * The URL goes through ApiServer.MapUrl. When the server answers with an error status, Html holds
 * the WebException's message, such as "... (401) Unauthorized", which is what the connectors test
 * for; a request that gets no answer at all throws its WebException to the caller.
 */
using System.IO;
using System.Net;
using System.Text;

namespace BrivaNex.Utility
{
    public enum PostDataType
    {
        String
    }

    public enum ResultType
    {
        String,
        Byte
    }

    public class HttpItem
    {
        public HttpItem()
        {
            Method = "GET";
            ContentType = "application/x-www-form-urlencoded";
            Accept = "text/html, application/xhtml+xml, */*";
            PostDataType = PostDataType.String;
            ResultType = ResultType.String;
            Expect100Continue = true;
            Header = new WebHeaderCollection();
        }

        public string URL { get; set; }
        public string Method { get; set; }
        public string Postdata { get; set; }
        public PostDataType PostDataType { get; set; }
        public string ContentType { get; set; }
        public WebHeaderCollection Header { get; set; }
        public string Accept { get; set; }
        /// <summary>
        /// 编码，null 时取应答声明的字符集，没有则用 UTF-8
        /// </summary>
        public Encoding Encoding { get; set; }
        public ResultType ResultType { get; set; }
        public bool Expect100Continue { get; set; }
        public string Referer { get; set; }
        /// <summary>
        /// 共享的 Cookie，RequestBase 用它保持登录会话
        /// </summary>
        public CookieContainer CookieContainer { get; set; }
    }

    public class HttpResult
    {
        public string Html { get; set; }
        public byte[] ResultByte { get; set; }
    }

    public class HttpHelper
    {
        public HttpResult GetHtml(HttpItem item)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ApiServer.MapUrl(item.URL));
            request.Method = item.Method.ToUpper();
            request.Accept = item.Accept;
            request.ContentType = item.ContentType;
            request.Referer = item.Referer;
            request.ServicePoint.Expect100Continue = item.Expect100Continue;
            request.CookieContainer = item.CookieContainer;
            foreach (string name in item.Header.AllKeys)
            {
                request.Headers[name] = item.Header[name];
            }
            if (request.Method == "POST")
            {
                byte[] data = (item.Encoding ?? Encoding.UTF8).GetBytes(item.Postdata ?? "");
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }

            HttpResult result = new HttpResult();
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    result.ResultByte = WebPageGetter.ReadAll(response);
                    result.Html = item.ResultType == ResultType.Byte ? "" : WebPageGetter.Decode(result.ResultByte, item.Encoding, response);
                }
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                {
                    throw;
                }
                ex.Response.Close();
                result.Html = ex.Message;
            }
            return result;
        }
    }
}
