// Stand-in for Lanlavik.ServiceModel.SyncJoinAttribute: marks the method giving the join a synchronisation service
// adds to a change-tracking table.
using System;

namespace Lanlavik.ServiceModel
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class SyncJoinAttribute : Attribute
    {
        public SyncJoinAttribute(Type serviceType, string tableName, string description)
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
