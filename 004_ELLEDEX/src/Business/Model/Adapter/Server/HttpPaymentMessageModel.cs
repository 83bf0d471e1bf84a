/*
 * Models the payment service's purchase reply, keeping the success flag, status code and time as
 * strings and nesting the trade number and trade page address under data.
 */
namespace ELLEDEX.Business.Model.Adapter.Server
{
    public class HttpPurchaseMessageModel
    {
        public string succ { get; set; }

        public string statusCode { get; set; }

        public OrderInfoModel data { get; set; }

        public string time { get; set; }
    }

    public class OrderInfoModel
    {
        public string tradeNo { get; set; }

        public string tradeUrl { get; set; }
    }
}
