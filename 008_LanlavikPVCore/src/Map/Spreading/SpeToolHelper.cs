/*
 * Static helpers for the map's spreading-plan tools. They check whether a tool is enabled from
 * plot settings and function rights, find sheets, map SPEKinds to object kinds, and compute target
 * surfaces. Surfaces move in steps: ResetSurfaces sets each target's Surface to its full geometry
 * area, and ResetSnas loads the polygonal SNA shapes. Substract then replaces each Surface with
 * the area left after the SNA subtraction. CopySurface copies those values into calculated-surface
 * records, and ToSpreadingTargetSurface or ToPlotSurfaces convert a record into SPE surface
 * objects marked with the given calculation origin.
 */
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.SNA;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap;
using Lanlavik.PV.Core.Map.Sheet;
using Lanlavik.PV.Core.Map.SNA.Substract;
using Lanlavik.PV.Core.Map.Spreading.Compute;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;
using Lanlavik.IC.Core.Geometries;
using System.Collections.Generic;
using System;
using Lanlavik.PV.Core.Map.Config;
using Sna = Lanlavik.PV.Core.Map.Spreading.Compute.Sna;

namespace Lanlavik.PV.Core.Map.Spreading
{
    public static class SpeToolHelper
    {
        /// <summary>
        /// A null sheet or one whose IsVisible is already true is left untouched, so BeginEdit on
        /// its settings is only called when the flag has to change.
        /// </summary>
        public static void EnsureSheetVisible(MapCategorySheetView sheet)
        {
            if (sheet == null)
            {
                return;
            }

            if (sheet.MapSheetSettings.IsVisible == true)
            {
                return;
            }

            sheet.MapSheetSettings.BeginEdit();
            sheet.MapSheetSettings.IsVisible = true;
        }

        public static MapCategorySheetView GetExclusionCauseFarmGroupSheet(SheetManagerModule sheetModule)
        {
            // Both conditions must hold, the exclusion-cause farm group kind and the farm link
            // level, and null is returned when no sheet matches.
            return sheetModule.GetSheets().FirstOrDefault(item => item.LookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.ExclusionCauseFarmGroup &&
                                                         item.LookupSheet.RightLinkLevel == RightLinkLevel.Farm);
        }

        public static LookupSheet GetLookupSheet(LookupSheetDataProvider sheetDataProvider, SheetBusinessKindKind sbkk)
        {
            // The filter asks for sheets with groups and entries and sets ApplyRights to false;
            // the business kind is then matched in memory, returning the first match or null.
            var sheetFilter = new LookupSheetFilter() { LoadingLevel = LoadingLevel.SheetAllWithGroupsAndEntries, ApplyRights = false };
            return sheetDataProvider.GetEntities(sheetFilter).Value.FirstOrDefault(item => item.SheetBusinessKind.SheetBusinessKindKind == sbkk);
        }

        /// <summary>
        /// Indique si le calcul du plan d'épandage est disponible
        /// </summary>
        /// <returns>true si le calcul du plan d'épandage est disponible</returns>
        public static bool IsSpreadingPlanToolAvailable()
        {
            // Both the nonzero IsSPEManaged setting and a right of at least SelectInsertDelete on
            // the function are required; the same pattern repeats for the next two tools with
            // other function names.
            return SettingsManager.GetSettings<PlotSettings>().IsSPEManaged != (short)0 &&
                  FunctionManager.Instance.GetFunction("ComputeSpreadingPlan").RightType >= RightType.SelectInsertDelete;
        }

        /// <summary>
        /// Indique si le calcul de Spe est disponible
        /// </summary>
        /// <returns>true si le calcul de Spe est disponible</returns>
        public static bool IsSpeToolAvailable()
        {
            return SettingsManager.GetSettings<PlotSettings>().IsSPEManaged != (short)0 &&
                   FunctionManager.Instance.GetFunction("ComputeSpe").RightType >= RightType.SelectInsertDelete;
        }

        /// <summary>
        /// Indique si la mise à jour des parcelles est disponible
        /// </summary>
        /// <returns>true si la mise à jour des parcelles est disponible</returns>
        public static bool IsUpdatePlotSpeToolAvailable()
        {
            return SettingsManager.GetSettings<PlotSettings>().IsSPEManaged != (short)0 &&
                  FunctionManager.Instance.GetFunction("UpdatePlotSpe").RightType >= RightType.SelectInsertDelete;
        }

