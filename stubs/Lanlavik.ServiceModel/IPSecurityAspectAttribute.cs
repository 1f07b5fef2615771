// Stand-in for the maker's framework attribute Lanlavik.ServiceModel.IPSecurityAspectAttribute: marks a service method
// as secured by a function (right); the host checks the caller's right on it before the call.
using System;

namespace Lanlavik.ServiceModel
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class IPSecurityAspectAttribute : Attribute
    {
        public IPSecurityAspectAttribute(object functionId)
        {
            FunctionId = functionId;
        }

        /// <summary>The function (an enum member whose number is the function id) the method is secured by.</summary>
        public object FunctionId { get; }
    }
}
