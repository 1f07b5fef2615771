using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Core.Map.Spreading
{
    public static class SpeHelper
    {
        /// <summary>
        /// Fonction qui détermine si au moins un des éléments d'une énumération ISPESpreadingSurfaceView possède une surface SPE calculée
        /// </summary>
        /// <param name="views">Enrégistrements dont il faut valider si une surface a été calculée</param>
        /// <returns>Si au moins un des enregistrements de l'énumération a une surface spe calculée</returns>
        public static bool HaveAnySpeCalculated(IEnumerable<ISPESpreadingSurfaceView> views)
        {
            // Any state other than No counts as calculated.
            return views.Any(item => item.IsSurfaceCalculated != Lanlavik.PV.Common.Parcels.Plot.SpeCalculationOrigin.Undefined);
        }

        /// <summary>
        /// Fonction qui calcule la surface non épandable
        /// </summary>
        /// <param name="speSurfaces">Surfaces SPE visibles dans l'écran</param>
        public static decimal NonSpreadingSurface(IEnumerable<ISPESpreadingSurfaceView> speSurfaces, decimal surface, PlotSettings plotSettings)
        {           
            // The rows are read by position: the first is manure, the second liquid manure, the
            // third other effluent. Rows after the third are ignored. Starting below zero marks
            // that no managed row was seen.
            decimal max = -1;
            int i = 0;
            foreach (ISPESpreadingSurfaceView item in speSurfaces)
            {
                // The index is advanced in the switch expression, so a skipped row still moves the
                // position forward.
                switch (i++)
                {
                    case 0:
                        if (plotSettings.IsSPEManureManaged != 1)
                            continue;
                        max = Math.Max(max,item.SpreadingSurface.Value);
                        break;
                    case 1:
                        if (plotSettings.IsSPELiquidManureManaged != 1)
                            continue;
                        max = Math.Max(max, item.SpreadingSurface.Value);
                        break;
                    case 2:
                        if (plotSettings.IsSPEOtherManaged != 1)
                            continue;
                        max = Math.Max(max, item.SpreadingSurface.Value);
                        break;
                }
            }
            // When no kind is managed, the whole plot counts as spreadable and zero is returned.
            if (max < 0)
                return 0;
            // The largest managed surface is kept. For example, a surface of 10 with managed rows
            // of 3 and 4 gives 10 - 4 = 6.
            return surface - max;
        }

        /// <summary>
        /// Retourne la liste des lignes de surfaces spe visibles afin de ne pas afficher les lignes correspondantes aux types de surface non managées
        /// </summary>
        public static IEnumerable<ISPESpreadingSurfaceView> VisibleSpeSpreadingSurfaces(IEnumerable<ISPESpreadingSurfaceView> surfaces, PlotSettings plotSettings)
        {
            int i = 0;
            foreach (var surface in surfaces)
            {
                // Each position is matched to the same setting as in NonSpreadingSurface, so the
                // visible rows agree with the computed surface.
                switch (i)
                {
                    case 0:
                        if (plotSettings.IsSPEManureManaged == 1)
                            yield return surface;
                        break;
                    case 1:
                        if (plotSettings.IsSPELiquidManureManaged == 1)
                            yield return surface;
                        break;
                    case 2:
                        if (plotSettings.IsSPEOtherManaged == 1)
                            yield return surface;
                        break;
                    default:
                        // Rows after the third have no setting, so enumeration stops there.
                        yield break;
                }
                i += 1;
            }
        }
    }
}
