// Stand-in for the maker's framework attribute Lanlavik.ServiceModel.DataExceptionHandlerAttribute: names on a service the
// handler that turns its SQL errors into business violations.
using System;

namespace Lanlavik.ServiceModel
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class DataExceptionHandlerAttribute : Attribute
    {
        public DataExceptionHandlerAttribute(Type handlerType)
        {
            HandlerType = handlerType;
        }

        public Type HandlerType { get; }
    }
}
