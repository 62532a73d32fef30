using Backend.UserApi.Responses;

namespace Backend.UserApi.Mappers
{
    /// <summary>
    /// The reply has no result of its own: a purchase is confirmed when the reply carries no error.
    /// </summary>
    internal class PurchaseResponseMapper : ParsedResponseMapper<PurchaseResponse>
    {
        protected override void Fill(PurchaseResponse result, string response)
        {
            result.IsPurchased = result.IsSuccess;
        }
    }
}
