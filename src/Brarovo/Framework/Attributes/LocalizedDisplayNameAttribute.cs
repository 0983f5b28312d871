using System;
using System.ComponentModel;

namespace Brarovo.Framework.Attributes
{
    /// <summary>
    /// Display name whose text is the resource key's text in resourceType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        public LocalizedDisplayNameAttribute(string resourceKey, Type resourceType)
            : base(LocalizedResource.GetString(resourceKey, resourceType))
        {
        }
    }
}
