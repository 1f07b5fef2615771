// Stand-in for the maker's framework attribute Lanlavik.Web.Http.ApiAccessLevelAttribute: marks an API action with its
// access level. The framework's use of the mark at run time is not known; the stand-in records it only.
using System;

namespace Lanlavik.Web.Http
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class ApiAccessLevelAttribute : Attribute
    {
        public ApiAccessLevelAttribute(ApiAccessLevel accessLevel)
        {
            AccessLevel = accessLevel;
        }

        public ApiAccessLevel AccessLevel { get; }
    }
}
