using System;

namespace Backend.UserApi.Attributes
{
    /// <summary>
    /// Marks a property that is sent as a query parameter under ParamName.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class ParamNameAttribute : Attribute
    {
        internal ParamNameAttribute(string paramName)
        {
            ParamName = paramName;
        }

        internal string ParamName { get; }
    }
}
