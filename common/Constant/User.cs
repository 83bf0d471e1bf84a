namespace MM.Constant
{
    /// <summary>
    /// 当前用户（登录信息与会员状态，由服务器应答写入）
    /// </summary>
    public class User
    {
        public static User Instance { get; } = new User();

        public string Email { get; set; }
        public string Password { get; set; }
        public string oldPassword { get; set; }
        public string UserID { get; set; }
        public string token { get; set; }
        public string tempToken { get; set; }
        public string LenovoToken { get; set; }
        public string inviteCode { get; set; }
        public string points { get; set; }
        public string MicrosoftEmail { get; set; }
        public bool IsMicrosoftPay { get; set; }
        public bool isOnline { get; set; }
        public bool IsVIP { get; set; }
        public string VIPExpireTime { get; set; }

        /// <summary>
        /// 从保存的用户信息恢复登录信息（会员状态只取服务器应答）
        /// </summary>
        public void GetUserFromFile(User user)
        {
            Email = user.Email;
            Password = user.Password;
            UserID = user.UserID;
            token = user.token;
            MicrosoftEmail = user.MicrosoftEmail;
        }

        /// <summary>
        /// 载入保存的会员信息
        /// </summary>
        public void UpdateVIPInfo(VIPInfo info)
        {
            if (info != null && info.vipUserID == UserID)
            {
                IsVIP = info.isVIP;
                VIPExpireTime = info.vipExpireTime;
            }
        }
    }

    /// <summary>
    /// 保存的会员信息
    /// </summary>
    public class VIPInfo
    {
        public bool isVIP { get; set; }
        public string vipExpireTime { get; set; }
        public string vipUserID { get; set; }
    }

    /// <summary>
    /// 当前账户名（游客为 guest）
    /// </summary>
    public static class UserAccount
    {
        public static string Account { get; set; } = "guest";
    }
}
