using System.Collections.Generic;

namespace Lanlavik.PV.Engine.PAC
{
    /// <summary>
    /// Surfaces loaded by PACIndicatorDal for the PAC indicators.
    /// </summary>
    public class PACIndicatorReadData
    {
        public decimal ExcludedCultivatedArableSurface { get; set; }

        public decimal OrganicFarmingSurface { get; set; }

        /// <summary>
        /// Surface of each PAC crop category, keyed by category id.
        /// </summary>
        public Dictionary<int, decimal> PacCropCategorySurface { get; set; }

        public decimal PermanentMeadowSurface { get; set; }

        public decimal GrassProductionSurface { get; set; }

        public decimal TemporaryGrassSurface { get; set; }
    }
}
