namespace Backend.UserApi.Parameters
{
    using Attributes;
    using Extensions;
    using Mappers;
    using Responses;

    /// <summary>
    /// Includes purchase parameters.
    /// </summary>
    public class PurchaseParams
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PurchaseParams"/> class.
        /// </summary>
        public PurchaseParams(string accessToken, string purchaseId)
        {
            AccessToken = accessToken;
            PurchaseId = purchaseId;
        }

        /// <summary>
        /// Gets the access token.
        /// </summary>
        [StringifyIncluded]
        [ParamName("access_token")]
        public string AccessToken { get; }

        /// <summary>
        /// Gets the id of the purchase to confirm.
        /// </summary>
        [StringifyIncluded]
        [ParamName("purchase_id")]
        public string PurchaseId { get; }

        /// <summary>
        /// A new mapper on each access, so no state is shared between requests.
        /// </summary>
        internal static PurchaseResponseMapper ResponseMapper => new PurchaseResponseMapper();

        /// <summary>
        /// Gets string representation.
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            return ParamExtension.AttributesToString(this);
        }
    }
}
