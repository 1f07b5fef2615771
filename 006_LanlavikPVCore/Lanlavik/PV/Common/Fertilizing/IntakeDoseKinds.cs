using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Kinds of fertilizer intake doses. Organic (the effective dose an action's supply stores) and Mineral (the
    /// quantity times the content of the fertilizer data set; the total in the stored doses) are the two dose kinds
    /// the engine computes: its column table packs them as 1 and 2, so the kinds it is asked for name one of them.
    /// Foreseen and Realized name the doses loaded for the ceilings and comparisons (the stored effective dose).
    /// </summary>
    [Flags]
    public enum IntakeDoseKinds
    {
        None = 0,
        Organic = 1,
        Mineral = 2,
        Foreseen = 4,
        Realized = 8,
        /// <summary>The effective dose.</summary>
        Effective = Organic,
        /// <summary>The dose of the quantity of fertilizer brought (quantity times content).</summary>
        FertilizerQuantity = Mineral,
        /// <summary>The mineral part brought (quantity times content).</summary>
        MineralPart = Mineral,
        fIMineralIntakeDose = Mineral,
        fIOrganicIntakeDose = Organic,
        FertilizerMineralNitrogenApports = Mineral,
        FertilizerOrganicNitrogenApports = Organic,
        Total = Organic | Mineral,
        // Names the supply, fertilizing and economic screens use; the next free bits.
        PerAction = 16
    }
}
