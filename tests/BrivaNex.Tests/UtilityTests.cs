/*
 * Tests three helpers: ApiServer.MapUrl redirecting exchange URLs while an environment variable is
 * set, HttpHelper reporting an HTTP error status in Html, and UserInfo's client-key encryption of
 * stored credentials.
 */
using System;
using System.Security.Cryptography;
using BrivaNex.MarketEngines.Model;
using BrivaNex.Tests.Support;
using BrivaNex.Utility;
using Xunit;

namespace BrivaNex.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void UrlsGoToTheApiServerOnlyWhileItIsSet()
        {
            string url = "https://www.bitstamp.net/api/ticker/?a=1&b=2";
            Environment.SetEnvironmentVariable(ApiServer.VariableName, null);
            Assert.Equal(url, ApiServer.MapUrl(url));
            Environment.SetEnvironmentVariable(ApiServer.VariableName, "http://127.0.0.1:18080/");
            try
            {
                // The scheme is dropped, and host, path and query follow the server's base URL.
                Assert.Equal("http://127.0.0.1:18080/www.bitstamp.net/api/ticker/?a=1&b=2", ApiServer.MapUrl(url));
            }
            finally
            {
                // Cleared in finally so that a failed assert does not leave later tests
                // redirected.
                Environment.SetEnvironmentVariable(ApiServer.VariableName, null);
            }
        }

        [Fact]
        public void AnErrorStatusReachesHtmlAsTheStatusText()
        {
            using (new StandIn(StandIn.State()))
            {
                HttpResult result = new HttpHelper().GetHtml(new HttpItem() { URL = "https://no.such.site/api", Method = "POST", Postdata = "a=1" });
                Assert.Contains("(404)", result.Html);
            }
        }

        [Fact]
        public void CredentialsComeBackOnlyWithTheClientKeyThatStoredThem()
        {
            UserInfo user = new UserInfo() { ClientKey = "client-key-1" };
            string stored = user.EnText("secret 秘密");
            Assert.NotEqual("secret 秘密", stored);
            Assert.Equal("secret 秘密", new MarketAccount() { User = user, SecretKey = stored }.DeSecretKey);
            Assert.Null(user.DeText(null));

            string other = null;
            try
            {
                // A different key either throws CryptographicException, leaving other null, or
                // yields text other than the original, and either way the assert below passes.
                other = new UserInfo() { ClientKey = "client-key-2" }.DeText(stored);
            }
            catch (CryptographicException)
            {
            }
            Assert.NotEqual("secret 秘密", other);
        }
    }
}
