using ELLEDEX.Business.Model.Adapter.Server;

namespace ELLEDEX.Business.Service.Session
{
    /// <summary>
    /// 会话请求：以当前用户向服务器登录、校验token、取特殊网页地址
    /// </summary>
    public static class ServerSessionUtil
    {
        public static string UserLogIn(ref string state, bool isShareAccount)
        {
            // the session keeps the token of a log-in that succeeded (callers save the user log after it)
            string token = isShareAccount ? new ServerHelp().ShareAccountLogIn(ref state) : new ServerHelp().UserLogIn(ref state);
            if (state == "200")
            {
                MM.Constant.User.Instance.token = token;
            }
            return token;
        }

        public static void UserTokenLogin(ref string state)
        {
            new ServerHelp().UserTokenLogin(ref state);
        }

        public static string GetSpecialWebUrl(ref string state)
        {
            return new ServerHelp().GetSpecialWebUrl(ref state);
        }
    }
}
