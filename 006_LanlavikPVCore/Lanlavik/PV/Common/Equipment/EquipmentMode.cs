using System;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>Which equipments a load takes.</summary>
    [Flags]
    public enum EquipmentMode
    {
        All = 0,
        LoadedForFarmGroupDefaultFilter = 1,
        LoadedForCompanyDefaultFilter = 2,
        LoadedForSync = 4,
        Construction = 8,
        OnlyActive = 16,
        /// <summary>Equipments as the Spanish SIEX register holds them (owned by a company).</summary>
        Siex = 32,
        /// <summary>Sprayers (owned by a farm group).</summary>
        Pulv = 64,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Company = 128,
        Creation = 256,
        Farm = 512,
        SearchByFarmGroupIdsRepartitions = 1024,
        UnReported = 2048
    }
}
