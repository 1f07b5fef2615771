/*
 * Copies map objects from one sheet kind to another sheet or concept. It splits the ids into
 * batches, sends each batch to the input service for its kind, and turns the results into a
 * message for the user. Static checks decide which source sheet kinds may feed which destination
 * kinds, and which geometry types fit a destination. FromText copies cadastral plots by id.
 * FromMap dispatches on the source sheet kind. FromExternalObject builds new map objects from a
 * virtual sheet's geometries and attributes. Every entry point shows progress in a Wait dialog,
 * stops after the first failed batch and gathers the copied ids through MergeResult.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Operations.BoundingBoxes;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Common.Map.SNA;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Map.Loading;
using Lanlavik.PV.Core.Map.PrintingZone;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Core.Map.SIE;
using Lanlavik.PV.Core.Map.SNA;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Map.ZDH;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Map.Copy
{
    public class CopyToEngine
    {
        /// <summary>
        /// Has two roles: a pseudo external variable name that AddExtraVariableMappings puts into a
        /// mapping, and the marker that GetExternalVarValues looks for before building the joined
        /// parcel reference instead of reading a single property.
        /// </summary>
        private const string _sigpacRecintoVariableName = "lanlavik_sigpac_recinto_name";

        /// <summary>
        /// Read only by AddExtraVariableMappings, which looks up the destination object business
        /// kind in it.
        /// </summary>
        public IObjectProvider ObjectProvider { get; private set; }

        /// <summary>
        /// Passed unchanged to every copy service. It also provides the source and destination
        /// kinds that pick the copy path and the names used in the result messages.
        /// </summary>
        public CopyToSettings CopyToSettings { get; private set; }

        /// <summary>
        /// Changes how cadastral plots are routed in CopyCadastralPlots, and is one condition for
        /// adding the parcel reference mapping in AddExtraVariableMappings.
        /// </summary>
        public bool IsMapMode { get; private set; }

        public CopyToEngine(IObjectProvider objectProvider, CopyToSettings copyToSettings, bool isMapMode)
        {
            this.ObjectProvider = objectProvider;
            this.CopyToSettings = copyToSettings;
            this.IsMapMode = isMapMode;
        }

        /// <summary>
        /// A Tipe destination is rejected before anything else. A Tipe source accepts any
        /// destination that CheckWfsSheetCompatibility accepts, whatever its kind. Otherwise the
        /// source kind picks one helper, which looks only at the destination kind. The rules are
        /// not symmetric: a CadastralPlot source may go to Plot, but a Plot source may not go to
        /// CadastralPlot. Any source kind not listed in the switch returns false.
        /// </summary>
        public static bool CheckSheetCompatibility(LookupSheet src, LookupSheet dst)
        {
            if (dst.SheetBusinessKind.SheetBusinessKindType == SheetBusinessKindType.Tipe)
            {
                return false;
            }

            if (src.SheetBusinessKind.SheetBusinessKindType == SheetBusinessKindType.Tipe)
            {
                return CheckWfsSheetCompatibility(dst);
            }

            switch (src.SheetBusinessKind.SheetBusinessKindKind)
            {
                case SheetBusinessKindKind.Plot:
                    return CheckPlotSheetCompatibility(dst);
                case SheetBusinessKindKind.Islet:
                    return CheckIsletSheetCompatibility(dst);
                case SheetBusinessKindKind.SoilAnalysis:
                    return CheckSoilAnalysisSheetCompatibility(dst);
                // Sia, SecondaryObject and Measure sources share one rule, just as they share one
                // copy path in MapCopy.
                case SheetBusinessKindKind.Sia:
                case SheetBusinessKindKind.SecondaryObject:
                case SheetBusinessKindKind.Measure:
                    return CheckSecondaryObjectSheetCompatibility(dst);
                case SheetBusinessKindKind.CadastralPlot:
                    return CheckCadastralPlotSheetCompatibility(dst);
                case SheetBusinessKindKind.ExclusionCause:
                    return CheckExclusionCauseSheetCompatibility(dst);
                case SheetBusinessKindKind.SIE:
                    return CheckSIESheetCompatibility(dst);
                case SheetBusinessKindKind.ZDH:
                    return CheckZDHSheetCompatibility(dst);
                case SheetBusinessKindKind.SNA:
                    return CheckSNASheetCompatibility(dst);
                case SheetBusinessKindKind.PlantedGrape:
                    return CheckPlantedGrapeSheetCompatibility(dst);
                case SheetBusinessKindKind.PrintingZone:
                    return CheckPrintingZoneSheetCompatibility(dst);
                case SheetBusinessKindKind.SpreadingUnit:
                    return CheckSpreadingUnitSheetCompatibility(dst);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Used only for Tipe sources. The Tipe check on dst repeats the caller's own check, so
        /// this method still returns false for Tipe destinations when called on its own.
        /// </summary>
        private static bool CheckWfsSheetCompatibility(LookupSheet dst)
        {
            if (dst.SheetBusinessKind.SheetBusinessKindType == SheetBusinessKindType.Tipe)
            {
                return false;
            }

            switch (dst.SheetBusinessKind.SheetBusinessKindKind)
            {
                case SheetBusinessKindKind.Plot:
                case SheetBusinessKindKind.Islet:
                case SheetBusinessKindKind.SecondaryObject:
                case SheetBusinessKindKind.CadastralPlot:
                case SheetBusinessKindKind.ExclusionCause:
                case SheetBusinessKindKind.Sia:
                case SheetBusinessKindKind.SIE:
                case SheetBusinessKindKind.Measure:
                case SheetBusinessKindKind.SpreadingUnit:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// These helpers compare only the destination's kind and ignore its type. Of them, only
        /// CheckSecondaryObjectSheetCompatibility also rejects Tipe, which the public entry point
        /// has already done.
        /// </summary>
        private static bool CheckSpreadingUnitSheetCompatibility(LookupSheet sheet)
        {
            return sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Sia ||
                   sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SecondaryObject ||
                   sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.ExclusionCause;
        }

        /// <summary>
        /// A printing zone can only go to another printing zone sheet, the narrowest rule in this
        /// set.
        /// </summary>
        private static bool CheckPrintingZoneSheetCompatibility(LookupSheet sheet)
        {
            return sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.PrintingZone;
        }

        private static bool CheckPlantedGrapeSheetCompatibility(LookupSheet sheet)
        {
            return sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Sia ||
                   sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SecondaryObject;
        }

        private static bool CheckSIESheetCompatibility(LookupSheet sheet)
        {
            return sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Sia ||
                   sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SecondaryObject ||
                   sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SIE;
        }

        private static bool CheckZDHSheetCompatibility(LookupSheet sheet)
        {
            return sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Sia ||
                   sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SecondaryObject;
        }

        private static bool CheckSNASheetCompatibility(LookupSheet sheet)
        {
            return sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Sia ||
                   sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SecondaryObject ||
                   sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.ExclusionCause ||
                   sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SIE;
        }

        private static bool CheckExclusionCauseSheetCompatibility(LookupSheet sheet)
        {
            return sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Sia ||
                   sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SecondaryObject;
        }

        private static bool CheckCadastralPlotSheetCompatibility(LookupSheet sheet)
        {
            return sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Plot
                   || sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Sia
                   || sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SecondaryObject
                   || sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SpreadingUnit;
        }

        /// <summary>
        /// The widest rule: a Sia, SecondaryObject or Measure source may go to ten destination
        /// kinds. Among the source rules, this is the only one that accepts SoilAnalysis,
        /// CadastralPlot, SIE or Measure destinations.
        /// </summary>
        private static bool CheckSecondaryObjectSheetCompatibility(LookupSheet sheet)
        {
            if (sheet.SheetBusinessKind.SheetBusinessKindType == SheetBusinessKindType.Tipe)
            {
                return false;
            }

            return  sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Plot || 
                    sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SecondaryObject || 
                    sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Measure || 
                    sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Sia || 
                    sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Islet ||
                    sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SoilAnalysis ||
                    sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.CadastralPlot ||
                    sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.ExclusionCause ||
                    sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SIE ||
                    sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SpreadingUnit;
        }

        private static bool CheckSoilAnalysisSheetCompatibility(LookupSheet sheet)
        {
            return sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Sia || sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SecondaryObject;
        }

        private static bool CheckIsletSheetCompatibility(LookupSheet sheet)
        {
            return sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Plot ||
                   sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Sia ||
                   sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SecondaryObject ||
                   sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Islet ||
                   sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SpreadingUnit;
        }

        private static bool CheckPlotSheetCompatibility(LookupSheet sheet)
        {
            return (sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Plot ||
                    sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Sia ||
                    sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Measure ||
                    sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SecondaryObject ||
                    sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Islet ||
                    sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.ExclusionCause ||
                    sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SpreadingUnit);
        }

        /// <summary>
        /// Returns true as soon as any object business kind of the destination sheet has the
        /// selected geometry type. A Line kind also accepts a selected RasterEx, Polygon or
        /// MultiPolygon. For example, a selected Polygon fits a sheet whose kinds are Point and
        /// Line, but not one whose kinds are Point only. A sheet with no object business kinds
        /// returns false.
        /// </summary>
        public static bool CheckObjectCompatibility(GeometryType selectedGeometryType, LookupSheet secondSheet)
        {
            foreach (GeometryType geometryType in secondSheet.SheetBusinessKind.ObjectBusinessKinds.Select(o => o.GeometryType))
            {
                if (geometryType == selectedGeometryType)
                {
                    return true;
                }

                if (geometryType == GeometryType.Line
                    && (selectedGeometryType == GeometryType.RasterEx || selectedGeometryType == GeometryType.Polygon || selectedGeometryType == GeometryType.MultiPolygon))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies cadastral plots by id. Each TextCopy call gets 200 ids. For 450 ids, the batches
        /// hold 200, 200 and 50, and the progress bar moves to 200, 400 and then 450.
        /// </summary>
        public BusinessResult<CopyToResult> FromText(List<Guid> idsSource)
        {
            BusinessResult<CopyToResult> result = new BusinessResult<CopyToResult>()
            {
                Value = new CopyToResult()
                {
                    CopiedMapObjectIds = new List<Guid>(),
                    CopiedIds = new List<Guid>()
                }
            };

            string label = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.WaitingCopy");

            using (Wait w = new Wait(idsSource.Count, label, true))
            {
                int progress = 0;
                foreach (IEnumerable<Guid> idsSegment in idsSource.Batch(200))
                {
                    // The HashSet removes duplicate ids within a batch. Progress then moves by the
                    // number of distinct ids, which can leave the bar short of idsSource.Count.
                    HashSet<Guid> ids = new HashSet<Guid>(idsSegment);
                    BusinessResult<CopyToResult> brSources = this.TextCopy(ids);
                    result.Merge(brSources);
                    // The batch's status is merged before the check, so an error ends the loop.
                    // The ids from the failed batch are not added to the totals, and later batches
                    // are never sent.
                    if (!result.IsSuccess)
                    {
                        break;
                    }

                    // MergeResult keeps the first non-empty message, so with several batches the
                    // message shown is the one built for the first batch.
                    MergeResult(brSources.Value, result.Value);

                    progress += ids.Count;
                    w.Position = progress;
                }
            }

            return result;
        }

        /// <summary>
        /// Always copies through CopyCadastralPlots, whatever the source kind, and then builds a
        /// message for the batch. The message names the destination concept rather than the
        /// destination sheet, which is the difference from MakeResult.
        /// </summary>
        private BusinessResult<CopyToResult> TextCopy(HashSet<Guid> ids)
        {
            BusinessResult<CopyToResult> result = new BusinessResult<CopyToResult>();
            result.Value = new CopyToResult();
            result.Value.CopiedMapObjectIds = new List<Guid>();
            result.Value.CopiedIds = new List<Guid>();
            int totalCount = ids.Count;

            var tmpBusinessResult = this.CopyCadastralPlots(ids);

            result.Merge(tmpBusinessResult);

            // Value is checked for null because CopyCadastralPlots returns an empty result when no
            // branch applies. In that case nothing is added, and the batch reports the multi-user
            // error below.
            if (tmpBusinessResult.Value != null)
            {
                result.Value.CopiedMapObjectIds.AddRange(tmpBusinessResult.Value.CopiedMapObjectIds);
                result.Value.CopiedIds.AddRange(tmpBusinessResult.Value.CopiedIds);
                result.Value.NameGenerated = tmpBusinessResult.Value.NameGenerated;
            }

            // When referenced entities are reported, the result is returned with no message, so
            // the caller's message stays as it was.
            if (result.EntitiesRef.Count > 0)
            {
                return result;
            }

            if (result.Value.CopiedMapObjectIds == null || result.Value.CopiedMapObjectIds.Count == 0)
            {
                result.Value.Message = ApplicationResources.Instance.GetString("Core.Map.SideBar.Copy.CopyToForm.MultiUserError");
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                // DestinationConceptId is turned into an invariant-culture string and parsed into
                // a CopyToConcept. Its resource key then supplies the localized concept name used
                // in the messages.
                CopyToConcept copyToConcept = EnumHelperPV.EnumValueOf<CopyToConcept>(this.CopyToSettings.DestinationConceptId.ToString(System.Globalization.CultureInfo.InvariantCulture));
                string toString = ApplicationResources.Instance.GetString("Core.Map.SideBar.SideBar." + EnumHelperPV.ResourceValueOf(copyToConcept));

                // totalCount is the number of distinct ids in this batch. For example, 10 ids with
                // 7 copied gives a difference of 3, which uses the plural message with "3". 9
                // copied gives a difference of 1, which uses the ForOne message.
                if (result.Value.CopiedMapObjectIds.Count == totalCount)
                {
                    sb.Append(ApplicationResources.Instance.GetString("Core.Map.SideBar.Copy.CopyToForm.CopyCompleted", toString));
                }
                else
                {
                    if (totalCount - result.Value.CopiedMapObjectIds.Count > 1)
                    {
                        sb.Append(
                            ApplicationResources.Instance.GetString(
                                "Core.Map.SideBar.Copy.CopyToForm.CopyNotCompleted",
                                (totalCount - result.Value.CopiedMapObjectIds.Count).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                toString));
                    }
                    else
                    {
                        sb.Append(ApplicationResources.Instance.GetString("Core.Map.SideBar.Copy.CopyToForm.CopyNotCompletedForOne", toString));
                    }
                }

                if (result.Value.NameGenerated)
                {
                    sb.Append(" " + ApplicationResources.Instance.GetString(("Core.Map.SideBar.Copy.CopyToForm.FieldNameGenerated")));
                }

                result.Value.Message = sb.ToString();
            }

            return result;
        }

        /// <summary>
        /// Same batching as FromText, but the distinct Ids of the map object views go to MapCopy,
        /// which picks the service from the source sheet kind.
        /// </summary>
        public BusinessResult<CopyToResult> FromMap(List<IMapObjectView> source)
        {
            BusinessResult<CopyToResult> result = new BusinessResult<CopyToResult>()
            {
                Value = new CopyToResult()
                {
                    CopiedMapObjectIds = new List<Guid>(),
                    CopiedIds = new List<Guid>()
                }
            };

            string label = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.WaitingCopy");

            using (Wait w = new Wait(source.Count, label, true))
            {
                int progress = 0;
                foreach (var mapObjectViewsSegment in source.Batch(200))
                {
                    HashSet<Guid> ids = new HashSet<Guid>(mapObjectViewsSegment.Select(item => item.Id));
                    BusinessResult<CopyToResult> brSources = this.MapCopy(ids);
                    result.Merge(brSources);
                    if (!result.IsSuccess)
                    {
                        break;
                    }

                    MergeResult(brSources.Value, result.Value);

                    progress += ids.Count;
                    w.Position = progress;
                }
            }

            return result;
        }

        /// <summary>
        /// Picks a copy service from SourceSheetBusinessKindKind, then passes its result to
        /// MakeResult with the batch size to build the message. The elapsed time goes to the trace
        /// output.
        /// </summary>
        private BusinessResult<CopyToResult> MapCopy(HashSet<Guid> ids)
        {
            BusinessResult<CopyToResult> tmpBusinessResult = new BusinessResult<CopyToResult>();
            BusinessResult brExtra = new BusinessResult();

            Stopwatch sw = Stopwatch.StartNew();
            int totalCount = ids.Count;

            switch (this.CopyToSettings.SourceSheetBusinessKindKind)
            {
                case SheetBusinessKindKind.Plot:
                    tmpBusinessResult = this.CopyPlots(ids);
                    break;
                case SheetBusinessKindKind.Islet:
                    // Islets and soil analysis return a CopyToResult directly, not a
                    // BusinessResult. The shared brExtra is merged into the status, and the
                    // returned object becomes Value.
                    CopyToResult copyToResult = this.CopyIslets(ids, brExtra);
                    tmpBusinessResult.Merge(brExtra);
                    tmpBusinessResult.Value = copyToResult;
                    break;
                case SheetBusinessKindKind.SoilAnalysis:
                    CopyToResult soilAnalysisCopyResult = this.CopySoilAnalysis(ids, brExtra);
                    tmpBusinessResult.Merge(brExtra);
                    tmpBusinessResult.Value = soilAnalysisCopyResult;
                    break;
                // These three kinds use the same service call. The service receives the settings,
                // which include the source kind.
                case SheetBusinessKindKind.Sia:
                case SheetBusinessKindKind.SecondaryObject:
                case SheetBusinessKindKind.Measure:
                    tmpBusinessResult = this.CopySecondaryObject(ids);
                    break;
                // In map mode, cadastral plots go through the same CopyCadastralPlots routing as
                // FromText, which depends on the destination sheet kind.
                case SheetBusinessKindKind.CadastralPlot:
                    tmpBusinessResult = this.CopyCadastralPlots(ids);
                    break;
                case SheetBusinessKindKind.ExclusionCause:
                    tmpBusinessResult = this.CopyExclusionCauses(ids);
                    break;
                case SheetBusinessKindKind.SIE:
                    tmpBusinessResult = this.CopySIE(ids);
                    break;
                case SheetBusinessKindKind.ZDH:
                    tmpBusinessResult = this.CopyZDH(ids);
                    break;
                case SheetBusinessKindKind.SNA:
                    tmpBusinessResult = this.CopySNA(ids);
                    break;
                case SheetBusinessKindKind.PlantedGrape:
                    tmpBusinessResult = this.CopyPlantedGrape(ids);
                    break;
                case SheetBusinessKindKind.PrintingZone:
                    tmpBusinessResult = this.CopyPrintingZone(ids);
                    break;
                case SheetBusinessKindKind.SpreadingUnit:
                    tmpBusinessResult = this.CopySpreadingUnit(ids);
                    break;
                default:
                    // A source kind with no case here throws. CheckSheetCompatibility also returns
                    // false for such kinds.
                    throw new NotImplementedException();
            }

            // MakeResult reads tmpBusinessResult.Value, so every branch above must leave a Value
            // on the result.
            BusinessResult<CopyToResult> result = this.MakeResult(tmpBusinessResult, totalCount);

            sw.Stop();
            Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, " ***** Copie des objets secondaires : {0} ms", sw.ElapsedMilliseconds));
            return result;
        }

        /// <summary>
        /// Builds new objects from the geometries of a virtual sheet and copies them as secondary
        /// objects through the secondary object service. The external variable values of each
        /// object travel with it.
        /// </summary>
        public BusinessResult<CopyToResult> FromExternalObject(SheetRef sheet, List<IMapObjectView> source)
        {
            var vss = sheet.VirtualSource as IVirtualSheetSource;

            // Mappings with an empty external name are removed, and the parcel reference mapping
            // may be added. Both changes are made on the object returned by Clone.
            CopyToSettings settings = this.CopyToSettings.Clone();
            settings.ExternalVarMappings.RemoveAll(item => item.ExternalVarName.IsNullOrEmpty());

            this.AddExtraVariableMappings(settings, vss);

            // The order of this list fixes the order of the values that GetExternalVarValues
            // returns for each object.
            List<string> externalVarNames = settings.ExternalVarMappings.Select(item => item.ExternalVarName).ToList();

            List<SecondaryObjectMapObject> secondaryObjects = new List<SecondaryObjectMapObject>();
            List<string[]> externalVarValues = new List<string[]>();

            using (TransformationCache cache = new TransformationCache())
            {
                // Works out each new map object's bounding in EPSG:3857. The cache is disposed
                // when the loop ends.
                GeoBoundingSrsComputer computer = new GeoBoundingSrsComputer(cache, "EPSG:3857");

                foreach (IMapObjectView mov in source)
                {
                    string[] values = GetExternalVarValues(vss, externalVarNames, mov.MapObjectId);

                    // A source geometry may break into several collectionable parts. Each part
                    // becomes its own PVMapObject and SecondaryObject with fresh Guids. The same
                    // values array is added once per part, which keeps secondaryObjects and
                    // externalVarValues aligned index by index.
                    foreach (CollectionableGeometryBase geo in sheet.Get(mov.MapObjectId).Geometry.AsCollectionables())
                    {
                        PVMapObject mapObject = new PVMapObject();

                        mapObject.Id = Guid.NewGuid();
                        mapObject.Bounding = computer.Compute(geo, null);
                        mapObject.GeometryType = geo.GeometryType;
                        mapObject.SrsId = geo.SrsId;
                        mapObject.Wkb = geo.ToWKB();
                        mapObject.Area = geo.Area();
                        mapObject.ObjectBusinessKindId = mov.ObjectBusinessKind.Id;

                        SecondaryObjectMapObject so = new SecondaryObjectMapObject();

                        so.MapObject = mapObject;
                        so.SecondaryObject = new SecondaryObject();
                        so.SecondaryObject.Id = Guid.NewGuid();
                        // The secondary object points to its new map object's Id and takes the
                        // same object business kind, which comes from the source view.
                        so.SecondaryObject.MapObjectId = so.MapObject.Id;
                        so.SecondaryObject.ObjectBusinessKindId = so.MapObject.ObjectBusinessKindId;

                        secondaryObjects.Add(so);
                        externalVarValues.Add(values);
                    }
                }
            }

            BusinessResult<CopyToResult> result = new BusinessResult<CopyToResult>()
            {
                Value = new CopyToResult()
                {
                    CopiedMapObjectIds = new List<Guid>(),
                    CopiedIds = new List<Guid>()
                }
            };

            string label = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.WaitingCopy");

            using (Wait w = new Wait(secondaryObjects.Count, label, true))
            {
                int progress = 0;

                // Zip pairs each secondary object with its values, and the pairs are sent in
                // batches of 50. Three sources with two parts each give six pairs, all in one
                // batch.
                foreach (IEnumerable<Tuple<SecondaryObjectMapObject, string[]>> segment in secondaryObjects.Zip(externalVarValues, (a, b) => Tuple.Create(a, b)).Batch(50))
                {
                    List<SecondaryObjectMapObject> soSegment = segment.Select(item => item.Item1).ToList();
                    List<string[]> sheetValuesSegment = segment.Select(item => item.Item2).ToList();

                    // Values are passed as null when there is no virtual source or no external
                    // variable is mapped. Otherwise the values for this batch go in the same order
                    // as soSegment.
                    BusinessResult<CopyToResult> brSources =
                        Lanlavik.ServiceModel.ServiceProviderHelper<IInputSecondaryObjectService>.Instance.CopySecondaryObjects(soSegment,
                                                                                                          vss == null ||
                                                                                                          externalVarNames.Count == 0
                                                                                                              ? null
                                                                                                              : sheetValuesSegment,
                                                                                                          settings);
                    // The service result is rewrapped by MakeResult so that its message uses this
                    // batch's count.
                    brSources = this.MakeResult(brSources, soSegment.Count);

                    // Here the ids are merged before the status check, unlike FromText and
                    // FromMap. The ids from a failed batch are therefore still part of the
                    // returned totals.
                    MergeResult(brSources.Value, result.Value);
                    result.Merge(brSources);

                    if (!result.IsSuccess)
                    {
                        break;
                    }

                    progress += soSegment.Count;
                    w.Position = progress;
                }
            }

            return result;
        }

        /// <summary>
        /// Adds a mapping from VAR_CADASTRALPLOT_LOCALITY to the parcel reference variable. All of
        /// these must hold: map mode, right "183" not of type none, a sigpac source whose sheet is
        /// "recinto", a CadastralPlot destination sheet, and a destination object business kind
        /// whose ObjectKind is CadastralPlot.
        /// </summary>
        private void AddExtraVariableMappings(CopyToSettings settings, IVirtualSheetSource vss)
        {
            //Detection du copy vers les parcelles cadastrales en mode carte dans la couche recinto du sigpac

            SigpacSheetSource sigpacSheetSource = vss as SigpacSheetSource;

            if (this.IsMapMode && !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "183")
                && sigpacSheetSource != null && sigpacSheetSource.SheetName == "recinto"
                && settings.DestinationSheetKindKind == SheetBusinessKindKind.CadastralPlot
                && this.ObjectProvider.InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content[settings.DestinationObjectBusinessKindId].ObjectKind == ObjectKind.CadastralPlot)
            {
                // The second argument is the marker name, not a real property.
                // GetExternalVarValues replaces it with the joined parcel reference.
                settings.ExternalVarMappings.Add(new ExternalVariableMapping("VAR_CADASTRALPLOT_LOCALITY", _sigpacRecintoVariableName));
            }
        }

        /// <summary>
        /// Returns one slot per variable name, in the same order. With no virtual source, every
        /// slot stays null. Empty names also leave their slot null.
        /// </summary>
        private static string[] GetExternalVarValues(IVirtualSheetSource vss, IList<string> varNames, Guid mapObjectId)
        {
            string[] values = new string[varNames.Count];
            if (vss == null)
            {
                return values;
            }

            // Reads the properties of the virtual geometry stored under the map object id.
            ExternalGeometry virtualGeo = vss.Content.Items[mapObjectId];

            for (int i = 0; i < varNames.Count; i++)
            {
                string externalVarName = varNames[i];
                if (externalVarName.IsNullOrEmpty())
                {
                    continue;
                }

                if (externalVarName == _sigpacRecintoVariableName)
                {
                    // Joins the values of eight parcel keys, in a fixed order, with ":". Values
                    // that are null are left out, so a parcel lacking "agregado" gives seven parts
                    // and no empty field between colons.
                    values[i] = string.Join(":", new[] { "provincia", "municipio", "agregado", "zona", "poligono", "parcela", "recinto", "uso_sigpac" }.Select(key => virtualGeo.Properties.FirstOrDefault(item => item.Key == key)).Where(item => item.Value != null).Select(item => item.Value));
                }
                else
                {
                    values[i] = virtualGeo.Properties.FirstOrDefault(item => item.Key == externalVarName).Value;
                }
            }

            return values;
        }

        /// <summary>
        /// Adds src's id lists to dst's and ORs the name-generated flag. The message is copied only
        /// while dst has none, so the first non-empty message wins. A null src, as from a service
        /// that set no Value, changes nothing.
        /// </summary>
        private static void MergeResult(CopyToResult src, CopyToResult dst)
        {
            if (src == null)
            {
                return;
            }

            dst.CopiedMapObjectIds.AddRange(src.CopiedMapObjectIds);
            dst.CopiedIds.AddRange(src.CopiedIds);
            dst.NameGenerated |= src.NameGenerated;

            if (dst.Message.IsNullOrEmpty() && !src.Message.IsNullOrEmpty())
            {
                dst.Message = src.Message;
            }
        }

        /// <summary>
        /// Copies the status and the id lists of tmpBusinessResult into a new result and writes a
        /// message based on the destination sheet name. The lists are assigned by reference, not
        /// copied.
        /// </summary>
        private BusinessResult<CopyToResult> MakeResult(BusinessResult<CopyToResult> tmpBusinessResult, int totalCount)
        {
            BusinessResult<CopyToResult> result = new BusinessResult<CopyToResult>();
            result.Value = new CopyToResult();
            result.Merge(tmpBusinessResult);
            result.Value.CopiedMapObjectIds = tmpBusinessResult.Value.CopiedMapObjectIds;
            result.Value.CopiedIds = tmpBusinessResult.Value.CopiedIds;
            result.Value.NameGenerated = tmpBusinessResult.Value.NameGenerated;

            // No copied map object ids, including a null list, gives the multi-user error message
            // rather than a count.
            if (result.Value.CopiedMapObjectIds == null || result.Value.CopiedMapObjectIds.Count == 0)
            {
                result.Value.Message = ApplicationResources.Instance.GetString("Core.Map.SideBar.Copy.CopyToForm.MultiUserError");
            }
            else
            {
                StringBuilder sb = new StringBuilder();

                // For example, with totalCount 50: 50 copied gives the completed message. 47
                // copied gives the not-completed message with "3". 49 copied gives the ForOne
                // variant.
                if (result.Value.CopiedMapObjectIds.Count == totalCount)
                {
                    sb.Append(ApplicationResources.Instance.GetString("Core.Map.SideBar.Copy.CopyToForm.MapCopyCompleted", this.CopyToSettings.DestinationSheetName));
                }
                else
                {
                    if (totalCount - result.Value.CopiedMapObjectIds.Count > 1)
                    {
                        sb.Append(ApplicationResources.Instance.GetString("Core.Map.SideBar.Copy.CopyToForm.MapCopyNotCompleted", (totalCount - result.Value.CopiedMapObjectIds.Count).ToString(System.Globalization.CultureInfo.InvariantCulture), this.CopyToSettings.DestinationSheetName));
                    }
                    else
                    {
                        sb.Append(ApplicationResources.Instance.GetString("Core.Map.SideBar.Copy.CopyToForm.MapCopyNotCompletedForOne", this.CopyToSettings.DestinationSheetName));
                    }
                }

                // The generated-name note depends on the destination kind: a field name for Plot,
                // an islet code for Islet. Other destinations get no note even when NameGenerated
                // is set.
                if (result.Value.NameGenerated)
                {
                    switch (this.CopyToSettings.DestinationSheetKindKind)
                    {
                        case SheetBusinessKindKind.Plot:
                            sb.Append(" " + ApplicationResources.Instance.GetString(("Core.Map.SideBar.Copy.CopyToForm.FieldNameGenerated")));
                            break;
                        case SheetBusinessKindKind.Islet:
                            sb.Append(" " + ApplicationResources.Instance.GetString(("Core.Map.SideBar.Copy.CopyToForm.IsletCodeGenerated")));
                            break;
                    }
                }

                result.Value.Message = sb.ToString();
            }

            return result;
        }

        /// <summary>
        /// The methods from here to CopyPlots each get their service through ServiceProviderHelper
        /// and pass it the whole id set with the engine's settings. MapCopy then turns the returned
        /// result into a message.
        /// </summary>
        private BusinessResult<CopyToResult> CopySpreadingUnit(HashSet<Guid> subList)
        {
            IInputSpreadingUnitService potService = Lanlavik.ServiceModel.ServiceProviderHelper<IInputSpreadingUnitService>.Instance;

            BusinessResult<CopyToResult> tmpResult = potService.CopySpreadingUnits(subList, this.CopyToSettings);

            return tmpResult;
        }

        private BusinessResult<CopyToResult> CopyPrintingZone(HashSet<Guid> subList)
        {
            IInputPrintingZoneService pzService = Lanlavik.ServiceModel.ServiceProviderHelper<IInputPrintingZoneService>.Instance;

            BusinessResult<CopyToResult> tmpResult = pzService.CopyPrintingZones(subList, this.CopyToSettings);

            return tmpResult;
        }

        private BusinessResult<CopyToResult> CopySNA(HashSet<Guid> ids)
        {
            IInputSnaService service = Lanlavik.ServiceModel.ServiceProviderHelper<IInputSnaService>.Instance;

            BusinessResult<CopyToResult> tmpResult = service.CopySna(ids, this.CopyToSettings);

            return tmpResult;
        }

        private BusinessResult<CopyToResult> CopyZDH(HashSet<Guid> ids)
        {
            IInputZDHService service = Lanlavik.ServiceModel.ServiceProviderHelper<IInputZDHService>.Instance;

            BusinessResult<CopyToResult> tmpResult = service.CopyZDH(ids, this.CopyToSettings);

            return tmpResult;
        }

        private BusinessResult<CopyToResult> CopySIE(HashSet<Guid> ids)
        {
            IInputSIEService service = Lanlavik.ServiceModel.ServiceProviderHelper<IInputSIEService>.Instance;

            BusinessResult<CopyToResult> tmpResult = service.CopySIE(ids, this.CopyToSettings);

            return tmpResult;
        }

        private BusinessResult<CopyToResult> CopyPlantedGrape(HashSet<Guid> ids)
        {
            IInputPlantedGrapeService service = Lanlavik.ServiceModel.ServiceProviderHelper<IInputPlantedGrapeService>.Instance;

            BusinessResult<CopyToResult> tmpResult = service.CopyPlantedGrape(ids, this.CopyToSettings);

            return tmpResult;
        }

        private BusinessResult<CopyToResult> CopyExclusionCauses(HashSet<Guid> ids)
        {
            IInputExclusionCauseService service = Lanlavik.ServiceModel.ServiceProviderHelper<IInputExclusionCauseService>.Instance;

            BusinessResult<CopyToResult> tmpResult = service.CopyExclusionCauses(ids, this.CopyToSettings);

            return tmpResult;
        }

        private BusinessResult<CopyToResult> CopyPlots(HashSet<Guid> fieldIds)
        {
            IInputPlotService feService = Lanlavik.ServiceModel.ServiceProviderHelper<IInputPlotService>.Instance;
            BusinessResult<CopyToResult> tmpResult = feService.CopyPlots(fieldIds, this.CopyToSettings);
            return tmpResult;
        }

        /// <summary>
        /// Picks the islet service method from the destination sheet kind. Any kind not listed goes
        /// to the secondary object copy. For SpreadingUnit, only the Value of the returned result
        /// is used.
        /// </summary>
        private CopyToResult CopyIslets(HashSet<Guid> isletIds, BusinessResult br)
        {
            IInputIsletService isletService = Lanlavik.ServiceModel.ServiceProviderHelper<IInputIsletService>.Instance;
            CopyToResult copyToResult;
            switch (this.CopyToSettings.DestinationSheetKindKind)
            {
                case SheetBusinessKindKind.Plot:
                    copyToResult = isletService.CopyIsletsToPlots(isletIds, this.CopyToSettings, out br);
                    break;

                case SheetBusinessKindKind.Islet:
                    copyToResult = isletService.CopyIsletsToIslets(isletIds, this.CopyToSettings, out br);
                    break;

                case SheetBusinessKindKind.SpreadingUnit:
                    copyToResult = isletService.CopyIsletsToSpreadingUnits(isletIds, this.CopyToSettings).Value;
                    break;

                default:
                    copyToResult = isletService.CopyIsletsToSecondaryObjects(isletIds, this.CopyToSettings, out br);
                    break;
            }

            return copyToResult;
        }

        /// <summary>
        /// Outside map mode only a Plot concept is copied; in map mode only Plot, SpreadingUnit,
        /// Sia and SecondaryObject destinations are. Any other case returns a result whose Value is
        /// null, which makes MakeResult throw and TextCopy report the concurrent-user error.
        /// </summary>
        private BusinessResult<CopyToResult> CopyCadastralPlots(HashSet<Guid> ids)
        {
            var tmpResult = new BusinessResult<CopyToResult>();
            // Outside map mode, the destination is chosen by concept id, not by destination sheet
            // kind.
            if (this.IsMapMode == false)
            {
                if (EnumHelperPV.EnumValueOf<CopyToConcept>(this.CopyToSettings.DestinationConceptId.ToString(System.Globalization.CultureInfo.InvariantCulture)) == CopyToConcept.Plot)
                {
                    IInputCadastralPlotService cpService = Lanlavik.ServiceModel.ServiceProviderHelper<IInputCadastralPlotService>.Instance;
                    tmpResult = cpService.CopyCadastralPlotsToPlots(ids, this.CopyToSettings);
                }
            }
            else
            {
                switch (this.CopyToSettings.DestinationSheetKindKind)
                {
                    // cpService is declared in this case block and assigned again in the later
                    // cases. In C#, a switch section shares its scope with the whole switch.
                    case SheetBusinessKindKind.Plot:

                        IInputCadastralPlotService cpService = Lanlavik.ServiceModel.ServiceProviderHelper<IInputCadastralPlotService>.Instance;
                        tmpResult = cpService.CopyCadastralPlotsToPlots(ids, this.CopyToSettings);

                        break;
                    case SheetBusinessKindKind.SpreadingUnit:

                        cpService = Lanlavik.ServiceModel.ServiceProviderHelper<IInputCadastralPlotService>.Instance;
                        tmpResult = cpService.CopyCadastralPlotsToSpreadingUnits(ids, this.CopyToSettings);

                        break;
                    case SheetBusinessKindKind.Sia:
                    case SheetBusinessKindKind.SecondaryObject:
                        cpService = Lanlavik.ServiceModel.ServiceProviderHelper<IInputCadastralPlotService>.Instance;
                        tmpResult = cpService.CopyCadastralPlotsToSecondaryObjects(ids, this.CopyToSettings);

                        break;
                }
            }

            return tmpResult;
        }

        private BusinessResult<CopyToResult> CopySecondaryObject(HashSet<Guid> ids)
        {
            IInputSecondaryObjectService service = Lanlavik.ServiceModel.ServiceProviderHelper<IInputSecondaryObjectService>.Instance;
            BusinessResult<CopyToResult> tmpResult = service.CopySecondaryObjects(ids, this.CopyToSettings);
            return tmpResult;
        }

        /// <summary>
        /// Soil analysis always goes to secondary objects, whatever the destination kind.
        /// CheckSoilAnalysisSheetCompatibility allows only Sia and SecondaryObject destinations.
        /// </summary>
        private CopyToResult CopySoilAnalysis(HashSet<Guid> ids, BusinessResult br)
        {
            IInputSoilAnalysisService service = Lanlavik.ServiceModel.ServiceProviderHelper<IInputSoilAnalysisService>.Instance;
            CopyToResult copyToResult = service.CopySoilAnalysisToSecondaryObjects(ids, this.CopyToSettings, out br);
            return copyToResult;
        }
    }
}
