using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Threshold;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// What a PC-format synchronisation service reads of the exchange file: the node of its entities, the concept whose
    /// threshold limits them, the attribute carrying their id, and the values some attributes must hold.
    /// </summary>
    public class LoadPCFormatFilter
    {
        public PCFormatNode PCFormatNode { get; set; }

        public ThresholdConcept ThresholdConcept { get; set; }

        /// <summary>The attribute of the node holding the entity's id (a member of the node's property enum).</summary>
        public Enum IdAttributeName { get; set; }

        /// <summary>By attribute, the values one of which it must hold for an entity to be read; null reads all.</summary>
        public Dictionary<Enum, List<string>> Criterias { get; set; }
    }
}
