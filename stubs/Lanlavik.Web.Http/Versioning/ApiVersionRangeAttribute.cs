// Stand-in for the maker's framework attribute Lanlavik.Web.Http.Versioning.ApiVersionRangeAttribute: marks a controller
// with the range of API versions it belongs to (no argument: every version). The versions a controller serves are
// declared by its Asp.Versioning [ApiVersion] attributes; the framework's use of this mark is not known, the stand-in
// records it only.
using System;

namespace Lanlavik.Web.Http.Versioning
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ApiVersionRangeAttribute : Attribute
    {
        public ApiVersionRangeAttribute()
        {
        }

        public ApiVersionRangeAttribute(string minVersion, ApiVersionRangeMax maxVersion)
        {
            MinVersion = minVersion;
            MaxVersion = maxVersion;
        }

        public string MinVersion { get; }

        public ApiVersionRangeMax MaxVersion { get; } = ApiVersionRangeMax.MaxX;
    }
}
