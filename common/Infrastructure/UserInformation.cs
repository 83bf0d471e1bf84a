namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// 用户信息通知（SendUserInformation 事件的参数）
    /// </summary>
    public class UserInformation
    {
    }
}
