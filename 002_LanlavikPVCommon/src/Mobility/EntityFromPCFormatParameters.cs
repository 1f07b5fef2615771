using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Threshold;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// How entities are read from the exchange file when each is written in a node of its own (child) and a node of its
    /// parent: both nodes, their threshold concepts and id attributes, the ids of both, and how a child matches its parent.
    /// </summary>
    public class EntityFromPCFormatParameters<TChildEntity, TParentEntity, TKey>
    {
        public EntityKind EntityKind { get; set; }

        public DeviceSyncFilter DeviceSyncFilter { get; set; }

        public SyncMobilityDirection SyncDirection { get; set; }

        public PCFormatNode ChildPCFormatNode { get; set; }

        public PCFormatNode ParentPCFormatNode { get; set; }

        public ThresholdConcept ChildThresholdConcept { get; set; }

        public ThresholdConcept ParentThresholdConcept { get; set; }

        public Enum ChildIdAttributeName { get; set; }

        public Enum ParentIdAttributeName { get; set; }

        public Func<TChildEntity, TKey> ChildIdSelector { get; set; }

        public Func<TParentEntity, TKey> ParentIdSelector { get; set; }

        /// <summary>True when the child belongs to the parent.</summary>
        public Func<TChildEntity, TParentEntity, bool> Comparator { get; set; }

        /// <summary>By attribute of the parent node, the values one of which it must hold; null reads all.</summary>
        public Dictionary<Enum, List<string>> Criterias { get; set; }
    }
}
