// Stand-in for the maker's framework attribute Lanlavik.ServiceModel.NeedsInitializationAttribute: marks a service the
// host initializes before its first call.
using System;

namespace Lanlavik.ServiceModel
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NeedsInitializationAttribute : Attribute
    {
    }
}
