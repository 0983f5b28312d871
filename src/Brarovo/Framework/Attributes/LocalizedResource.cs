using System;
using System.Reflection;

namespace Brarovo.Framework.Attributes
{
    /// <summary>
    /// Reads the text of a key from a strongly-typed resource class, whose properties may be internal.
    /// </summary>
    internal static class LocalizedResource
    {
        public static string GetString(string resourceKey, Type resourceType)
        {
            var property = resourceType.GetProperty(resourceKey,
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return property == null ? resourceKey : (string)property.GetValue(null, null);
        }
    }
}
