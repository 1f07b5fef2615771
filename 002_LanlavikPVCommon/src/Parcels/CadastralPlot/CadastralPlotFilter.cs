using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Parcels.CadastralPlot
{
    /// <summary>Filter of the cadastral plots.</summary>
    public class CadastralPlotFilter : FilterBase
    {
        public List<string> CityIds { get; set; }

        public List<Guid> OwnerIds { get; set; }

        public List<FarmingKind> FarmingKinds { get; set; }

        public AreaFilter Area { get; set; }

        /// <summary>Kinds of cadastral plot kept; None keeps them all.</summary>
        public PVCadastralPlotKind PVCadastralPlotKinds { get; set; }

        /// <summary>True when no criterion of the business filter is set: no city, owner, farming kind, cadastral plot
        /// kind or area bound.</summary>
        public bool IsEmpty()
        {
            return (CityIds == null || CityIds.Count == 0)
                && (OwnerIds == null || OwnerIds.Count == 0)
                && (FarmingKinds == null || FarmingKinds.Count == 0)
                && PVCadastralPlotKinds == PVCadastralPlotKind.None
                && (Area == null || Area.IsEmpty);
        }
    }
}
