// Stand-in for the maker's framework attribute Lanlavik.Data.FieldPathAttribute: marks a property of a view as a path
// to a field of its entity. The code gives it only on technical identifiers, with both flags set (identifier,
// technical); nothing reads it in the first commit.
using System;

namespace Lanlavik.Data
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class FieldPathAttribute : Attribute
    {
        public FieldPathAttribute(bool isIdentifier, bool isTechnical)
        {
            IsIdentifier = isIdentifier;
            IsTechnical = isTechnical;
        }

        public bool IsIdentifier { get; }

        public bool IsTechnical { get; }
    }
}
