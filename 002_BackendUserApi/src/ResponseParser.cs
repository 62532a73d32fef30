/*
 * Turns a backend reply string into a typed BaseResponse. Parse calls Deserialize, which reads the
 * JSON with DataContractJsonSerializer. Deserialize then maps the raw result text to a
 * ResponseResult through ParseResponseResult and marks the response failed when it carries error
 * text or NotAuthorized. A malformed reply does not raise SerializationException to the caller; it
 * comes back as an empty response flagged as failed.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Backend.UserApi.Model.Enums;
using Backend.UserApi.Responses;

namespace Backend.UserApi
{
    static class ResponseParser
    { 
        internal static T Parse<T>(string data) where T : BaseResponse
        {
            try
            {
                // Type is checked in the where clause
                return Deserialize<T>(data); // Backend.Server return data as UTF-16
            }
            catch (SerializationException e)
            {
                // The true argument lets Activator use the internal parameterless constructors of
                // the response types. Only SerializationException is caught here, so other
                // exceptions still reach the caller.
                T result = (T)Activator.CreateInstance(typeof(T), true);
                result.SetError(e.Message);
                return result;
            }
        }

        static T Deserialize<T>(string data) where T : BaseResponse
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            // Backend.Server return data as UTF-16
            using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(data)))
            {
                // The serializer skips constructors, so defaults come from the OnDeserializing
                // callbacks: IsSuccess is true, and types such as ConfigResponse set RawResult to
                // "OK".
                var response = (T)serializer.ReadObject(stream);

                var rawResult = response.RawResult;
                var responseResult = ParseResponseResult(rawResult);
                response.SetResult(rawResult, responseResult);

                // Example: with no error text but a result that maps to NotAuthorized, Error
                // becomes the raw result text and IsSuccess becomes false.
                if (!string.IsNullOrEmpty(response.Error) || response.Result == ResponseResult.NotAuthorized)
                {
                    var error = string.IsNullOrEmpty(response.Error) ? response.RawResult : response.Error;
                    response.SetError(error);
                }

                return response;
            }
        }

        static ResponseResult ParseResponseResult(string result)
        {
            if (string.IsNullOrEmpty(result))
            {
                return ResponseResult.None;
            }

            var pair = Misc.ResponseResultRelation.ResponseResultPairs
                .FirstOrDefault(x => result.Equals(x.Key, StringComparison.OrdinalIgnoreCase));

            // A null Key means no entry matched, so an unknown result string gives None, just like
            // an empty one. Matching ignores case.
            if (pair.Key == null)
            {
                return ResponseResult.None;
            }

            return pair.Value;
        }
    }
}
