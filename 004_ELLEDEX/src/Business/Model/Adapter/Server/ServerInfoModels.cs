using ELLEDEX.Infrastructure.Log;

namespace ELLEDEX.Business.Model.Adapter.Server
{
    /// <summary>
    /// 商品信息（价格列表的一项，也是下单时的商品）
    /// </summary>
    public class GoodsInfo
    {
        public string functionId { get; set; }
        public string subject { get; set; }
        public double RealPrice { get; set; }
        public int VipType { get; set; }
        public string UserID { get; set; }
        public string AliPayOrderNumber { get; set; }
        public string WeChatOrderNumber { get; set; }
    }

    /// <summary>
    /// 云空间信息
    /// </summary>
    public class CloudSpaceModel
    {
        public string state { get; set; }
        public string token { get; set; }
        public long usedMemory { get; set; }
        public long totalMemory { get; set; }
    }

    /// <summary>
    /// AB测试记录
    /// </summary>
    public class ABTestInfo
    {
        public string label { get; set; }
        public int value { get; set; }
    }

    /// <summary>
    /// QQ群信息
    /// </summary>
    public class QQInfo
    {
        public string groupNumber { get; set; }
        public string qrCodeUrl { get; set; }
    }

    /// <summary>
    /// 事件上报：登录/注册的操作结果写入日志
    /// </summary>
    public static class IncidentReporting
    {
        public static class SelfBuiltWarehouseDataUpload
        {
            public static void LoginOrRegistrationDataUpload(Operation.LoginOrRegistrationOperation.ActionType action,
                Operation.LoginOrRegistrationOperation.State state, string message, string description)
            {
                Logger.LogWarn($"{action} {state} {description}: {message}");
            }
        }

        public static class Operation
        {
            public static class LoginOrRegistrationOperation
            {
                public enum ActionType { RegisterForverificationCode }

                public enum State { Success, Error }
            }
        }
    }
}
