/*
 * After ParsedResponseMapper has parsed the base fields, copies the name-value pairs of the
 * reply's "config" object into the response's existing Config dictionary.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Backend.UserApi.Responses;

namespace Backend.UserApi.Mappers
{
    /// <summary>
    /// Fills the config from the reply's "config" object of names and values.
    /// </summary>
    internal class ConfigResponseMapper : ParsedResponseMapper<ConfigResponse>
    {
        [DataContract]
        class Body
        {
            [DataMember(Name = "config")]
            internal Dictionary<string, string> Config { get; set; }
        }

        protected override void Fill(ConfigResponse result, string response)
        {
            var config = JsonBody.Read<Body>(response)?.Config;
            // Nothing is copied when the response has no dictionary to fill, or when Read gives
            // null because the text is empty or malformed.
            if (result.Config == null || config == null)
            {
                return;
            }
            foreach (var entry in config)
            {
                // Assigning through the indexer replaces a value already held under the same key,
                // where Add would throw.
                result.Config[entry.Key] = entry.Value;
            }
        }
    }
}
