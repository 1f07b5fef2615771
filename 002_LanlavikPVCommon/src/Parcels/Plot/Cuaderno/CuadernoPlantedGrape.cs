using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Cuaderno
{
    /// <summary>Cuaderno (Spanish field notebook) data of a planted grape.</summary>
    public class CuadernoPlantedGrape
    {
        /// <summary>Ids of the grass cover activities declared for the vine.</summary>
        public List<short> GrassCoverActivityIds { get; set; }

        /// <summary>Width of the grass cover.</summary>
        public decimal? CoverageWidth { get; set; }

        /// <summary>Width of the free projection.</summary>
        public decimal? FreeProjectionWidth { get; set; }

        /// <summary>Date the vine was covered.</summary>
        public DateTime? CoveredDate { get; set; }

        /// <summary>Date the vine was covered with inert material.</summary>
        public DateTime? InertCoveredDate { get; set; }

        /// <summary>True when the notebook holds nothing for the vine: no width, no date and no grass cover activity.</summary>
        public bool IsEmpty()
        {
            return CoverageWidth == null && FreeProjectionWidth == null && CoveredDate == null && InertCoveredDate == null
                && (GrassCoverActivityIds == null || GrassCoverActivityIds.Count == 0);
        }
    }
}
