using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Backend.UserApi.Mappers
{
    /// <summary>
    /// Reads and writes the JSON of request bodies and of replies that are not BaseResponses.
    /// </summary>
    internal static class JsonBody
    {
        /// <summary>
        /// Gives null for an empty or malformed text.
        /// </summary>
        internal static T Read<T>(string data) where T : class
        {
            try
            {
                using var stream = new MemoryStream(Encoding.UTF8.GetBytes(data));
                return (T)Serializer(typeof(T)).ReadObject(stream);
            }
            catch (SerializationException)
            {
                return null;
            }
        }

        internal static string Write(object value)
        {
            using var stream = new MemoryStream();
            Serializer(value.GetType()).WriteObject(stream, value);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        static DataContractJsonSerializer Serializer(Type type) =>
            new DataContractJsonSerializer(type, new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });
    }
}
