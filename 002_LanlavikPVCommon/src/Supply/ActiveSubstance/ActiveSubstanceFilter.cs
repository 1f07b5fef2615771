using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.ActiveSubstance
{
    /// <summary>Filter of the active substances and their ceilings by crop.</summary>
    public class ActiveSubstanceFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public List<Guid> ActiveSubstanceIds { get; set; }

        public List<Guid> CropIds { get; set; }

        /// <summary>The ceilings of the substances are saved with them.</summary>
        public bool SaveCeilings { get; set; }
    }
}
