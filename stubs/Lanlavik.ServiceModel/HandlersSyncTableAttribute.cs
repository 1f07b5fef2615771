// Stand-in for the maker's framework attribute Lanlavik.ServiceModel.HandlersSyncTableAttribute: names, for a sync
// service, the types that complete the change-tracking queries of its inserts, updates and deletes.
using System;

namespace Lanlavik.ServiceModel
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HandlersSyncTableAttribute : Attribute
    {
        public Type InsertHandler { get; set; }

        public Type UpdateHandler { get; set; }

        public Type DeleteHandler { get; set; }
    }
}
