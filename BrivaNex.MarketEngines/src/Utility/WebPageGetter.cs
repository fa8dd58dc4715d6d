/*
 * Reads a public page or API answer as text. The two-argument form lets caches between here and
 * the site answer; passing allowCache false asks every cache on the way for a fresh copy, which
 * the rate pages and the quickly changing depth, trade and .js data need.
 */
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;

namespace BrivaNex.Utility
{
    public static class WebPageGetter
    {
        public static string GetWebPage(string url, string method)
        {
            return GetWebPage(url, method, true);
        }

        public static string GetWebPage(string url, string method, bool allowCache)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ApiServer.MapUrl(url));
            request.Method = method.ToUpper();
            if (!allowCache)
            {
                request.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                request.Headers[HttpRequestHeader.CacheControl] = "no-cache";
                request.Headers[HttpRequestHeader.Pragma] = "no-cache";
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                return Decode(ReadAll(response), null, response);
            }
        }

        internal static byte[] ReadAll(HttpWebResponse response)
        {
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        internal static string Decode(byte[] bytes, Encoding encoding, HttpWebResponse response)
        {
            if (encoding == null)
            {
                string contentType = response.ContentType ?? "";
                int index = contentType.IndexOf("charset=", System.StringComparison.OrdinalIgnoreCase);
                encoding = index < 0 ? Encoding.UTF8 : Encoding.GetEncoding(contentType.Substring(index + 8).Split(';')[0].Trim('"', ' '));
            }
            return encoding.GetString(bytes);
        }
    }
}
