using System;

namespace Lanlavik.PV.Common.Harvest
{
    /// <summary>The parts of a harvest loaded with it.</summary>
    [Flags]
    public enum HarvestInfoLevels
    {
        None = 0,
        Description = 1,
        All = Description,
        HarvestDescription = 2,
        Unit = 4,
        HarvestCropMainHarvestRule_LoadCropMainUnitDescription = 8,
        // The columns a harvest update writes besides its name (HarvestDalService).
        HarvestKind = 16,
        BotanicalSpeciesId = 32,
        UnitId = 64,
        VegetalProductId = 128,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        BotanicalSpecies = BotanicalSpeciesId,
        HarvestCuadernoInfo = 256,
        SiexHarvest = 512,
        UnitChanged = 1024
    }
}
