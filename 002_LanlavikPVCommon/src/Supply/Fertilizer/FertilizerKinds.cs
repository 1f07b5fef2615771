using System;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>
    /// Kinds of fertilizer. Undefined, Mineral and Organic take their values from 016/018
    /// (Lanlavik.PV.ParcelActivity.Activities.Enums.FertilizerKinds); the engine selects several as flags and packs
    /// Mineral and Organic as the two kinds of its intake-dose columns, so the other names are made of them.
    /// </summary>
    [Flags]
    public enum FertilizerKinds
    {
        Undefined = 0,
        None = Undefined,
        Mineral = 1,
        Organic = 2,
        /// <summary>Calcic amendments: the mineral kind whose calcium is read from the neutralizing content.</summary>
        AmendingCalcic = Mineral,
        /// <summary>Mineral and organic fertilizers together.</summary>
        OrgMineral = Mineral | Organic,
        /// <summary>The solid fertilizers, mineral and organic (two doses a plot).</summary>
        SolidMineral = Mineral | Organic,
        /// <summary>The ferti diagnoses' names of the mineral and organic fertilizers.</summary>
        MineralFertilizer = Mineral,
        OrganicFertilizer = Organic,
        OrganicAndMineral = Mineral | Organic
    }
}
