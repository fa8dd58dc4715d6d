/*
 * Holds a user name and email as plain read/write properties; AccountInfo creates an empty one, so
 * both stay null until assigned.
 */
namespace BrivaNex.MarketEngines.Model
{
    public class Profile
    {
        private string userName;

        private string email;

        // 用户名
        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = value;
            }
        }

        // 电子邮件
        public string Email
        {
            get
            {
                return this.email;
            }
            set
            {
                this.email = value;
            }
        }
    }
}
