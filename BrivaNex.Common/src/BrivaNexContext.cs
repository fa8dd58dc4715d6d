/*
 * Keeps the application-wide current user in static state and raises UserChanged every time Login
 * stores a user, even when it is the same user again or null.
 */
using System;
using BrivaNex.MarketEngines.Model;

namespace BrivaNex.Common
{
    public class BrivaNexContext
    {
        public const string GUESTID = "guestuser";
        public const string DEFAULTID = "defaultuser";

        protected static void OnUserChanged()
        {
            // Returns early when there are no subscribers; handlers receive a null sender because
            // the context is static.
            if (UserChanged == null)
            {
                return;
            }
            UserChanged(null, EventArgs.Empty);
        }
        public static event EventHandler UserChanged;

        /// <summary>
        /// Starts as null, so before the first Login, CurUser is null and HadLogined is false.
        /// </summary>
        static UserInfo curUser = null;
        /// <summary>
        /// 当前用户
        /// </summary>
        public static UserInfo CurUser
        {
            get
            {
                return curUser;
            }
        }
        /// <summary>
        /// 是否已登录
        /// </summary>
        public static bool HadLogined
        {
            get
            {
                // Lower-cases the id before comparing, so any casing of the guest id counts as not
                // logged in; a stored user with a null UserId throws here.
                return (curUser != null && curUser.UserId.ToLower() != GUESTID);
            }
        }
        /// <summary>
        /// Stores the user without validation; passing null makes HadLogined false again.
        /// </summary>
        public static void Login(UserInfo user)
        {
            curUser = user;

            OnUserChanged();
        }

        /// <summary>
        /// 是否是Guest
        /// </summary>
        /// <returns></returns>
        public bool IsGuest(string jlUserId)
        {
            // Exact, case-sensitive comparison, unlike HadLogined, and it tests only the id it is
            // given, not CurUser.
            return  jlUserId == GUESTID;
        }
    }
}
