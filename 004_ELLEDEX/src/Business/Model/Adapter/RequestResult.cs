namespace ELLEDEX.Business.Model.Adapter
{
    /// <summary>
    /// 请求后台，后台返回消息基类
    /// </summary>
    public class RequestResult
    {
        public string  token { get; set; }
        /// <summary>
        /// 状态
        /// 成功： 1
        /// 失败： 0
        /// </summary>
        public string  state { get; set; }
    }
}
