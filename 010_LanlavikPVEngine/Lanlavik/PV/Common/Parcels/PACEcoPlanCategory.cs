/*
 * Gives each eco-scheme crop category a fixed stored number from 1 to 12.
 */
namespace Lanlavik.PV.Common.Parcels
{
    /// <summary>Category of a PAC crop for the eco-scheme (PV.PACCrop.PACEcoPlanCategoryId).</summary>
    public enum PACEcoPlanCategory
    {
        /// <summary>
        /// The values are explicit, so reordering members keeps their numbers; no member is 0, so
        /// default(PACEcoPlanCategory) matches no category.
        /// </summary>
        ArableSurface = 1,
        PermanentMeadow = 2,
        TempMeadowFallow = 3,
        CultivatedHerbageArea = 4,
        PerennialCrop = 5,
        WinterCereal = 6,
        SpringCereal = 7,
        WinterOleaginousAndProtein = 8,
        SpringOleaginousAndProtein = 9,
        RootCrop = 10,
        FodderAndVegetable = 11,
        OtherCrop = 12
    }
}
