/*
 * Extends FilterBase with the optional ids and name a variety query can match, switches for
 * visible-only and for loading from the referential, and a set of harvest ids.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>Filter of the varieties.</summary>
    public class VarietyFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public int? BotanicalSpeciesId { get; set; }

        public Guid? CropId { get; set; }

        public Guid? CropUnitId { get; set; }

        public Guid? NationalId { get; set; }

        public Guid? FarmGroupId { get; set; }

        public string Name { get; set; }

        public bool DisplayOnlyVisibleInList { get; set; }

        public HashSet<Guid> NoCheckedHarvestIds { get; set; }

        public bool LoadFromReferential { get; set; }
    }
}
