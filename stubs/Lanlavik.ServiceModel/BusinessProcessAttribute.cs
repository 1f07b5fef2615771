// Stand-in for the maker's framework attribute Lanlavik.ServiceModel.BusinessProcessAttribute: marks a service class
// the host publishes as a business process.
using System;

namespace Lanlavik.ServiceModel
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BusinessProcessAttribute : Attribute
    {
    }
}
