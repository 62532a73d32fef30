using System.Collections.Generic;
using Backend.UserApi.Model.Enums;

namespace Backend.UserApi.Misc
{
    /// <summary>
    /// The backend's raw result texts and the results they stand for.
    /// </summary>
    internal static class ResponseResultRelation
    {
        internal static readonly KeyValuePair<string, ResponseResult>[] ResponseResultPairs =
        {
            new KeyValuePair<string, ResponseResult>("OK", ResponseResult.Ok),
            new KeyValuePair<string, ResponseResult>("NOT_AUTHORIZED", ResponseResult.NotAuthorized),
            new KeyValuePair<string, ResponseResult>("INVALID", ResponseResult.Invalid)
        };
    }
}