        /// <summary>
        /// Indique si le calcul de Znt est disponible
        /// </summary>
        /// <returns>true si le calcul de Znt est disponible</returns>
        public static bool IsZntToolAvailable()
        {
            // Unlike the three SPE checks, this one depends only on the function right and ignores
            // the IsSPEManaged setting.
            return FunctionManager.Instance.GetFunction("ComputeZnt").RightType >= RightType.SelectInsertDelete;
        }
        public static bool IsSubstractSnaAvailable()
        {
            Function function = FunctionManager.Instance.GetFunction("249");
            // A missing function yields false here, and the threshold is SelectInsert rather than
            // the SelectInsertDelete used by the other tools.
            return function != null && function.RightType >= RightType.SelectInsert;
        }

        public static bool IsExclusionCause(ObjectKind kind)
        {
            int value = (int)kind;
            // The enum's integer value is tested against fixed inclusive bounds: 27, 30 and 36
            // give true, 26 and 37 give false, 93 gives true, and any value from 94 to 114 gives
            // false.
            if ((value >= 27 && value <= 36) ||
                value == 93 ||
                (value >= 115 && value <= 123))
            {
                return true;
            }

            return false;
        }

        public static ObjectKind GetExcludedAreaObjectKind(SPEKinds speKind)
        {
            // Each of the three listed SPEKinds maps to one excluded-area kind, and any other
            // value throws NotSupportedException.
            switch (speKind)
            {
                case SPEKinds.Spe4m:
                    return ObjectKind.ExcludedCropArea;
                case SPEKinds.Spe6m:
                    return ObjectKind.ExcludedEcology;
                case SPEKinds.Spe20m:
                    return ObjectKind.ExcludedOtherArea;
                default:
                    throw new NotSupportedException();
            }
        }

        public static ObjectKind GetExclusionZoneObjectKind(SPEKinds speKind, SPESettingsKind settingskind)
        {
            // The SPE settings kind picks the MapSpreading exclusion family and any other settings
            // kind picks the SpreadingExclusionZone family; for example, Spe6m with SPE gives
            // MapSpreadingSpread6Exclusion, otherwise SpreadingExclusionZone6.
            switch (speKind)
            {
                case SPEKinds.Spe4m:
                    return settingskind == SPESettingsKind.SPE ? ObjectKind.MapSpreadingSpread4Exclusion : ObjectKind.SpreadingExclusionZone4;
                case SPEKinds.Spe6m:
                    return settingskind == SPESettingsKind.SPE ? ObjectKind.MapSpreadingSpread6Exclusion : ObjectKind.SpreadingExclusionZone6;
                case SPEKinds.Spe20m:
                    return settingskind == SPESettingsKind.SPE ? ObjectKind.MapSpreadingSpread20Exclusion : ObjectKind.SpreadingExclusionZone20;
                default:
                    throw new NotSupportedException();
            }
        }

        public static void ResetSurfaces(IList<SpreadingTarget> targets)
        {
            foreach (var st in targets)
            {
                // This overwrites any earlier value, including a surface already reduced by
                // Substract, with the full geometry area converted to decimal.
                st.Surface = (decimal)st.Geometry.Area();
            }
        }

        public static void ResetSnas(Snas snas, List<SnaMapObject> snaMo)
        {
            List<Sna> snasToLoadList = new List<Sna>();
            foreach (var snaMapObject in snaMo)
            {
                //Check si l'objet cartographique est bien une forme exploitable de type polygone
                GeometryBase geometryFull = GeometryBase.FromWKB(snaMapObject.MapObject.Wkb, snaMapObject.MapObject.SrsId);
                // Shapes rebuilt from the WKB in their own SRS are kept only if they are a Polygon
                // or MultiPolygon; any other geometry is skipped without error.
                if (geometryFull is Polygon || geometryFull is MultiPolygon)
                {
                    Sna sna = new Sna(snaMapObject.Sna.Id, snaMapObject.Sna.FarmId, geometryFull);
                    snasToLoadList.Add(sna);
                }
            }
            // The filtered list is passed to Reset in a single call after the loop, even when no
            // shape qualified and the list is empty.
            snas.Reset(snasToLoadList);

        }

