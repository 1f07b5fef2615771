/*
 * Builds spreading units from four kinds of source object: secondary map objects, cadastral plots,
 * plots and islets. Each entry point first loads what every item needs and returns as soon as a
 * violation has been merged into its result. Then, for each source item, it builds one unit and
 * pairs it with that item's map object. Each per-item builder sets defaults, a name, a city and
 * references, and converts the source surface to hectares. It then calls InitializeGeoData, which
 * gives the unit and its map object one new shared id, the destination sheet and kind, and one SPE
 * surface per SPE kind. A counter passed by ref numbers generated names across one entry call. The
 * caller's nameGenerated flag is set to true once any name is generated; nothing here resets it to
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List.City;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Map.Spreading
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
    /// <summary>
    /// Holds no state of its own: everything flows through parameters, ref arguments and the
    /// returned BusinessResult, so each entry point can be called on its own.
    /// </summary>
    static class SpreadingUnitCopier
    {
        #region "Private methods"

        /// <summary>
        /// Writes into both objects, so the map object later returned next to the unit carries the
        /// destination kind, sheet and the new id. planSurface and surface are kept apart because
        /// the plot, cadastral and islet callers pass different values for them.
        /// </summary>
        private static void InitializeGeoData(decimal planSurface, decimal surface, PVMapObject mo, 
            SPEKindCollection speKinds, CopyToSettings copyToSettings, SpreadingUnit su)
        {
            // A fresh Guid per call, so copying the same source twice gives two distinct units and
            // map objects. The map object's Id is overwritten with it, which is what links the
            // pair.
            su.MapObjectId = Guid.NewGuid();
            mo.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
            mo.Id = su.MapObjectId;
            mo.SheetId = copyToSettings.DestinationSheetId;
            su.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
            su.PlanSurface = planSurface;
            su.Surface = surface;
            // Must run after su.Surface is assigned, because every SPE surface copies that value.
            InitializeSPESurfaces(speKinds, su);
        }

        /// <summary>
        /// Replaces any existing list rather than appending. Order follows the enumeration order of
        /// speKinds, starting at 1. For example, three kinds give orders 1, 2 and 3, each with
        /// SpreadingSurface equal to su.Surface. An empty collection leaves an empty list.
        /// </summary>
        private static void InitializeSPESurfaces(SPEKindCollection speKinds, SpreadingUnit su)
        {
            su.SPESpreadingSurfaces = new List<SPESpreadingSurface>();

            int order = 1;
            foreach (SPEKind speKind in speKinds)
            {
                var spreadingSurface = new SPESpreadingSurface();
                spreadingSurface.SPEKindName = speKind.Name;
                spreadingSurface.Order = order;
                spreadingSurface.SpreadingSurface = su.Surface;
                su.SPESpreadingSurfaces.Add(spreadingSurface);
                order++;
            }
        }

        /// <summary>
        /// Opens and disposes its own connection on each call. A lookup failure comes back as
        /// violations in the result, not as an exception. The per-item builders call this twice per
        /// item, so each unit costs two connections.
        /// </summary>
        private static BusinessResult<Unit> GetConvertionUnit(PlotKindSurfaceUnitType unitType)
        {
            BusinessResult<Unit> conversionUnitResult;
            using (var cn = new Progiciel.Data.Connect())
            {
                cn.Open();
                conversionUnitResult = Core.List.Unit.UnitHelperService.GetUnit(unitType, cn);
            }

            return conversionUnitResult;
        }

        /// <summary>
        /// Unlike the other entry points, this one looks up no map objects: each secondary object
        /// already carries its map object. The hectare unit is loaded once for the whole batch, and
        /// a city id is resolved for every object.
        /// </summary>
        internal static BusinessResult<List<SpreadingUnitMapObject>> InitializeUnitSpreadingsFromSecondaryObjets(IList<SecondaryObjectMapObject> secondaryObjects, CopyToSettings copyToSettings, ref bool nameGenerated)
        {
            var spreadingUnitsWithMo = new BusinessResult<List<SpreadingUnitMapObject>>();
            spreadingUnitsWithMo.Value = new List<SpreadingUnitMapObject>();

            BusinessResult br = new BusinessResult();

            // Conversion unit
            var conversionUnitResult = GetConvertionUnit(PlotKindSurfaceUnitType.Hectare);
            // Merging the unit lookup here means a failed lookup returns before any unit is built.
            spreadingUnitsWithMo.Merge(conversionUnitResult);

            // Returns with an empty Value list, since nothing has been added yet.
            if (spreadingUnitsWithMo.HasViolations())
            {
                return spreadingUnitsWithMo;
            }

            var conversionUnit = conversionUnitResult.Value;

            //SPE
            var speKinds = PlotDalService.LoadSPEKinds(LoadingLevel.Full, null, spreadingUnitsWithMo);
            // LoadSPEKinds writes straight into spreadingUnitsWithMo here, so the check can follow
            // immediately without a merge.
            if (spreadingUnitsWithMo.HasViolations())
            {
                return spreadingUnitsWithMo;
            }

            // One counter for the whole batch, so generated names are numbered 1, 2, 3 across all
            // objects. Objects that have their own name do not use up a number.
            int ind = 1;

            CityPVDalService cityDalService = new CityPVDalService();

            var functionManager = ComputeRightDalService.GetFunctions(null, br, false);
            // Computed once, from rights on type "31", and passed to every city lookup in the
            // loop.
            bool forceAddCity = FunctionManagerServerHelper.IsRightTypeCreation(functionManager, "31") || FunctionManagerServerHelper.IsRightTypeAddFromReferential(functionManager, "31");

            foreach (var so in secondaryObjects)
            {
                // The unit is built before its city is known. If the city lookup then fails, the
                // method returns the units added so far without this one.
                SpreadingUnit su = InitializeSpreadingUnitFromSecondaryObject(so.SecondaryObject, so.MapObject, copyToSettings, conversionUnit, speKinds, ref nameGenerated, ref ind);
                Guid cityId = cityDalService.GetCityIdForPlot(so.MapObject, copyToSettings.DestinationFarmId, forceAddCity, spreadingUnitsWithMo);
                if (spreadingUnitsWithMo.HasViolations())
                {
                    return spreadingUnitsWithMo;
                }

                // Stored as the Guid's string form.
                su.CityId = cityId.ToString();

                spreadingUnitsWithMo.Value.Add(new SpreadingUnitMapObject { SpreadingUnit = su, MapObject = so.MapObject });
            }

            return spreadingUnitsWithMo;
        }

        /// <summary>
        /// The name comes from the secondary object when it has one. The surface comes from the map
        /// object's Area, converted from the reference unit to hectares and used as both plan
        /// surface and surface.
        /// </summary>
        private static SpreadingUnit InitializeSpreadingUnitFromSecondaryObject(SecondaryObject so, PVMapObject mo, CopyToSettings copyToSettings, Unit conversionUnit, SPEKindCollection speKinds, ref bool nameGenerated, ref int ind)
        {
            var su = new SpreadingUnit();
            SpreadingUnitRule.InitializeDefaultValues(su, copyToSettings.DestinationFarmId);

            if (!string.IsNullOrEmpty(so.Name))
            {
                su.Name = so.Name;
            }
            else
            {
                nameGenerated = true;
                // With ind at 1, the first unnamed object gets the resource text followed by " 1".
                // The counter then moves to 2 for the next unnamed one.
                su.Name = ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.SpreadingUnit") + " " + ind;
                ind++;
            }

            decimal surface = UnitHelper.ConvertFromReferenceUnit(conversionUnit, (decimal)mo.Area).Value;

            InitializeGeoData(surface, surface, mo, speKinds, copyToSettings, su);

            return su;
        }

        /// <summary>
        /// Items with an empty map-object id, or whose map object is not returned by the loader,
        /// are skipped silently. Value can therefore hold fewer entries than cadastralPlots.
        /// </summary>
        internal static BusinessResult<List<SpreadingUnitMapObject>> InitializeSpreadingUnitsFromCadastralPlots(CadastralPlotCollection cadastralPlots, CopyToSettings copyToSettings, ref bool nameGenerated)
        {
            var spreadingUnitsWithMo = new BusinessResult<List<SpreadingUnitMapObject>>();
            spreadingUnitsWithMo.Value = new List<SpreadingUnitMapObject>();

            List<PVMapObject> mapObjects = new List<PVMapObject>();
            // Empty ids are filtered out so the loader is only asked for real ids.
            var cadastralPlotMoIds = new List<Guid>(from i in cadastralPlots where !GuidHelper.IsNullOrEmpty(i.MapObjectId) select i.MapObjectId);

            BusinessResult br = new BusinessResult();
            // With no ids at all, mapObjects stays empty, every plot is skipped, and only the SPE
            // kinds are still loaded.
            if (cadastralPlotMoIds.Any())
            {
                // Loading all mapview items
                mapObjects = MapObjectDalService.LoadMapObjects(cadastralPlotMoIds, copyToSettings.SourceSheetId, br);
                spreadingUnitsWithMo.Merge(br);
                if (spreadingUnitsWithMo.HasViolations())
                {
                    return spreadingUnitsWithMo;
                }
            }

            //SPE
            var speKinds = PlotDalService.LoadSPEKinds(LoadingLevel.Full, null, br);
            // br is reused after the map-object load, so it is merged again before this check.
            spreadingUnitsWithMo.Merge(br);
            if (spreadingUnitsWithMo.HasViolations())
            {
                return spreadingUnitsWithMo;
            }

            SpreadingUnit su;
            PVMapObject mo;

            int ind = 1;

            foreach (var cadastralPlot in cadastralPlots)
            {
                // A linear search per item, so the matching cost grows with items times loaded map
                // objects.
                mo = mapObjects.FirstOrDefault(o => o.Id == cadastralPlot.MapObjectId);
                if (mo != null)
                {
                    su = InitializeSpreagingUnitFromCadastralPlot(cadastralPlot, mo, speKinds, copyToSettings, ref nameGenerated, ref ind);
                    spreadingUnitsWithMo.Value.Add(new SpreadingUnitMapObject { SpreadingUnit = su, MapObject = mo });
                }
            }

            return spreadingUnitsWithMo;
        }

        /// <summary>
        /// cp.Surface is read as technical hectares and cp.MapSurface as the plan surface. The name
        /// comes from Locality, falling back to a generated name.
        /// </summary>
        private static SpreadingUnit InitializeSpreagingUnitFromCadastralPlot(CadastralPlot cp, PVMapObject mo, SPEKindCollection speKinds, CopyToSettings copyToSettings, ref bool nameGenerated, ref int ind)
        {
            var su = new SpreadingUnit();
            SpreadingUnitRule.InitializeDefaultValues(su, copyToSettings.DestinationFarmId);

            su.CityId = cp.CityId;

            if (!string.IsNullOrEmpty(cp.Locality))
            {
                su.Name = cp.Locality;
            }
            else
            {
                nameGenerated = true;
                su.Name = ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.SpreadingUnit") + " " + ind;
                ind++;
            }

            // Section and plan number are concatenated with no separator. For example, section
            // "AB" and plan number "12" give "AB12".
            su.CadastralReferences = cp.Section + cp.PlanNumber;

            #region "Conversion unit"

            // The first unit interprets the source value and the second is the hectare target.
            // Both lookups run again for every plot.
            var unitHectareResult = GetConvertionUnit(PlotKindSurfaceUnitType.TechnicalHectare);
            var unitHectare = unitHectareResult.Value;
            var conversionUnitResult = GetConvertionUnit(PlotKindSurfaceUnitType.Hectare);
            var conversionUnit = conversionUnitResult.Value;

            // A two-step conversion: from the source unit into the reference unit, then from the
            // reference unit into hectares.
            var surface = UnitHelper.ConvertToReferenceUnit(unitHectare, cp.Surface);
            surface = UnitHelper.ConvertFromReferenceUnit(conversionUnit, surface);

            #endregion

            InitializeGeoData(cp.MapSurface.Value, surface.Value, mo, speKinds, copyToSettings, su);
            return su;
        }

        /// <summary>
        /// Same flow as the cadastral-plot entry point: map objects are loaded from the source
        /// sheet by id, SPE kinds are loaded, and plots without a loaded map object are skipped.
        /// </summary>
        internal static BusinessResult<List<SpreadingUnitMapObject>> InitializeSpreadingUnitsFromPlots(PlotCollection plots, CopyToSettings copyToSettings, ref bool nameGenerated)
        {
            var spreadingUnitsWithMo = new BusinessResult<List<SpreadingUnitMapObject>>();
            spreadingUnitsWithMo.Value = new List<SpreadingUnitMapObject>();

            List<PVMapObject> mapObjects = new List<PVMapObject>();
            var plotMoIds = new List<Guid>(from i in plots where !GuidHelper.IsNullOrEmpty(i.MapObjectId) select i.MapObjectId);

            BusinessResult br = new BusinessResult();
            if (plotMoIds.Any())
            {
                // Loading all mapview items
                mapObjects = MapObjectDalService.LoadMapObjects(plotMoIds, copyToSettings.SourceSheetId, br);
                spreadingUnitsWithMo.Merge(br);
                if (spreadingUnitsWithMo.HasViolations())
                {
                    return spreadingUnitsWithMo;
                }
            }

            //SPE
            var speKinds = PlotDalService.LoadSPEKinds(LoadingLevel.Full, null, br);
            spreadingUnitsWithMo.Merge(br);
            if (spreadingUnitsWithMo.HasViolations())
            {
                return spreadingUnitsWithMo;
            }

            SpreadingUnit su;
            PVMapObject mo;

            int ind = 1;

            foreach (var plot in plots)
            {
                mo = mapObjects.FirstOrDefault(o => o.Id == plot.MapObjectId);
                if (mo != null)
                {
                    su = InitializeSpreagingUnitFromPlot(plot, mo, speKinds, copyToSettings, ref nameGenerated, ref ind);
                    spreadingUnitsWithMo.Value.Add(new SpreadingUnitMapObject { SpreadingUnit = su, MapObject = mo });
                }
            }

            return spreadingUnitsWithMo;
        }

        /// <summary>
        /// Reads the city and name from PlotDescription. It also fills an islet reference and a
        /// list of cadastral references. Its surface is read as legal hectares, while the plan
        /// surface is taken as is.
        /// </summary>
        private static SpreadingUnit InitializeSpreagingUnitFromPlot(Plot plot, PVMapObject mo, SPEKindCollection speKinds, CopyToSettings copyToSettings, ref bool nameGenerated, ref int ind)
        {
            var su = new SpreadingUnit();
            SpreadingUnitRule.InitializeDefaultValues(su, copyToSettings.DestinationFarmId);

            su.CityId = plot.PlotDescription.CityId;


            if (!string.IsNullOrEmpty(plot.PlotDescription.Name))
            {
                su.Name = plot.PlotDescription.Name;
            }
            else
            {
                nameGenerated = true;
                su.Name = ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.SpreadingUnit") + " " + ind;
                ind++;
            }

            // Loads the linked islet under the source farms and farm groups. Each plot with an
            // islet costs one load.
            if (plot.PlotDescription.IsletId.HasValue)
            {
                BusinessResult br = new BusinessResult();

                IsletFilter isletFilter = new IsletFilter();
                isletFilter.Ids = new HashSet<Guid> { plot.PlotDescription.IsletId.Value };
                isletFilter.LoadingLevel = LoadingLevel.Reduced;
                isletFilter.DefaultFilterSettings = new Common.Settings.DefaultFilterSettings();
                isletFilter.DefaultFilterSettings.FarmIds = copyToSettings.SourceFarmIds;
                isletFilter.DefaultFilterSettings.FarmGroupIds = copyToSettings.SourceFarmGroupIds;

                IsletCollection res = IsletDalService.LoadNoSync(isletFilter, null, br);

                // The code is only copied when exactly one islet comes back and it has a code.
                // Otherwise IsletReference keeps whatever the defaults set.
                if (res != null && res.Count == 1 && res.First().Code.HasValue)
                {
                    // Invariant culture keeps the reference text independent of the current
                    // culture.
                    su.IsletReference = res.First().Code.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            // Skipped for a null or empty list, leaving CadastralReferences as the defaults left
            // it.
            if (plot.PlotCadastralPlots != null && plot.PlotCadastralPlots.Any())
            {
                var sbCadastralPlot = new StringBuilder();

                foreach (var plotCadastralPlot in plot.PlotCadastralPlots)
                {
                    // The separator goes before every entry but the first. For example, two linked
                    // plots "A1" and "B2" give "A1 ; B2".
                    if (sbCadastralPlot.Length > 0)
                    {
                        sbCadastralPlot.Append(" ; ");
                    }

                    sbCadastralPlot.Append(plotCadastralPlot.CadastralPlot.Section);
                    sbCadastralPlot.Append(plotCadastralPlot.CadastralPlot.PlanNumber);
                }

                su.CadastralReferences = sbCadastralPlot.ToString();
            }

            #region "Conversion unit"

            // Plots use legal hectares, where cadastral plots use technical hectares and islets
            // use cadastral hectares.
            var unitHectareResult = GetConvertionUnit(PlotKindSurfaceUnitType.LegalHectare);
            var unitHectare = unitHectareResult.Value;
            var conversionUnitResult = GetConvertionUnit(PlotKindSurfaceUnitType.Hectare);
            var conversionUnit = conversionUnitResult.Value;

            var surface = UnitHelper.ConvertToReferenceUnit(unitHectare, plot.PlotSurfaces.Surface);
            surface = UnitHelper.ConvertFromReferenceUnit(conversionUnit, surface);

            #endregion

            InitializeGeoData(plot.PlotSurfaces.PlanSurface.Value, surface.Value, mo, speKinds, copyToSettings, su);
            return su;
        }

        /// <summary>
        /// Public, unlike the other entry points, but follows the same load, check and per-item
        /// pattern. It takes any IEnumerable, which is enumerated once for the ids and once for the
        /// loop.
        /// </summary>
        public static BusinessResult<List<SpreadingUnitMapObject>> InitializeSpreadingUnitsFromIslets(
            IEnumerable<Islet> islets, CopyToSettings copyToSettings, ref bool nameGenerated)
        {
            var spreadingUnitsWithMo = new BusinessResult<List<SpreadingUnitMapObject>>();
            spreadingUnitsWithMo.Value = new List<SpreadingUnitMapObject>();

            List<PVMapObject> mapObjects = new List<PVMapObject>();
            var isletMoIds = new List<Guid>(from i in islets where !GuidHelper.IsNullOrEmpty(i.MapObjectId) select i.MapObjectId);

            BusinessResult br = new BusinessResult();
            if (isletMoIds.Any())
            {
                // Loading all mapview items
                mapObjects = MapObjectDalService.LoadMapObjects(isletMoIds, copyToSettings.SourceSheetId, br);
                spreadingUnitsWithMo.Merge(br);
                if (spreadingUnitsWithMo.HasViolations())
                {
                    return spreadingUnitsWithMo;
                }
            }

            //SPE
            var speKinds = PlotDalService.LoadSPEKinds(LoadingLevel.Full, null, br);
            spreadingUnitsWithMo.Merge(br);
            if (spreadingUnitsWithMo.HasViolations())
            {
                return spreadingUnitsWithMo;
            }

            int ind = 1;
            SpreadingUnit su;
            PVMapObject mo;

            foreach (var islet in islets)
            {
                // Islets whose map object was not loaded produce no unit.
                mo = mapObjects.FirstOrDefault(o => o.Id == islet.MapObjectId);
                if (mo != null)
                {
                    su = InitializeSpreagingUnitFromIslet(islet, mo, speKinds, copyToSettings, ref nameGenerated, ref ind);
                    spreadingUnitsWithMo.Value.Add(new SpreadingUnitMapObject { SpreadingUnit = su, MapObject = mo });
                }
            }

            return spreadingUnitsWithMo;
        }

        /// <summary>
        /// The islet's code becomes the islet reference, or an empty string when there is none.
        /// PlanSurface is both the plan surface and the value converted from cadastral hectares.
        /// </summary>
        private static SpreadingUnit InitializeSpreagingUnitFromIslet(Islet islet, PVMapObject mo,
            SPEKindCollection speKinds, CopyToSettings copyToSettings, ref bool nameGenerated, ref int ind)
        {
            var su = new SpreadingUnit();
            SpreadingUnitRule.InitializeDefaultValues(su, copyToSettings.DestinationFarmId);

            su.CityId = islet.CityId;

            su.IsletReference = islet.Code.HasValue ? islet.Code.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : String.Empty;

            // Set after InitializeDefaultValues, so any land lender the defaults assigned is
            // cleared.
            su.LandLenderId = null;

            if (!string.IsNullOrEmpty(islet.Name))
            {
                su.Name = islet.Name;
            }
            else
            {
                nameGenerated = true;
                su.Name = ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.SpreadingUnit") + " " + ind;
                ind++;
            }

            #region "Conversion unit"

            var unitHectareResult = GetConvertionUnit(PlotKindSurfaceUnitType.CadastralHectare);
            var unitHectare = unitHectareResult.Value;
            var conversionUnitResult = GetConvertionUnit(PlotKindSurfaceUnitType.Hectare);
            var conversionUnit = conversionUnitResult.Value;

            // The same plan surface feeds the conversion and is passed unchanged below, so the two
            // values differ only by the unit conversion.
            var surface = UnitHelper.ConvertToReferenceUnit(unitHectare, islet.PlanSurface.Value);
            surface = UnitHelper.ConvertFromReferenceUnit(conversionUnit, surface);

            #endregion

            InitializeGeoData(islet.PlanSurface.Value, surface.Value, mo, speKinds, copyToSettings, su);

            return su;
        }

        #endregion
    }
}
