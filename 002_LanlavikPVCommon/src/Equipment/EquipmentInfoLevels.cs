using System;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>The parts of an equipment loaded with it.</summary>
    [Flags]
    public enum EquipmentInfoLevels
    {
        None = 0,
        Description = 1,
        Guidance = 2,
        Repartition = 4,
        FarmGroup = 8,
        Log = 16,
        Class = 32,
        Project = 64,
        Equipment = 128,
        EquipmentGuidance = 256,
        EquipmentRepartitions = 512,
        Base = 1024,
        /// <summary>The console merge's name of the equipment rows (with their referential labels).</summary>
        ReferentialLabels = Equipment,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Header = 2048
    }
}
