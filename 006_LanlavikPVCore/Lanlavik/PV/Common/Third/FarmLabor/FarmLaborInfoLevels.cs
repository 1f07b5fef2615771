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
        Basic = Description,
        // The levels the import services ask for; bits chosen.
        /// <summary>The farm labor's contract.</summary>
        Contract = 4096,
        /// <summary>Name of the parent (the company or farm group the labor belongs to).</summary>
        ParentName = 8192,
        FarmGroupName = 16384,
        /// <summary>Whether the labor sends sales.</summary>
        SendingSales = 32768,
        /// <summary>The import's simple load: the description.</summary>
        Simple = Description,
        /// <summary>The user attached to the labor.</summary>
        User = AttachedUser,
        /// <summary>Every part.</summary>
        Complete = Description | FarmLaborDescription | Address | Contact | AttachedUser | FarmGroupRights | Definition | Infos | MainLabor | RoleRef | Synchronization | ThirdProperty | Contract | ParentName | FarmGroupName | SendingSales,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        ExecutionTaskMaster = 65536,
        FarmGroups = FarmGroupRights,
        Header = Description,
        Supplier = 131072,
        UserRight = AttachedUser,
        MINIMAL = Description,
        /// <summary>The load tests' name of the farm labour screen's load: the labours complete.</summary>
        AllLabor = Complete
    }
}
