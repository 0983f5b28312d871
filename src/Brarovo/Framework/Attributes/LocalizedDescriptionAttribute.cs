using System;
using System.ComponentModel;

namespace Brarovo.Framework.Attributes
{
    /// <summary>
    /// Description whose text is the resource key's text in resourceType.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        public LocalizedDescriptionAttribute(string resourceKey, Type resourceType)
            : base(LocalizedResource.GetString(resourceKey, resourceType))
        {
        }
    }
}
