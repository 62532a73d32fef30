using System.Runtime.Serialization;

namespace Backend.UserApi.Responses
{
    [DataContract]
    public class PurchaseResponse : BaseResponse
    {
        internal PurchaseResponse() { }

        public bool IsPurchased { get; internal set; }

        [OnDeserializing]
        internal void Initialize(StreamingContext ctx)
        {
            RawResult = "OK"; // set "ok" as default value, because purchase/redeem request has not result param in it.
        }
    }
}
