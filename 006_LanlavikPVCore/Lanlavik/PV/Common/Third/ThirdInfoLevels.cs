using System;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>The parts of a third loaded with it.</summary>
    [Flags]
    public enum ThirdInfoLevels
    {
        None = 0,
        ThirdDescription = 1,
        FarmGroupRights = 2,
        AttachedUser = 4,
        Description = 8,
        Synchronization = 16,
        Contact = 32,
        UserInfos = 64,
        ThirdCoreInfos = 128,
        ThirdFarmGroupRightInfos = 256,

        /// <summary>The farm saves' name of the third's own row.</summary>
        Third = ThirdCoreInfos,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        FarmGroups = FarmGroupRights,
        User = AttachedUser
    }
}
