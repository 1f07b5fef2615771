using System;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>Marks a device synchronisation service whose entities are sent as a delta (added, updated, deleted since the
    /// last exchange), with the collection type it sends.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DeviceDeltaSyncAttribute : Attribute
    {
        public DeviceDeltaSyncAttribute(Type collectionType)
        {
            CollectionType = collectionType;
        }

        public Type CollectionType { get; }
    }
}
