/*
 * Config is not a data member. OnDeserializing gives it an empty dictionary and sets RawResult to
 * "OK", which a "result" field in the JSON then overwrites.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Backend.UserApi.Responses
{
    [DataContract]
    public class ConfigResponse : BaseResponse
    {
        public Dictionary<string, string> Config { get; private set; }

        [OnDeserializing]
        internal void Initialize(StreamingContext ctx)
        {
            RawResult = "OK";
            Config = new Dictionary<string, string>();
        }
    }
}
