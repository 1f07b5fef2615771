using System;

namespace Lanlavik.PV.Common.Third.FarmLabor
{
    /// <summary>The parts of a farm labor loaded with it.</summary>
    [Flags]
    public enum FarmLaborInfoLevels
    {
        None = 0,
        Description = 1,
        FarmLaborDescription = 2,
        Address = 4,
        Contact = 8,
        AttachedUser = 16,
        FarmGroupRights = 32,
        Definition = 64,
        Infos = 128,
        MainLabor = 256,
        RoleRef = 512,
        Synchronization = 1024,
        ThirdProperty = 2048,
        /// <summary>The basic load: the description.</summary>
        Basic = Description
    }
}
