/*
 * Tests the btctrade agent, whose login goes through a captcha. CaptchaViewer is handed to the
 * agent, which calls it during Login, and it answers with whatever Code holds at that moment, so a
 * test can change Code between attempts. The market state is built with the captcha value added,
 * and the same constant is typed back.
 */
using System.Drawing;
using System.Drawing.Imaging;
using BrivaNex.MarketEngines.MarketAgent;
using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.ValidNum;
using BrivaNex.Tests.Support;
using Xunit;

namespace BrivaNex.Tests
{
    public class BtcTradeConnectorTests
    {
        /// <summary>
        /// Both the market state and the viewer use this value, so a login only succeeds while the
        /// two stay equal.
        /// </summary>
        private const string Captcha = "4821";

        /// <summary>
        /// Stands for the window the program shows: fetches the captcha picture (GetValidPic decodes
        /// it), keeps its format, and answers with Code, as a user types what the picture shows.
        /// </summary>
        private class CaptchaViewer : IValidNumViewer
        {
            public string Code;
            public ImageFormat Format;

            public bool ShowValidWinAndDoValid(IValidNumHandle validNumHandle, out string msg)
            {
                using (Image picture = validNumHandle.GetValidPic())
                {
                    // Only the picture's format is kept and the image is disposed right away; the
                    // scenario test later requires that format to be PNG.
                    Format = picture.RawFormat;
                }
                return validNumHandle.DoValid(Code, out msg);
            }
        }

        private static string State()
        {
            return StandIn.State(StandIn.MarketState("btctrade", "BTC/CNY", 4200, "\"captcha\": \"" + Captcha + "\","));
        }

        [Fact]
        public void TradesThroughTheAgentAndReportsAWrongPassword()
        {
            using (new StandIn(State()))
            {
                CaptchaViewer viewer = new CaptchaViewer() { Code = Captcha };
                ErrorMsg error = ConnectorScenario.Run("btctrade", "BTC/CNY", 4200, viewer);
                Assert.Equal("未找到账号标志信息", error.Message);
                Assert.Equal("getAccountInfo", error.Method);
                Assert.Equal(ImageFormat.Png.Guid, viewer.Format.Guid);
            }
        }

        [Fact]
        public void AWrongCaptchaGivesNoSessionAndTheRightOneLogsIn()
        {
            using (new StandIn(State()))
            {
                // The first login with 0000 fails with the server's captcha message, leaves
                // LoginFlag false and GetAccountInfo null; once Code is corrected the same agent
                // logs in, so a failed captcha does not spoil the agent for later attempts.
                CaptchaViewer viewer = new CaptchaViewer() { Code = "0000" };
                IMarketAgent agent = StandIn.NewAgent("btctrade", viewer: viewer);

                Assert.False(agent.Login());
                Assert.Equal("验证码错误", agent.StatusOfLogin.LastErrorMsg.Message);
                Assert.False(agent.MarketSession.LoginFlag);
                Assert.Null(agent.GetAccountInfo());

                viewer.Code = Captcha;
                Assert.True(agent.Login());
                Assert.True(agent.MarketSession.LoginFlag);
                Assert.NotNull(agent.GetAccountInfo());
            }
        }
    }
}
