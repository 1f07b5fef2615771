using System;
using Lanlavik.Data;

namespace Lanlavik.PV.Common
{
    /// <summary>Commercial modules of a licence, as flags; the name is the module code and the data value the column of PV.Licence.</summary>
    [Flags]
    public enum CommercialModuleKinds
    {
        [EnumValueDescription("None", "None")]
        None = 0,
        [EnumValueDescription("Core", "Core")]
        Core = 1,
        [EnumValueDescription("MFARM", "MultiFarm")]
        MFARM = 2,
        [EnumValueDescription("MCOMP", "MultiComp")]
        MCOMP = 4,
        [EnumValueDescription("MUSER", "MultiUser")]
        MUSER = 8,
        [EnumValueDescription("MAP", "Map")]
        MAP = 16,
        [EnumValueDescription("EXTINPUT", "ExtInput")]
        EXTINPUT = 32,
        [EnumValueDescription("SPREADPLAN", "SpreadPlan")]
        SPREADPLAN = 64,
        [EnumValueDescription("PURCHFARM", "PurchFarm")]
        PURCHFARM = 128,
        [EnumValueDescription("MAINTEQUIP", "MaintEquip")]
        MAINTEQUIP = 256,
        /// <summary>The agricultural thirds (the initialisation gives the main company its companies with it); number and code chosen.</summary>
        [EnumValueDescription("AGRITHIRD", "AgriThird")]
        AGRITHIRD = 512,
        // Names the supply, fertilizing and economic screens use; the next free bits.
        EquipmentModule = 1024,
        ServerEngine = 2048
    }
}
