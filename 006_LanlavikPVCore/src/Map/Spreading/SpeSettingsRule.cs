using Lanlavik.IC.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using System;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Contains <see cref="PlotSettings"/> rules.
    /// </summary>
    public static class SpeSettingsRule
    {
        /// <summary>
        /// Get the user agreements of current farm for a given SPE kind.
        /// </summary>
        /// <param name="ps">The <see cref="PlotSettings"/>.</param>
        /// <param name="speKind">The SPE kind to get.</param>
        /// <returns>True if is handle, false if not.</returns>
        public static bool IsHandled(PlotSettings ps, SPEKind speKind)
        {
            switch (speKind.Kind)
            {
                // Each kind needs both the global SPE flag and its own flag to be non-zero.
                case SPEKinds.ManureSPE:
                    return ps.IsSPEManaged != 0 && ps.IsSPEManureManaged != 0;

                case SPEKinds.LiquidManureSPE:
                    return ps.IsSPEManaged != 0 && ps.IsSPELiquidManureManaged != 0;

                case SPEKinds.OtherSPE:
                    return ps.IsSPEManaged != 0 && ps.IsSPEOtherManaged != 0;

                default:
                    // Any SPE kind other than these three throws.
                    throw new NotSupportedException();
            }
        }
    }
}
