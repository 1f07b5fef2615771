/*
 * Offers a fixed set of hail-protection kinds as a lookup list, taking the values from the enum
 * rather than from a data provider.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape
{
    /// <summary>
    /// Objet de saisie de "Type de protection anti-grêle" d'une parcelle plantée vigne
    /// </summary>
    public class LookupHailProtectionKindModule : EnumLookupModule<LookupHailProtectionKindModule, HailProtectionKind>
    {
        #region Overrides

        /// <summary>
        /// Yields ten values lazily in exactly this order, with None first, and that is the order
        /// the list receives. Any enum member not yielded here is not offered.
        /// </summary>
        protected override IEnumerable<HailProtectionKind> LoadValues()
        {
            yield return HailProtectionKind.None;
            yield return HailProtectionKind.AntiHailNetIridium;
            yield return HailProtectionKind.AntiHailNetBluePearl;
            yield return HailProtectionKind.AntiHailNetTitaniumCarbon;
            yield return HailProtectionKind.AntiHailNetTime2010;
            yield return HailProtectionKind.AntiHailNetAlliance2Machine;
            yield return HailProtectionKind.AntiHailNetAlliance2Metal;
            yield return HailProtectionKind.AntiHailNetSniper;
            yield return HailProtectionKind.AntiHailNetProtection;
            yield return HailProtectionKind.AntiHailNetDefliec;

        }

        #endregion Overrides
    }
}
