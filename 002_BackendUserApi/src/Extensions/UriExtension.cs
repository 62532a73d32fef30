/*
 * Appends escaped query parameters to a URI. AddParameter wraps one key and value in a
 * QueryKeyValue and passes it to BuildUrlParameters, which writes every value through Format.
 */
using System;
using System.Globalization;
using System.Linq;
using Backend.UserApi.Misc;

namespace Backend.UserApi.Extensions
{
    internal static class UriExtension
    {
        /// <summary>
        /// Appends the parameters to the URI's query, escaped; a null value is written as empty
        /// and a bool in lower case.
        /// </summary>
        internal static Uri BuildUrlParameters(this Uri uri, params QueryKeyValue[] parameters)
        {
            // With no parameters the URI comes back unchanged, so it never gains an empty query or
            // a stray separator.
            if (parameters.Length == 0)
            {
                return uri;
            }
            var query = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(Format(p.Value))));
            var builder = new UriBuilder(uri);
            // UriBuilder.Query returns the query with its leading '?', so Substring(1) drops it
            // before joining; for example '?a=1' plus b=true gives 'a=1&b=true'.
            builder.Query = string.IsNullOrEmpty(builder.Query) ? query : builder.Query.Substring(1) + "&" + query;
            return builder.Uri;
        }

        internal static Uri AddParameter(this Uri uri, string key, object value)
        {
            return uri.BuildUrlParameters(new QueryKeyValue(key, value));
        }

        /// <summary>
        /// The invariant culture keeps a value such as 1.5 from being written with a comma under
        /// other locales.
        /// </summary>
        static string Format(object value) => value switch
        {
            null => string.Empty,
            bool flag => flag ? "true" : "false",
            _ => Convert.ToString(value, CultureInfo.InvariantCulture)
        };
    }
}
