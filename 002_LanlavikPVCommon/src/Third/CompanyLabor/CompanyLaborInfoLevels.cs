using System;

namespace Lanlavik.PV.Common.Third.CompanyLabor
{
    /// <summary>The parts of a company labor loaded with it.</summary>
    [Flags]
    public enum CompanyLaborInfoLevels
    {
        None = 0,
        Description = 1,
        Associations = 2,
        UserRoleSet = 4,
        InfosPVComplementary = 8,
        FarmGroupRights = 16,
        Base = 32,
        Users = 64,
        EntityRef = 128,
        AttachedUser = 256,
        /// <summary>The third's description (name, address...), which the Description block loads from PV.Third.</summary>
        ThirdDescription = Description,
        // The levels the import services ask for; bits chosen.
        Contract = 512,
        ParentName = 1024,
        FarmGroupName = 2048,
        SendingSales = 4096,
        /// <summary>Only the company labors that are farm labors.</summary>
        FarmLaborOnly = 8192,
        /// <summary>The import's simple load: the description.</summary>
        Simple = Description,
        /// <summary>The user attached to the labor.</summary>
        User = AttachedUser,
        /// <summary>The import's update of a labor's farm group rights (the FarmGroupRights block).</summary>
        FarmGroupRight = FarmGroupRights,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        InfoLevels4 = 16384,
        Third = ThirdDescription
    }
}
