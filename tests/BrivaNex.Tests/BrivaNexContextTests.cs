/*
 * BrivaNexContext's static current user. Each test logs the previous user back in at the end.
 */
using System;
using BrivaNex.Common;
using BrivaNex.MarketEngines.Model;
using Xunit;

namespace BrivaNex.Tests
{
    public class BrivaNexContextTests
    {
        [Fact]
        public void LoginStoresTheUserAndRaisesUserChangedEachTime()
        {
            // Saved so the finally block can log it back in; the current user is static, so
            // leaving another user behind would change what later tests see.
            UserInfo before = BrivaNexContext.CurUser;
            int changes = 0;
            // Counts every raising of UserChanged; the handler is removed in finally so it does
            // not outlive the test.
            EventHandler count = (sender, e) => changes++;
            BrivaNexContext.UserChanged += count;
            try
            {
                UserInfo alice = new UserInfo { UserId = "alice" };
                BrivaNexContext.Login(alice);
                Assert.Same(alice, BrivaNexContext.CurUser);
                Assert.True(BrivaNexContext.HadLogined);

                // Logging the same user in again, and then null, still raises the event, so three
                // logins give three raises.
                BrivaNexContext.Login(alice);
                BrivaNexContext.Login(null);
                Assert.Null(BrivaNexContext.CurUser);
                Assert.False(BrivaNexContext.HadLogined);
                Assert.Equal(3, changes);
            }
            finally
            {
                BrivaNexContext.UserChanged -= count;
                BrivaNexContext.Login(before);
            }
        }

        [Fact]
        public void GuestIdInAnyCasingIsNotLoggedInWhileIsGuestWantsItExact()
        {
            UserInfo before = BrivaNexContext.CurUser;
            try
            {
                // HadLogined treats this id as not logged in, while IsGuest accepts the exact
                // GUESTID and rejects this spelling.
                BrivaNexContext.Login(new UserInfo { UserId = "GuestUser" });
                Assert.False(BrivaNexContext.HadLogined);
                Assert.True(new BrivaNexContext().IsGuest(BrivaNexContext.GUESTID));
                Assert.False(new BrivaNexContext().IsGuest("GuestUser"));
            }
            finally
            {
                BrivaNexContext.Login(before);
            }
        }
    }
}
