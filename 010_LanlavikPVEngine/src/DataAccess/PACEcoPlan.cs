namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Eco plan details
    /// </summary>
    public class PACEcoPlan
    {
        /// <summary>
        /// Total surface of area left for perennial crop
        /// </summary>
        public decimal PerennialCropSurface { get; set; }

        /// <summary>
        /// Total surface of area left for temporary meadows and fallow lands
        /// </summary>
        public decimal TempMeadowFallowSurface { get; set; }

        /// <summary>
        /// Total surface of area left for Fodders and Vegetables
        /// </summary>
        public decimal FodderVegetablesSurface { get; set; }

        /// <summary>
        /// Total surface of area left for other crops
        /// </summary>
        public decimal OtherCropSurface { get; set; }

        /// <summary>
        /// Surface left winter Cereal
        /// </summary>
        public decimal WinterCerealSurface { get; set; }

        /// <summary>
        /// Total surface of area left for spring cereal
        /// </summary>
        public decimal SpringCerealSurface { get; set; }

        /// <summary>
        /// Total surface of area left for root crop
        /// </summary>
        public decimal RootCropSurface { get; set; }

        /// <summary>
        /// Total surface of area left for winter oleaginous or protein
        /// </summary>
        public decimal WinterOleaginousSurface { get; set; }

        /// <summary>
        /// Total surface of area left for spring oleaginous or protein
        /// </summary>
        public decimal SpringOleaginousSurface { get; set; }

        /// <summary>
        /// Total surface of area for Permanent Meadows
        /// </summary>
        public decimal PrecPermanentMeadowSurface { get; set; }

        /// <summary>
        /// Total surface of area SAU
        /// </summary>
        public decimal PrecSauSurface { get; set; }

        /// <summary>
        /// Ratio of weeding of your permanent meadows
        /// </summary>
        public decimal WeadingRatio { get; set; }

        /// <summary>
        /// Has the weeding information for selected harvest year been successfully entered?
        /// </summary>
        public string IsWeadingCompleted { get; set; }

        /// <summary>
        /// Total surface of area SAU
        /// </summary>
        public decimal AgriculturalUsefulSurface { get; set; }

        /// <summary>
        /// Total surface of area arable
        /// </summary>
        public decimal ArableSurface { get; set; }

        /// <summary>
        /// Total surface of area in meadow and permanent pastures
        /// </summary>
        public decimal MeadowAndPermanentPastureSurface { get; set; }

        /// <summary>
        /// Total surface of area in tillable meadow/permanent pastures
        /// </summary>
        public decimal MeadowAndPermanentPastureTillableSurface { get; set; }

        /// <summary>
        /// Total surface of area in tilled meadow/permanent pastures
        /// </summary>
        public decimal MeadowAndPermanentPastureTilledSurface { get; set; }

        /// <summary>
        /// Total surface of area in perennial cultures 
        /// </summary>
        public decimal PerennialCropSurfaceWithGrass { get; set; }
        /// <summary>
        /// Surface of plots with an islet under organic agriculture for the current harvest year.
        /// </summary>
        public decimal OrganicPlotsSurface { get; set; }
    }
}
