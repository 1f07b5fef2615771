// Stand-in for the maker's framework attribute Lanlavik.ServiceModel.BusinessProcessMethodAttribute: marks a method of a
// business-process service the host publishes as one of its steps.
using System;

namespace Lanlavik.ServiceModel
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class BusinessProcessMethodAttribute : Attribute
    {
    }
}
