using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// Set on a member of a PC-format concept enum (<see cref="SyncPCFormatConcept"/>): the sync concept it stands for and the
    /// node of the PC format it is written in. A member without it stands for no sync concept and has no node (None).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class SyncPCFormatDescriptionAttribute : Attribute
    {
        public SyncPCFormatDescriptionAttribute(SyncConcept syncConcept, PCFormatNode node)
        {
            SyncConcept = syncConcept;
            Node = node;
        }

        public SyncConcept SyncConcept { get; }

        public PCFormatNode Node { get; }

        /// <summary>The member of T standing for the sync concept; default(T) when none does.</summary>
        public static T GetValueFromSyncConcept<T>(SyncConcept syncConcept) where T : struct, Enum
        {
            return GetValuesFromSyncConcepts<T>(new[] { syncConcept }).FirstOrDefault();
        }

        /// <summary>The members of T standing for one of the sync concepts, in the order of T.</summary>
        public static List<T> GetValuesFromSyncConcepts<T>(IEnumerable<SyncConcept> syncConcepts) where T : struct, Enum
        {
            var concepts = new HashSet<SyncConcept>(syncConcepts ?? Enumerable.Empty<SyncConcept>());
            return Enum.GetValues<T>().Where(value => GetAttribute(value) is SyncPCFormatDescriptionAttribute attribute && concepts.Contains(attribute.SyncConcept)).ToList();
        }

        /// <summary>The node the PC-format concept is written in; None when it has no description.</summary>
        public static PCFormatNode GetNodeValue(Enum value)
        {
            return GetAttribute(value)?.Node ?? PCFormatNode.None;
        }

        private static SyncPCFormatDescriptionAttribute GetAttribute(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<SyncPCFormatDescriptionAttribute>(false);
        }
    }
}
