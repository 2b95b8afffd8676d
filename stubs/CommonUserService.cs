// Stand-in for the sign-in and user service: one signed-in user, set by the settings
// COMMON_USER_ID (default 1) and COMMON_USER_NAME (default the machine's user name).
using System;

namespace KDC.Persistence.Facade.Common
{
    public class CommonUserService
    {
        public int UserId { get; private set; }

        public static CommonUserService Current
        {
            get
            {
                string id = Environment.GetEnvironmentVariable("COMMON_USER_ID");
                return new CommonUserService { UserId = string.IsNullOrEmpty(id) ? 1 : int.Parse(id) };
            }
        }

        /// <summary>
        /// The signed-in user's name for its id; no other user is known.
        /// </summary>
        public static string GetUserName(int userId)
        {
            if (userId != Current.UserId) return "";
            return Environment.GetEnvironmentVariable("COMMON_USER_NAME") ?? Environment.UserName;
        }
    }
}
