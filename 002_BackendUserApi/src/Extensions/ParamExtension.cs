using System.Linq;
using System.Reflection;
using Backend.UserApi.Attributes;

namespace Backend.UserApi.Extensions
{
    internal static class ParamExtension
    {
        /// <summary>
        /// Writes the public properties marked StringifyIncluded as "Name: value", comma-separated.
        /// </summary>
        internal static string AttributesToString(this object obj)
        {
            return string.Join(", ", obj.GetType().GetProperties()
                .Where(p => p.IsDefined(typeof(StringifyIncludedAttribute)))
                .Select(p => $"{p.Name}: {p.GetValue(obj)}"));
        }
    }
}
