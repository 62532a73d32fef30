/*
 * Feedback reply with no fields beyond BaseResponse's error and result.
 */
using System.Runtime.Serialization;

namespace Backend.UserApi.Responses
{
    [DataContract]
    public class FeedbackResponse : BaseResponse
    {
        internal FeedbackResponse() { }
    }
}
