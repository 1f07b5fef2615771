/*
 * Extends FilterBase with an optional int botanical species id and a switch for synchronizing.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>Filter of the growth stages.</summary>
    public class GrowthStageFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public int? BotanicalSpeciesId { get; set; }

        public bool IsSynchronizing { get; set; }
    }
}
