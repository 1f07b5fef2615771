using System;
using Lanlavik.PV.Common.Threshold;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// What a PC-format synchronisation service reads of the exchange file when its entity is written in two nodes: the node
    /// of the entity and the node of its parent (the same node for an entity written in one).
    /// </summary>
    public class LoadPCFormatFilterExtended : LoadPCFormatFilter
    {
        public PCFormatNode ParentPCFormatNode { get; set; }

        public ThresholdConcept ParentThresholdConcept { get; set; }

        public Enum ParentIdAttributeName { get; set; }
    }
}
