// Stand-in for Lanlavik.ServiceModel.SyncFilterAttribute: marks the method giving the filter queries a
// synchronisation service applies to a change-tracking table.
using System;

namespace Lanlavik.ServiceModel
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class SyncFilterAttribute : Attribute
    {
        public SyncFilterAttribute(Type serviceType, string tableName, string description)
        {
            ServiceType = serviceType;
            TableName = tableName;
            Description = description;
        }

        public Type ServiceType { get; }

        public string TableName { get; }

        public string Description { get; }
    }
}
