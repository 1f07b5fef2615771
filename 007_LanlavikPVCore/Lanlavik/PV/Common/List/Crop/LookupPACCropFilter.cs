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

        /// <summary>The PAC crops left out of the list (the interplanting crops already chosen), unless only the
        /// secondary PAC crops are asked for; a selected crop stays listed.</summary>
        public List<Guid> ExcludedPACCropIds { get; set; }

        /// <summary>The botanical species of the crop the PAC crops are offered for (0: no crop).</summary>
        public int BotanicalSpeciesId { get; set; }
    }
}
