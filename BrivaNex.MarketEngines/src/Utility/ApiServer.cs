/*
 * The API server setting: when the environment variable BRIVANEX_API_SERVER is set, a request for
 * scheme://HOST/PATH?QUERY goes to $BRIVANEX_API_SERVER/HOST/PATH?QUERY instead; when it is unset,
 * every URL goes out unchanged.
 */
using System;

namespace BrivaNex.Utility
{
    public static class ApiServer
    {
        public const string VariableName = "BRIVANEX_API_SERVER";

        public static string MapUrl(string url)
        {
            string server = Environment.GetEnvironmentVariable(VariableName);
            if (string.IsNullOrEmpty(server))
            {
                return url;
            }
            Uri uri = new Uri(url);
            return server.TrimEnd('/') + "/" + uri.Host + uri.PathAndQuery;
        }
    }
}
