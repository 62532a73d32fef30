using System;

namespace Backend.UserApi.Attributes
{
    /// <summary>
    /// Marks a property that AttributesToString writes into an object's text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class StringifyIncludedAttribute : Attribute
    {
    }
}
