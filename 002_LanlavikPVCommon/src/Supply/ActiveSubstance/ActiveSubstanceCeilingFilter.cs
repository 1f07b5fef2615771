using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.ActiveSubstance
{
    /// <summary>Filter of the ceilings of active substances by crop.</summary>
    public class ActiveSubstanceCeilingFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public List<Guid> ActiveSubstanceIds { get; set; }

        public List<Guid> CropIds { get; set; }

        public bool SaveCeilings { get; set; }
    }
}
