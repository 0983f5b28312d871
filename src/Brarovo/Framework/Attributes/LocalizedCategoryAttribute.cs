/*
 * The base gets the key as its category; CategoryAttribute later asks GetLocalizedString for the
 * shown text.
 */
using System;
using System.ComponentModel;

namespace Brarovo.Framework.Attributes
{
    /// <summary>
    /// Category whose text is the resource key's text in resourceType.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedCategoryAttribute : CategoryAttribute
    {
        private readonly Type resourceType;

        public LocalizedCategoryAttribute(string resourceKey, Type resourceType) : base(resourceKey)
        {
            this.resourceType = resourceType;
        }

        protected override string GetLocalizedString(string value)
        {
            // An unknown key yields the key itself, as LocalizedResource falls back to it.
            return LocalizedResource.GetString(value, resourceType);
        }
    }
}
