// Stand-in for the maker's framework attribute Lanlavik.Data.KeyAttribute: marks the properties that identify an entity.
using System;

namespace Lanlavik.Data
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class KeyAttribute : Attribute
    {
    }
}