        public static Progressable Substract(IList<SpreadingTarget> targets, Snas snas)
        {
            SnaSubstractComputer snaSubstractComputer = new SnaSubstractComputer();
            snaSubstractComputer.Snas = snas;

            // A single computer holding the Snas serves every target, so ResetSnas should fill the
            // Snas first. The Progressable from ForEach carries the per-target work for progress
            // reporting.
            return Progressable.ForEach(targets, item => Substract(snaSubstractComputer, item));
        }

        private static void Substract(SnaSubstractComputer computer, SpreadingTarget st)
        {
            Core.Map.SNA.Substract.Target target = new Core.Map.SNA.Substract.Target();
            target.Geometry = st.Geometry;
            target.FarmId = st.FarmId;

            // The target's geometry and FarmId go to the computer, and the area of the geometry it
            // returns becomes the target's new Surface.
            var substractResult = computer.Execute(target);

            st.Surface = (decimal)substractResult.Area();
        }

        public static void CopySurface(IList<SpreadingTarget> src, IList<Compute.SpreadingTargetCalculatedSurfaces> dst)
        {
            // Values are copied by index, so dst must list the same targets in the same order as
            // src and hold at least src.Count items; any further dst items are left unchanged.
            for (int i = 0; i < src.Count;i++)
            {
                var spre = src[i];
                dst[i].Surface = spre.Surface;
            }
        }

        public static SpreadingTargetSPESurface ToSpreadingTargetSurface(Compute.SpreadingTargetCalculatedSurfaces src, SpeCalculationOrigin origin)
        {
            var spreadingTargetSurface = new SpreadingTargetSPESurface();
            spreadingTargetSurface.SpreadingTargetId = src.SpreadingTarget.Id;
            spreadingTargetSurface.Surface = src.Surface;
            spreadingTargetSurface.Surfaces = new System.Collections.Generic.List<SPESpreadingSurface>();

            // One SPESpreadingSurface is added per surface kind, each marked managed with
            // IsManaged set to 1 and tagged with the given origin.
            foreach (var surface in src.SurfaceKinds)
            {
                SPESpreadingSurface speSpreadingSurface = new SPESpreadingSurface();
                speSpreadingSurface.SPEKindId = surface.SurfaceKind.Id;
                speSpreadingSurface.IsSurfaceCalculated = origin;
                speSpreadingSurface.IsManaged = 1;
                speSpreadingSurface.SpreadingSurface = surface.SpreadingSurface;
                spreadingTargetSurface.Surfaces.Add(speSpreadingSurface);
            }

            return spreadingTargetSurface;
        }

        public static System.Tuple<Guid, PlotSurfaces> ToPlotSurfaces(Compute.SpreadingTargetCalculatedSurfaces src, SpeCalculationOrigin origin)
        {
            Tuple<Guid, PlotSurfaces> tuple = Tuple.Create(src.SpreadingTarget.Id, new PlotSurfaces());
            tuple.Item2.PlotSPESpreadingSurfaces = new SPESpreadingSurfaceCollection();
            // ZNT surfaces are left null, so only the SPE collection is filled for the plot keyed
            // by the spreading target's Id.
            tuple.Item2.PlotZNTSpreadingSurfaces = null;
            // A missing surface is stored as -1: a null Surface gives -1, while 12.5 stays 12.5.
            tuple.Item2.Surface = src.Surface.GetValueOrDefault(-1);

            foreach (var surface in src.SurfaceKinds)
            {
                PlotSPESpreadingSurface speSpreadingSurface = new PlotSPESpreadingSurface();
                speSpreadingSurface.SPEKindId = surface.SurfaceKind.Id;
                speSpreadingSurface.IsSurfaceCalculated = origin;
                speSpreadingSurface.IsManaged = 1;
                speSpreadingSurface.SpreadingSurface = surface.SpreadingSurface;
                tuple.Item2.PlotSPESpreadingSurfaces.Add(speSpreadingSurface);
            }


            return tuple;
        }

    }
}
