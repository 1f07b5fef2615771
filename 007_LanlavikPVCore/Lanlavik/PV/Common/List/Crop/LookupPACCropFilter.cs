using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupPACCropFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public Guid? HarvestYearId { get; set; }

        public bool? SecondaryPACCropOnly { get; set; }

        public bool InterPlantingCropOnly { get; set; }

        public bool UsedInPlotOnly { get; set; }

        public List<Guid> FarmIds { get; set; }

        /// <summary>PAC crops left out of the choices offered.</summary>
        public HashSet<Guid> ExcludedPACCropIds { get; set; }

        /// <summary>The botanical species whose PAC crops are shown (0: none asked).</summary>
        public int BotanicalSpeciesId { get; set; }
    }
}
