using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using static Lanlavik.Math;
using Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>Permet de modifier les épandage surface des st, parcelle...</summary>
    internal class SpeSpreadingSurface
    {
        /// <summary>Indique si les surfaces exclues ont été modifiées.</summary>
        public bool UpdatedExcludedAreaWarning { get; private set; }

        /// <summary>
        /// Indique dans le cas de modification des surfaces que les surfaces exclues on été recalculées
        /// et qu'il faut les recalculer dans la page épandage.
        /// </summary>
        public bool RefreshExcludedAreas { get; private set; }

        /// <summary>Permet de remettre à zéro les booléens publics de la classe.</summary>
        public void Reset()
        {
            UpdatedExcludedAreaWarning = false;
            RefreshExcludedAreas = false;
        }

        /// <summary>Appelé dans le cas de fusion de parcelles.</summary>
        /// <param name="result">Nouvelle parcelle.</param>
        /// <param name="sources">Parcelles à fusionner.</param>
        public void Merged(PlotView result, IEnumerable<PlotView> sources)
        {
            Merged(result.PlotSurfaces.PlotSPESpreadingSurfaces,
                   sources.Select(item => item.PlotSurfaces.PlotSPESpreadingSurfaces));
        }

        /// <summary>Appelé dans le cas de fusion de Surface d'épandage.</summary>
        /// <param name="result">Nouvelle Surface d'épandage.</param>
        /// <param name="sources">Surface d'épandage à fusionner.</param>
        public void Merged(SpreadingUnitView result, IEnumerable<SpreadingUnitView> sources)
        {
            Merged(result.SPESpreadingSurfaces, sources.Select(item => item.SPESpreadingSurfaces));
        }

        /// <summary>Appelé dans le cas de Merged.</summary>
        /// <param name="result">Nouvelle parcelle/unité d'épandage.</param>
        /// <param name="sources">Parcelles/unités d'épandage à fusionner.</param>
        private void Merged(IEnumerable<ISPESpreadingSurfaceView> result,
                            IEnumerable<IEnumerable<ISPESpreadingSurfaceView>> sources)
        {
            // The flags are read before the result is marked as user input. After that no surface
            // of the result would count as calculated.
            bool calculated = HaveAnySurfaceCalculated(sources);
            // The flags are combined with OR, so they stay set across calls until Reset.
            UpdatedExcludedAreaWarning |= calculated;
            RefreshExcludedAreas |= calculated;
            // Only the new item is marked. The sources are left as they are.
            SetIsSurfaceCalculated(result.Yield(), SpeCalculationOrigin.UserInput);
        }

        /// <summary>Appelé lorsque l'on coupe des parcelles.</summary>
        /// <param name="results">Parcelles nouvellement créées.</param>
        public void Cutted(IEnumerable<PlotView> results)
        {
            Cutted(results.Select(item => item.PlotSurfaces.PlotSPESpreadingSurfaces));
        }

        /// <summary>Appelé lorsque l'on coupe des unités d'épandages.</summary>
        /// <param name="results">Unités d'épandages nouvellement créées.</param>
        public void Cutted(IEnumerable<SpreadingUnitView> results)
        {
            Cutted(results.Select(item => item.SPESpreadingSurfaces));
        }

        private void Cutted(IEnumerable<IEnumerable<ISPESpreadingSurfaceView>> results)
        {
            bool calculated = HaveAnySurfaceCalculated(results);
            UpdatedExcludedAreaWarning |= calculated;
            RefreshExcludedAreas |= calculated;
            // The new items are both checked and marked, so they are checked first, before marking
            // clears them.
            SetIsSurfaceCalculated(results, SpeCalculationOrigin.UserInput);
        }

        /// <summary>Appelé lors de la modification de parcelles.</summary>
        /// <param name="plots">Parcelles modifiées.</param>
        public void GeometryModified(IEnumerable<PlotView> plots)
        {
            GeometryModified(plots.Select(item => item.PlotSurfaces.PlotSPESpreadingSurfaces));
        }

        /// <summary>Appelé lors de la modification de surfaces d'épandage.</summary>
        /// <param name="units">Surfaces d'épandage modifiées.</param>
        public void GeometryModified(IEnumerable<SpreadingUnitView> units)
        {
            GeometryModified(units.Select(item => item.SPESpreadingSurfaces));
        }

        private void GeometryModified(IEnumerable<IEnumerable<ISPESpreadingSurfaceView>> modified)
        {
            bool calculated = HaveAnySurfaceCalculated(modified);
            UpdatedExcludedAreaWarning |= calculated;
            RefreshExcludedAreas |= calculated;
            SetIsSurfaceCalculated(modified, SpeCalculationOrigin.UserInput);
        }

        /// <summary>Appelé lors de la suppression de parcelles.</summary>
        /// <param name="deleted">Parcelles supprimées.</param>
        public void Deleted(IEnumerable<PlotView> deleted)
        {
            Deleted(deleted.Select(item => item.PlotSurfaces.PlotSPESpreadingSurfaces));
        }

        /// <summary>Appelé lors de la suppression d'unités d'épandages.</summary>
        /// <param name="deleted">unités d'épandages supprimées.</param>
        public void Deleted(IEnumerable<SpreadingUnitView> deleted)
        {
            Deleted(deleted.Select(item => item.SPESpreadingSurfaces));
        }

        private void Deleted(IEnumerable<IEnumerable<ISPESpreadingSurfaceView>> deleted)
        {
            bool calculated = HaveAnySurfaceCalculated(deleted);
            // Deleted items need no warning, but the excluded areas still have to be recalculated.
            RefreshExcludedAreas |= calculated;
        }

        /// <summary>Permet de gérer le changement des épandage utilisateur.</summary>
        /// <param name="plot">Parcelle dont il faut gerer les épandages.</param>
        /// <param name="newValue">Nouvelles surfaces d'épandage utilisateur.</param>
        /// <param name="oldValue">Anciennes surfaces d'épandage utilisateur.</param>
        public static void SurfaceUserChanged(PlotView plot, decimal newValue, decimal oldValue, int decimals)
        {
            SurfaceUserChanged(plot.PlotSurfaces.PlotSPESpreadingSurfaces, newValue, oldValue, decimals);
        }

        /// <summary>Permet de gérer le changement des épandage utilisateur.</summary>
        /// <param name="unit">Surface épandage dont il faut gerer les épandages.</param>
        /// <param name="newValue">Nouvelles surfaces d'épandage utilisateur.</param>
        /// <param name="oldValue">Anciennes surfaces d'épandage utilisateur.</param>
        /// <param name="decimals">Nombre de décimal du champs de la grille à modifier.</param>
        public static void SurfaceUserChanged(SpreadingUnitView unit, decimal newValue, decimal oldValue, int decimals)
        {
            SurfaceUserChanged(unit.SPESpreadingSurfaces, newValue, oldValue, decimals);
        }

        private static void SurfaceUserChanged(IEnumerable<ISPESpreadingSurfaceView> speSurfaces,
                                               decimal newValue,
                                               decimal oldValue,
                                               int decimals)
        {
            foreach (ISPESpreadingSurfaceView spreadingSurface in speSurfaces)
            {
                // BeginEdit is called only once per surface, so an edit already open is not
                // restarted.
                if (!spreadingSurface.IsEditing)
                {
                    ((IEditableObject)spreadingSurface).BeginEdit();
                }

                // Surfaces already entered by hand only follow the new total when it lowers them
                // or when they matched the old total at the grid's precision.
                if (spreadingSurface.IsSurfaceCalculated == SpeCalculationOrigin.UserInput)
                {
                    // Edition de la surface manuellement.
                    if (spreadingSurface.SpreadingSurface > newValue ||
                        Round(RoundKind.Standard, spreadingSurface.SpreadingSurface.Value, decimals) ==
                        Round(RoundKind.Standard, oldValue, decimals))
                    {
                        // Ici j'affecte les nouvelles surfaces utilisateurs à toutes les surfaces qui ont la même.
                        spreadingSurface.SpreadingSurface = newValue;
                    }
                }
                else
                {
                    // The gap between the old total and this surface is the excluded part; it is
                    // kept as the total changes. Example: old 10, this 8, new 12 gives 10.
                    decimal spreadingDifference = oldValue - spreadingSurface.SpreadingSurface.Value;
                    // If the new total is smaller than the kept gap, the surface is clamped to
                    // zero and marked as user input, so later edits stop following the total.
                    if (newValue - spreadingDifference < decimal.Zero)
                    {
                        spreadingSurface.SpreadingSurface = decimal.Zero;
                        spreadingSurface.IsSurfaceCalculated = SpeCalculationOrigin.UserInput;
                    }
                    else
                    {
                        spreadingSurface.SpreadingSurface = newValue - spreadingDifference;
                    }
                }

                // The change is raised after the assignment so the grid shows the value even when
                // an unchanged value raises nothing.
                spreadingSurface.RefreshSpreadingSurface();
            }
        }

        /// <summary>Modifie la surface d'épandage utilisateur sur une surface d'épandage.</summary>
        /// <param name="speSurface">Surface d'épandage a modifier.</param>
        /// <param name="plot">Parcelle contenant la surface d'épandage</param>
        /// <param name="newValue">Nouvelle valeur.</param>
        public static void SpreadableSurfaceUserChanged(ISPESpreadingSurfaceView speSurface,
                                                        PlotView plot,
                                                        decimal newValue)
        {
            SpreadableSurfaceUserChanged(speSurface,
                                         plot.PlotSurfaces.PlotSPESpreadingSurfaces.Cast<ISPESpreadingSurfaceView>()
                                             .ToList(),
                                         plot.PlotSurfaces.Surface.Value,
                                         newValue);
        }

        /// <summary>Modifie la surface d'épandage utilisateur sur une surface d'épandage.</summary>
        /// <param name="speSurface">Surface d'épandage a modifier.</param>
        /// <param name="unit">Surface épandage contenant la surface d'épandage</param>
        /// <param name="newValue">Nouvelle valeur.</param>
        public static void SpreadableSurfaceUserChanged(ISPESpreadingSurfaceView speSurface,
                                                        SpreadingUnitView unit,
                                                        decimal newValue)
        {
            SpreadableSurfaceUserChanged(speSurface,
                                         unit.SPESpreadingSurfaces.Cast<ISPESpreadingSurfaceView>().ToList(),
                                         unit.Surface.Value,
                                         newValue);
        }

        private static void SpreadableSurfaceUserChanged(ISPESpreadingSurfaceView speSurface,
                                                         List<ISPESpreadingSurfaceView> speSurfaces,
                                                         decimal totalSurface,
                                                         decimal newValue)
        {
            // Below zero or above the total, the value is clamped. Otherwise the value already on
            // the surface is kept as it is.
            speSurface.IsSurfaceCalculated = SpeCalculationOrigin.UserInput;
            if (newValue < decimal.Zero)
            {
                speSurface.SpreadingSurface = decimal.Zero;
            }

            if (newValue > totalSurface)
            {
                speSurface.SpreadingSurface = totalSurface;
            }

            // Only a change to the first surface is copied to the next two, so the list must hold
            // at least three surfaces when the first is edited.
            if (speSurface == speSurfaces[0])
            {
                CopyIfSameSurface(speSurface, speSurfaces[1], totalSurface);
                CopyIfSameSurface(speSurface, speSurfaces[2], totalSurface);
            }
        }

        private static void CopyIfSameSurface(ISPESpreadingSurfaceView src,
                                              ISPESpreadingSurfaceView dst,
                                              decimal totalSurface)
        {
            // Only a surface still at the full total and above the new value is lowered, so a
            // smaller value a user has already set is kept.
            if (dst.SpreadingSurface > src.SpreadingSurface && dst.SpreadingSurface == totalSurface)
            {
                ((IEditableObject)dst).BeginEdit();
                dst.SpreadingSurface = src.SpreadingSurface;
                dst.IsSurfaceCalculated = SpeCalculationOrigin.UserInput;
            }
        }

        private static bool HaveAnySurfaceCalculated(
            IEnumerable<IEnumerable<ISPESpreadingSurfaceView>> views)
        {
            return views.Any(item => SpeHelper.HaveAnySpeCalculated(item));
        }

        private static void SetIsSurfaceCalculated(
            IEnumerable<IEnumerable<ISPESpreadingSurfaceView>> views, SpeCalculationOrigin value)
        {
            // Surfaces that already hold the value are skipped, so no edit is opened on them.
            foreach (var item in from surfaces in views
                                 from surface in surfaces
                                 where surface.IsSurfaceCalculated != value
                                 select surface)
            {
                if (!item.IsEditing)
                {
                    ((IEditableObject)item).BeginEdit();
                }

                item.IsSurfaceCalculated = value;
            }
        }
    }
}
