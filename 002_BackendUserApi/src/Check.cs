/*
 * Guard that throws ArgumentNullException, named by parameterName, when value is null.
 */
using System;

namespace Backend.UserApi
{
    static class Check
    {
        internal static void NotNull<T>(T value, string parameterName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }
        }
    }
}
