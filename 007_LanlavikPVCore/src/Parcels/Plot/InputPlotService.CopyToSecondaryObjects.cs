/*
 * Copies a set of plots into other kinds of map objects, picking the target kind from the
 * destination sheet. It also holds helpers that carry plot-linked data (reference lines, planted
 * grapes, excluded areas) over from source plots to target plots. CopyPlots loads the source plots
 * with info levels widened by the caller's function rights and the solution country, sorts them,
 * then hands them to one copier per destination kind. Each copier builds new entities with fresh
 * Guids, reuses the loaded source map objects by overwriting their id, kind and sheet, and writes
 * them through DAL services. Failures travel in BusinessResult objects that are merged upward, and
 * a copier stops before filling its copied-id lists once a result reports failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.Znt;
using Lanlavik.Resources;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Plot;

/// <summary>
/// Service associé à la classe Plot
/// </summary>
public partial class InputPlotService : ServiceBase, IInputPlotService
{
    /// <summary>
    /// Turns each plot into a secondary object (used for cadastral plot, structure element and
    /// connection sheets) that takes its name and comment from the plot. Its map object is the
    /// source plot geometry, re-identified under a new id on the destination sheet. The
    /// CopyToResult is returned empty, with NameGenerated false, when there are no plots or when
    /// loading or saving fails.
    /// </summary>
    private static CopyToResult CopyToSecondaryObjects(PlotCollection plots, CopyToSettings copyToSettings, out BusinessResult businessResult)
    {
        businessResult = new BusinessResult();
        CopyToResult copyToResult = new CopyToResult();
        copyToResult.NameGenerated = false;

        if (!businessResult.IsSuccess || plots == null || plots.Count == 0)
        {
            return copyToResult;
        }

        // Loads, from the source sheet only, the map objects of all plots in one call, passing
        // businessResult so that load errors can be checked right after.
        List<PVMapObject> mapObjects = MapObjectDalService.LoadMapObjects(
            plots.Select(item => item.MapObjectId).ToList(),
            copyToSettings.SourceSheetId,
            businessResult);

        if (!businessResult.IsSuccess)
        {
            return copyToResult;
        }

        // ToDictionary throws if two loaded map objects share an id. A plot whose map object was
        // not found on the source sheet is skipped.
        Dictionary<Guid, PVMapObject> mapObjectsDict = mapObjects.ToDictionary(item => item.Id);
        // With no destination farm group the objects are linked at Admin level and get a null
        // FarmGroupId; otherwise they are linked at FarmGroup level to that group. The same level
        // is passed to Add further down.
        RightLinkLevel rightLinkLevel = copyToSettings.DestinationFarmGroupId.IsNullOrEmpty() ? RightLinkLevel.Admin : RightLinkLevel.FarmGroup;

        List<SecondaryObjectMapObject> secondaryObjectMapObjects = new List<SecondaryObjectMapObject>();
        foreach (var plot in plots)
        {
            if (!mapObjectsDict.TryGetValue(plot.MapObjectId, out PVMapObject plotMapObject))
            {
                continue;
            }
            SecondaryObjectMapObject secondaryObjectMapObject = new SecondaryObjectMapObject
            {
                SecondaryObject = new SecondaryObject
                {
                    Id = Guid.NewGuid(),
                    Name = plot.PlotDescription.Name,
                    Comment = plot.PlotDescription.Comment,
                    ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId,
                    FarmGroupId = rightLinkLevel == RightLinkLevel.FarmGroup ? (Guid?)copyToSettings.DestinationFarmGroupId : null,
                    MapObjectId = Guid.NewGuid(),
                },
                MapObject = plotMapObject,
            };

            // The loaded source map object is changed in place rather than cloned: giving it the
            // new MapObjectId makes Add insert it as a new row tied to the secondary object, on
            // the destination sheet and with the destination kind.
            secondaryObjectMapObject.MapObject.Id = secondaryObjectMapObject.SecondaryObject.MapObjectId;
            secondaryObjectMapObject.MapObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
            secondaryObjectMapObject.MapObject.SheetId = copyToSettings.DestinationSheetId;

            secondaryObjectMapObjects.Add(secondaryObjectMapObject);
        }

        // Add reports its errors through the same businessResult, which is why it is checked right
        // after the call.
        SecondaryObjectDalService secondaryObjectDalService = new SecondaryObjectDalService { Br = businessResult };
        secondaryObjectDalService.Add(secondaryObjectMapObjects, rightLinkLevel);

        if (!businessResult.IsSuccess)
        {
            return copyToResult;
        }

        // Both lists follow the order of secondaryObjectMapObjects, so index i of
        // CopiedMapObjectIds and CopiedIds describes the same copied plot.
        copyToResult.CopiedMapObjectIds = secondaryObjectMapObjects.Select(item => item.SecondaryObject.MapObjectId).ToList();
        copyToResult.CopiedIds = secondaryObjectMapObjects.Select(item => item.SecondaryObject.Id).ToList();

        return copyToResult;
    }

    /// <summary>
    /// Keys of plotDictionary are the plots whose reference lines are read, and each value is the
    /// plot the copies are attached to. All errors are merged into the returned BusinessResult
    /// rather than stopping the loop.
    /// </summary>
    private static BusinessResult CopyReferenceLines(Dictionary<Guid, Guid> plotDictionary, PlotFilter plotFilter, Connect connect)
    {
        BusinessResult businessResult = new BusinessResult();
        var referenceLineDalService = new PV.Core.Guidance.ReferenceLineDalService();
        ReferenceLineFilter referenceLineFilter = new ReferenceLineFilter { DefaultFilterSettings = plotFilter.DefaultFilterSettings };
        referenceLineFilter.PlotIds = plotDictionary.Select(it => it.Key).ToList();
        // Reference lines for every key plot are loaded in a single query with the threshold
        // turned off, then split per plot in memory below.
        referenceLineFilter.RespectThreshold = false;
        BusinessResult<ReferenceLineCollection> referenceLinesResult = referenceLineDalService.LoadReferenceLines(LoadingLevel.FullObject, null, referenceLineFilter, connect);
        businessResult.Merge(referenceLinesResult);
        if (referenceLinesResult.Value != null && referenceLinesResult.Value.Any())
        {
            foreach (var item in plotDictionary)
            {
                // Keeps only the lines of the current source plot. For a plot with no lines this
                // list is empty and is still passed to CopyReferenceLines.
                List<Guid> referenceLineIds = referenceLinesResult.Value.Where(it => it.PlotId == item.Key).Select(referenceLine => referenceLine.Id).ToList();
                // Copies the selected lines onto item.Value, the target plot, and adds them only
                // when the copy returned at least one line.
                BusinessResult<ReferenceLineCollection> copiedReferenceLinesResult = referenceLineDalService.CopyReferenceLines(referenceLineIds, item.Value, default, connect);
                businessResult.Merge(copiedReferenceLinesResult);
                if (copiedReferenceLinesResult.Value != null && copiedReferenceLinesResult.Value.Any())
                {
                    //Copie des lignes de references
                    BusinessResult copiedAddBr = referenceLineDalService.AddReferenceLines(referenceLineFilter, copiedReferenceLinesResult.Value, new List<PVMapObject>(), Guid.Empty, false, connect);
                    businessResult.Merge(copiedAddBr);
                }
            }
        }

        return businessResult;
    }

    /// <summary>
    /// Duplicates the planted grapes of every source plot inside one data access session.
    /// plotDictionary maps each source plot id to its target plot id.
    /// </summary>
    private static void CopyPlantedGrapes(Dictionary<Guid, Guid> plotDictionary, Connect connect, BusinessResult br)
    {
        using (DataAccessSession<SqlDataExceptionHandlerPlantedGrape> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(connect, br))
        {
            //Cépages implantés
            PlantedGrapeDalService plantedGrapeDalService = new PlantedGrapeDalService();
            plantedGrapeDalService.Connect = dataAccessSession.Connection as Connect;
            plantedGrapeDalService.Br = br;
            PlantedGrapeFilter copyToPlantedGrapeFilter = new PlantedGrapeFilter();
            // The filter uses only the source plot ids (the keys), so every grape found belongs to
            // a plot that the lookup in Duplicate can resolve.
            copyToPlantedGrapeFilter.PlotIds = new HashSet<Guid>(plotDictionary.Keys);
            List<Guid> plantedGrapeIds = plantedGrapeDalService.GetIds(copyToPlantedGrapeFilter);
            if (plantedGrapeIds.Count > 0)
            {
                // Pairs each existing planted grape id with a brand-new id. For example, two
                // grapes give two (old, new) tuples, which produce two new rows.
                List<Tuple<Guid, Guid>> sourceAndTargetIds = plantedGrapeIds.Select(id => Tuple.Create(id, Guid.NewGuid())).ToList();
                // The lambda turns a source plot id into its target plot id. An id that is not a
                // key would throw KeyNotFoundException.
                plantedGrapeDalService.Duplicate(sourceAndTargetIds, plotId => plotDictionary[plotId]);
            }
            // The session is completed only while br still reports success, including any errors
            // that GetIds or Duplicate recorded in it.
            if (br.IsSuccess)
            {
                dataAccessSession.Complete();
            }
        }
    }

    /// <summary>
    /// Copies the spreading excluded areas of the source plots (the keys of plotsIds) onto the
    /// matching target plots, using the connection and BusinessResult the caller supplies.
    /// </summary>
    private static void CopyExcludedSpeAreas(IReadOnlyDictionary<Guid, Guid> plotsIds, Connect connect, BusinessResult br)
    {
        //Exclusions Sdas
        ExcludedAreaDalService excludedSdaCopyToDalService = new PV.Core.Map.Spreading.ExcludedAreaDalService { Connect = connect, Br = br };
        ExcludedAreaFilter copyExcludedAreaFilter = new ExcludedAreaFilter { RespectThreshold = false }; //FB-51051 : RespectThreshold
        copyExcludedAreaFilter.PlotIds = new HashSet<Guid>(plotsIds.Keys);
        List<ExcludedAreaMapObject> excludedSdaMapObjects = new List<ExcludedAreaMapObject>();
        excludedSdaCopyToDalService.Load(copyExcludedAreaFilter, excludedSdaMapObjects);
        foreach (var excludedSda in excludedSdaMapObjects)
        {
            // Each loaded area is re-identified in place so that Add inserts new rows instead of
            // touching the source ones.
            excludedSda.Area.Id = Guid.NewGuid();
            // Moves the area to its target plot. The lookup cannot miss, because the filter only
            // loaded areas of key plots.
            excludedSda.Area.PlotId = plotsIds[excludedSda.Area.PlotId];
            // The chained assignment gives the area's MapObjectId and its map object's Id the same
            // new Guid, which keeps the pair linked.
            excludedSda.Area.MapObjectId = excludedSda.MapObject.Id = Guid.NewGuid();
        }
        excludedSdaCopyToDalService.Add(excludedSdaMapObjects);
    }

    /// <summary>
    /// Same steps as CopyExcludedSpeAreas, applied to ZNT excluded areas: load by source plot ids,
    /// give each area and its map object fresh ids, point the area at the target plot, then add.
    /// </summary>
    private static void CopyExcludedZntAreas(IReadOnlyDictionary<Guid, Guid> plotsIds, Connect connect, BusinessResult br)
    {
        //Exclusions Znts
        ExcludedZntAreaDalService excludedZntCopyToDalService = new PV.Core.Map.Znt.ExcludedZntAreaDalService { Connect = connect, Br = br };
        var copyExcludedZntAreaFilter = new ExcludedZntAreaFilter { RespectThreshold = false }; //FB-51051 : RespectThreshold
        copyExcludedZntAreaFilter.PlotIds = plotsIds.Keys.ToList();
        List<ExcludedZntAreaMapObject> excludedZntMapObjects = new List<ExcludedZntAreaMapObject>();
        excludedZntCopyToDalService.Load(copyExcludedZntAreaFilter, excludedZntMapObjects);
        foreach (var excludedZnt in excludedZntMapObjects)
        {
            excludedZnt.Area.Id = Guid.NewGuid();
            excludedZnt.Area.PlotId = plotsIds[excludedZnt.Area.PlotId];
            // A single new Guid is shared by the area link and the map object id, just as for the
            // spreading areas.
            excludedZnt.Area.MapObjectId = excludedZnt.MapObject.Id = Guid.NewGuid();
        }
        excludedZntCopyToDalService.Add(excludedZntMapObjects);
    }

    #region IInputPlotService Members

    /// <summary>
    /// Duplique les parcelles
    /// </summary>
    /// <param name="plotIds">Liste des IDs de parcelles à dupliquer</param>
    /// <param name="copyToSettings">Paramètre de duplication</param>
    public BusinessResult<CopyToResult> CopyPlots(HashSet<Guid> plotIds, CopyToSettings copyToSettings)
    {
        // retValue always carries a CopyToResult, even when loading fails or no plot is found.
        BusinessResult<CopyToResult> retValue = new BusinessResult<CopyToResult>();
        retValue.Value = new CopyToResult();

        BusinessResult businessResult = new BusinessResult();

        //Chargement des parcelles d'origines
        PlotFilter copyPlotFilter = new PlotFilter();
        copyPlotFilter.RespectThreshold = false; //FB-51051 : RespectThreshold
        copyPlotFilter.DefaultFilterSettings = new DefaultFilterSettings { FarmIds = copyToSettings.SourceFarmIds, HarvestYearId = copyToSettings.SourceHarvestYearId };
        // Base info levels needed by every copier. The rights and country checks below OR extra
        // flags into this value.
        PlotInfoLevels plotInfoLevel = PlotInfoLevels.PlotDescription | PlotInfoLevels.FarmGroups | PlotInfoLevels.MapObject | PlotInfoLevels.MapObjectInfo | PlotInfoLevels.MapObjectInfoSheetFarmGroup;

        //Determination des droits utilisateur (Realisateur d'analyse de sol + Remplacement Variété et origine + Identification du TAV)

        FunctionManager functionManager = PV.Common.Right.ComputeRightDalService.GetFunctions(null, businessResult, false);
        // When function "138" exists and grants any right type other than None, the handler name
        // is loaded too. Function "275" adds the main planted grape in the same way.
        if (functionManager.GetFunction("138") != null &&
            functionManager.GetFunction("138").RightType != RightType.None)
        {
            plotInfoLevel |= PlotInfoLevels.HandlerName;
        }

        if (functionManager.GetFunction("275") != null &&
            functionManager.GetFunction("275").RightType != RightType.None)
        {
            plotInfoLevel |= PlotInfoLevels.MainPlantedGrape;
        }
        // Function "304" is checked through the helper instead of inline, and adds the TAV level.
        if (!FunctionManagerServerHelper.IsRightTypeNone(functionManager, "304"))
        {
            plotInfoLevel |= PlotInfoLevels.TAV;
        }

        //FB-1086_pour_les_étrangers
        if (FunctionManagerServerHelper.GetSolutionCountryCode() == CountryCode.OTHER.ToString())
        {
            plotInfoLevel |= PlotInfoLevels.ProtectedOriginDenomination;
        }

        copyPlotFilter.Ids = plotIds;
        copyPlotFilter.LoadingLevel = LoadingLevel.FirstStep;
        PlotDalService plotDalService = new PlotDalService();
        PlotCollection plots = plotDalService.LoadPlots(copyPlotFilter, plotInfoLevel, businessResult);
        // Plots are sorted with PlotMainPlotIdComparer before dispatch, so each copier receives
        // and processes them in that order.
        plots.Sort(new PlotMainPlotIdComparer());

        retValue.Merge(businessResult);
        // Returns before dispatch if loading reported violations or matched no plot, leaving an
        // empty CopyToResult.
        if (retValue.HasViolations() || plots.Count == 0)
        {
            return retValue;
        }

        switch (copyToSettings.DestinationSheetKindKind)
        {
            case SheetBusinessKindKind.Plot:
                // Reusing businessResult as the out argument is safe because its earlier content
                // was already merged at the load step.
                retValue.Value = CopyToPlots(plots, copyToSettings, functionManager, out businessResult);
                retValue.Merge(businessResult);
                break;
            case SheetBusinessKindKind.Islet:
                retValue.Value = CopyToIslets(plots, copyToSettings, functionManager, out businessResult);
                retValue.Merge(businessResult);
                break;
            case SheetBusinessKindKind.CadastrialPlot:
            case SheetBusinessKindKind.StructureElement:
            case SheetBusinessKindKind.Connection:
                retValue.Value = CopyToSecondaryObjects(plots, copyToSettings, out businessResult);
                retValue.Merge(businessResult);
                break;
            case SheetBusinessKindKind.ExclusionCause:
                // These two copiers return their own BusinessResult<CopyToResult>, which replaces
                // retValue rather than being merged into it.
                retValue = CopyToExclusionCauses(plots, copyToSettings);
                break;
            case SheetBusinessKindKind.SpreadingUnit:
                retValue = CopyToSpreadingUnits(plots, copyToSettings);
                break;
            default:
                // Any destination sheet kind not listed above throws instead of returning a
                // result.
                throw new NotImplementedException();
        }

        return retValue;
    }

    /// <summary>
    /// The copier builds the spreading units from the plots, then adds them in one data access
    /// session.
    /// </summary>
    private static BusinessResult<CopyToResult> CopyToSpreadingUnits(PlotCollection plots, CopyToSettings copyToSettings)
    {
        BusinessResult<CopyToResult> retValue = new BusinessResult<CopyToResult>();
        retValue.Value = new CopyToResult();
        bool nameGenerated = false;
        // InitializeSpreadingUnitsFromPlots sets nameGenerated through ref, and its value reaches
        // the result only when initialisation succeeds.
        BusinessResult<List<SpreadingUnitMapObject>> businessResult = PV.Core.Map.Spreading.SpreadingUnitCopier.InitializeSpreadingUnitsFromPlots(plots, copyToSettings, ref nameGenerated);
        retValue.Merge(businessResult);
        if (!retValue.IsSuccess)
        {
            return retValue;
        }
        retValue.Value.NameGenerated = nameGenerated;

        BusinessResult br = new BusinessResult();
        using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
        {
            //Ajout des UP
            SpreadingUnitDalService spreadingUnitDalService = new PV.Core.Map.Spreading.SpreadingUnitDalService { Connect = dataAccessSession.Connection as Connect, Br = br };
            spreadingUnitDalService.Add(businessResult.Value);
            retValue.Merge(br);

            //Sauvegarde si pas d'erreurs
            if (retValue.IsSuccess)
            {
                retValue.Value.CopiedMapObjectIds = businessResult.Value.Select(item => item.MapObject.Id).ToList();
                retValue.Value.CopiedIds = businessResult.Value.Select(item => item.SpreadingUnit.Id).ToList();
                dataAccessSession.Complete();
            }
        }
        return retValue;
    }

    /// <summary>
    /// Creates one exclusion cause per plot, named and commented after the plot, and copies its map
    /// object under a new id for each plot that has one.
    /// </summary>
    private static BusinessResult<CopyToResult> CopyToExclusionCauses(PlotCollection plots, CopyToSettings copyToSettings)
    {
        BusinessResult<CopyToResult> retValue = new BusinessResult<CopyToResult>();
        retValue.Value = new CopyToResult();

        BusinessResult businessResult = new BusinessResult();

        retValue.Merge(businessResult);
        if (!retValue.IsSuccess || plots == null || plots.Count == 0)
        {
            return retValue;
        }

        // Construction des causes d'exlusions
        List<ExclusionCause> exclusionCauses = new List<ExclusionCause>();
        List<Guid> plotMapObjectIds = new List<Guid>();
        Dictionary<Guid, Guid> plotMapObjectIdDictionary = new Dictionary<Guid, Guid>();
        retValue.Value.NameGenerated = false;

        foreach (var plot in plots)
        {
            ExclusionCause exclusionCause = new ExclusionCause();

            exclusionCause.Id = Guid.NewGuid();
            exclusionCause.Name = plot.PlotDescription.Name;
            exclusionCause.Comment = plot.PlotDescription.Comment;
            exclusionCause.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
            // A null or empty destination farm group gives Guid.Empty here, where
            // CopyToSecondaryObjects uses a null FarmGroupId.
            if (copyToSettings.DestinationFarmGroupId.IsNullOrEmpty())
            {
                exclusionCause.FarmGroupId = Guid.Empty;
            }
            else
            {
                exclusionCause.FarmGroupId = copyToSettings.DestinationFarmGroupId;
            }

            // Only plots with a map object get a new MapObjectId and an entry that maps the old
            // map object id to the new one. Two plots sharing one map object id would make Add
            // throw.
            if (!plot.MapObjectId.IsNullOrEmpty())
            {
                exclusionCause.MapObjectId = Guid.NewGuid();
                plotMapObjectIds.Add(plot.MapObjectId);
                plotMapObjectIdDictionary.Add(plot.MapObjectId, exclusionCause.MapObjectId);
            }

            exclusionCauses.Add(exclusionCause);

        }

        //Chargement des plots mapObject
        List<PVMapObject> plotMapObjects = new List<PVMapObject>();
        if (plotMapObjectIds.Any())
        {
            // This overload takes no BusinessResult. Each loaded map object is then re-identified
            // through the dictionary, e.g. source id A becomes the Guid generated for A's cause,
            // and takes the destination kind.
            plotMapObjects = MapObjectDalService.LoadMapObjects(plotMapObjectIds, copyToSettings.SourceSheetId);
            plotMapObjects.ForEach(mapObject => { mapObject.Id = plotMapObjectIdDictionary[mapObject.Id]; });
            plotMapObjects.ForEach(mapObject => { mapObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId; });
        }

        BusinessResult addMapObjectBr = new BusinessResult();

        // Map objects and exclusion causes are written on one opened connection and report into
        // the same addMapObjectBr, with map objects inserted first.
        using (Connect connect = new Connect())
        {
            connect.Open();
            ExclusionCauseDalService exclusionCauseDalService = new PV.Core.Map.Spreading.ExclusionCauseDalService();
            exclusionCauseDalService.Connect = connect;
            exclusionCauseDalService.Br = addMapObjectBr;

            // Ajout en BD des mapObjects
            new MapObjectDalService().AddMapObjects(copyToSettings.DestinationSheetId, plotMapObjects, exclusionCauseDalService.Connect, exclusionCauseDalService.Br);
            exclusionCauseDalService.Add(exclusionCauses);
        }

        retValue.Merge(addMapObjectBr);

        if (!retValue.IsSuccess)
        {
            return retValue;
        }

        // One entry per cause, including causes whose plot had no map object and whose MapObjectId
        // was never assigned here.
        retValue.Value.CopiedMapObjectIds = exclusionCauses.Select(item => item.MapObjectId).ToList();
        retValue.Value.CopiedIds = exclusionCauses.Select(item => item.Id).ToList();
        return retValue;
    }

    /// <summary>
    /// Récupère une dictionnaire des parcelles(ancienne et nouvelle campagne)
    /// </summary>
    /// <param name="plotIds">Parcelles</param>
    /// <param name="oldHarvestYear">Ancienne campagne</param>
    /// <param name="newHarvestYear">Nouvelle campagne</param>
    /// <param name="businessResult">Version du résultat métier</param>
    public Dictionary<Guid, Guid> GetPlotIdInNewHarvestYear(List<Guid> plotIds, int oldHarvestYear, int newHarvestYear, out BusinessResult businessResult)
    {
        // Rejects a null plotIds through ParameterHelper before any result is created.
        ParameterHelper.CheckNullParameter(plotIds, nameof(plotIds));
        businessResult = new BusinessResult();
        // Returns the dictionary built by the DAL from the plot ids and the two harvest years, and
        // records its errors in the out businessResult.
        return PlotDalService.GetPlotIdInNewHarvestYear(plotIds, oldHarvestYear, newHarvestYear, businessResult);
    }

    /// <summary>
    /// Récupère les parcelles
    /// </summary>
    /// <param name="filter">Filtre de recherches</param>
    /// <param name="kinds">Type de parcelle</param>
    public BusinessResult<List<Guid>> LoadPlotIds(PlotFilter filter, PVPlotKinds? kinds)
    {
        BusinessResult<List<Guid>> retValue = new BusinessResult<List<Guid>>();
        // retValue is both the holder of the returned ids and the BusinessResult that the DAL call
        // records its errors in.
        retValue.Value = PlotDalService.LoadPlotIds(filter, kinds, null, retValue);
        return retValue;
    }

    /// <summary>
    /// Obtient le code de la parcelle formate
    /// </summary>
    public string GetNewPlotCode(Lanlavik.PV.Common.Parcels.Plot.Plot plot, BusinessResult businessResult)
    {
        // Delegates to the DAL and passes null as the second argument, with errors reported in the
        // caller's businessResult.
        return PlotDalService.GetNewPlotCode(plot, null, businessResult);
    }
    #endregion

    /// <summary>
    /// Verrouille les enregistrements des parcelles suivant le sync context
    /// </summary>
    public BusinessResult LockPlotRecordWithSyncContext(IEnumerable<Guid> farmIds)
    {
        BusinessResult businessResult = new BusinessResult();
        // The lock runs on the DAL with null as the second argument, and only the BusinessResult
        // comes back to the caller.
        PlotDalService.LockPlotRecordWithSyncContext(farmIds, null, businessResult);

        return businessResult;
    }

    /// <summary>
    /// Delegates the check to PlotRuleService and returns its result unchanged.
    /// </summary>
    public BusinessResult<bool> CheckPlotUsedInInvoiceHarvestMovement(Guid plotId)
    {
        return PlotRuleService.CheckPlotUsedInInvoiceHarvestMovement(plotId);
    }
}
