/*
 * Extends FilterBase with what a crop query reads: info levels, an optional crop id and selected
 * plot ids, and switches for used, referential, synchronizing, aspect and visible crops.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>Filter of the crops.</summary>
    public class CropFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public CropInfoLevels CropInfoLevels { get; set; }

        public bool OnlyLoadUsed { get; set; }

        public Guid? CropId { get; set; }

        public bool LoadFromReferential { get; set; }

        public bool IsSynchronizing { get; set; }

        public bool LoadAspect { get; set; }

        public List<Guid> SelectedPlotsId { get; set; }

        public bool DisplayOnlyVisibleInList { get; set; }
    }
}
