// Stand-in for the maker's framework attribute Lanlavik.Windows.Lookups.PublishAttribute: publishes a lookup module under the
// module type named (its pop-up form), which the modeler and the forms name it by.
using System;

namespace Lanlavik.Windows.Lookups
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class PublishAttribute : Attribute
    {
        public PublishAttribute(Type publishedType)
        {
            PublishedType = publishedType;
        }

        /// <summary>The module type the lookup module is published under.</summary>
        public Type PublishedType { get; }
    }
}
