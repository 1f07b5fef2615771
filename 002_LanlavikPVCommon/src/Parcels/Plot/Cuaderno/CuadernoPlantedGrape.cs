using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Cuaderno
{
    /// <summary>Cuaderno (Spanish field notebook) data of a planted grape.</summary>
    public class CuadernoPlantedGrape
    {
        /// <summary>Ids of the grass cover activities declared for the vine.</summary>
        public List<short> GrassCoverActivityIds { get; set; }
    }
}
