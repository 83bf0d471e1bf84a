/*
 * Carries the order sent to open the payment page: user id and token, package, product and price
 * details, install date and version, with defaults for count, purchase type and realm.
 */
namespace ELLEDEX.Business.Model.Adapter.Server
{
    /// <summary>
    /// 打开支付提交信息
    /// 补充字段：realm & purchasingType
    /// </summary>
    public class CreatePaymentModel
    {
        public string userId { get; set; }

        public string token { get; set; }

        public string packageName { get; set; }

        public string partnerOrder { get; set; }

        public string functionId { get; set; }

        public string productName { get; set; }

        public string productDesc { get; set; }

        public int vipLength { get; set; }

        public double price { get; set; }

        public string prices { get; set; }

        public string installDate { get; set; }

        public string ver { get; set; }

        /// <summary>
        /// Defaults to one unit unless the caller sets it.
        /// </summary>
        public int count { get; set; } = 1;

        /// <summary>
        /// These defaults are sent as they stand unless the caller overrides them.
        /// </summary>
        public string purchasingType { get; set; } = "subscrible";

        public string realm { get; set; } = "pcapp.store.example";
    }
}
