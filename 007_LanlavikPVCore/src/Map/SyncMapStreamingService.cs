/*
 * Serves the server side of map-object synchronisation over byte streams. LoadData turns the
 * client's sync concept into a sheet kind and a concept-specific filter, then asks
 * MapObjectDalService for one batch, returned as a stream. UpdateData does the reverse: it reads
 * the client's stream, sorts the objects into add, update and delete lists, applies them grouped
 * by sheet, and sends back the objects that must be removed on the client. Both entry points first
 * store the caller's SyncContext in the static SyncSqlQueryService.CurrentSyncContext, which the
 * helper methods and DAL calls read and sometimes change. AddJoinCTTable and AddFilterCTTable
 * supply the per-concept SQL joins and filters for change-tracking queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Transactions;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Map.PrintingZone;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Map.SNA;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Guidance;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.SIE;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.ZDH;
using Lanlavik.PV.Core.Map.Znt;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Stream-based synchronisation service for map objects. It overrides LoadData and UpdateData
    /// from SyncStreamingServiceBase. Every concept-dependent switch in the class (sheet kind,
    /// filter, joins, filters, deletion cascade) must list a SyncConcept for that concept to work
    /// end to end, because most of them throw NotImplementedException on an unknown value.
    /// </summary>
    public class SyncMapStreamingService : SyncStreamingServiceBase, ISyncMapStreamingService
    {
        /// <summary>
        /// On charge les données du serveur en précisant id min et filtre id
        /// On envoie les données au client
        /// </summary>
        public override LoadDataStreamResult LoadData(LoadDataStreamParameters parameters)
        {
            // The context is checked before anything else because it is stored as the shared
            // current context and read by every later step.
            ParameterHelper.CheckNullParameter(parameters.SyncContext, "SyncContext");
            // From here on the caller's context object is the shared current context, so the
            // LoadingMode and SyncAction changes made below are seen by the DAL calls.
            SyncSqlQueryService.CurrentSyncContext = parameters.SyncContext;
            SyncSqlQueryService.CurrentSyncContext.SyncAction = parameters.SyncContext.SyncAction;
            // Every load made through LoadData runs with OptimizeThreshold set to true on the
            // shared context.
            SyncSqlQueryService.CurrentSyncContext.OptimizeThreshold = true;

            // The request carries the sheet kind and the filter that the three preparation steps
            // below fill in.
            RequestDataMapParameters requestParameters = new RequestDataMapParameters();
            // Created up front so that the guidance branches that skip the load still have an
            // object whose Stream can be set.
            ResponseDataMap responseDataMap = new ResponseDataMap();

            // Préparation de la requête
            requestParameters.SheetBusinessKindKind = GetSheetBusinessKindKind(parameters.SyncContext.SyncConcept);
            // Instanciation d'un Filter de la bonne classe
            requestParameters.Filter = GetFilter(parameters.SyncContext.SyncConcept);
            // Initialisation des paramètres du filtre
            InitFilter(requestParameters.Filter, parameters);

            // Only the two guidance concepts need special handling; every other concept goes
            // straight to the DAL.
            switch (parameters.SyncContext.SyncConcept)
            {
                // Cas spécifique où les guidances et les lignes de référence nécessitent une requête particulière d'initialisation
                // lorsque l'on synchronise brutalement (Effacement) avec des données venant du client
                case SyncConcept.SyncGuidance:
                    // Guidance objects are read back only when the client is pushing additions
                    // (AddInServer). For any other action an empty stream is returned, and Br and
                    // HasData keep ResponseDataMap's defaults.
                    if (SyncSqlQueryService.GetSyncAction() == SyncAction.AddInServer)
                    {
                        // For this load the shared context is switched to Initialisation mode and
                        // AddInClient, so the DAL reads as it would for a client download. Both
                        // values are then set back, to AddInServer and Normal.
                        SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Initialisation;
                        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.AddInClient;
                        responseDataMap = MapObjectDalService.LoadMapObjects(requestParameters);
                        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.AddInServer;
                        SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;
                    }
                    else
                    {
                        // An empty stream rather than null, so the caller can always read Stream.
                        responseDataMap.Stream = new MemoryStream();
                    }
                    break;

                // Same flow as SyncGuidance. The only difference is the filter, which GetFilter
                // creates with GuidanceKind.Free.
                case SyncConcept.SyncFreeGuidance:
                    if (SyncSqlQueryService.GetSyncAction() == SyncAction.AddInServer)
                    {
                        SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Initialisation;
                        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.AddInClient;
                        responseDataMap = MapObjectDalService.LoadMapObjects(requestParameters);
                        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.AddInServer;
                        SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;
                    }
                    else
                    {
                        responseDataMap.Stream = new MemoryStream();
                    }
                    break;

                default:
                    // All other concepts load with the action and loading mode exactly as the
                    // client sent them.
                    responseDataMap = MapObjectDalService.LoadMapObjects(requestParameters);
                    break;
            }

            // Copies the business result, the data stream and the HasData flag from the DAL
            // response into the streaming result.
            LoadDataStreamResult result = new LoadDataStreamResult
                                              {
                                                  Br = responseDataMap.Br,
                                                  Stream = responseDataMap.Stream,
                                                  HasData = responseDataMap.HasData
                                              };
            return result;
        }

        /// <summary>
        /// Maps a sync concept to the kind of sheet its objects live on. Several concepts can share
        /// a kind: both guidance concepts give Tracks. Spreading units give SpreadingUnitRPD and
        /// SyncZone gives Znt. Any concept not listed throws NotImplementedException, which
        /// LoadData and GetMapObjectTable pass on to their callers.
        /// </summary>
        private static SheetBusinessKindKind GetSheetBusinessKindKind(SyncConcept syncConcept)
        {
            switch (syncConcept)
            {
                case SyncConcept.SyncPlot:
                    return SheetBusinessKindKind.Plot;

                case SyncConcept.SyncIslet:
                    return SheetBusinessKindKind.Islet;

                case SyncConcept.SyncIcons:
                    return SheetBusinessKindKind.Icons;

                case SyncConcept.SyncSoilAnalysis:
                    return SheetBusinessKindKind.SoilAnalysis;

                case SyncConcept.SyncReferenceLine:
                    return SheetBusinessKindKind.ReferenceLine;

                case SyncConcept.SyncReferencePoint:
                    return SheetBusinessKindKind.ReferencePoint;

                // Normal and free guidances share the Tracks kind; GetFilter tells them apart by
                // GuidanceKind.
                case SyncConcept.SyncGuidance:
                    return SheetBusinessKindKind.Tracks;

                case SyncConcept.SyncFreeGuidance:
                    return SheetBusinessKindKind.Tracks;

                case SyncConcept.SyncCadastralPlot:
                    return SheetBusinessKindKind.CadastralPlot;

                case SyncConcept.SyncExclusionZone:
                    return SheetBusinessKindKind.ExclusionZone;

                case SyncConcept.SyncExclusionCause:
                    return SheetBusinessKindKind.ExclusionCause;

                case SyncConcept.SyncExcludedArea:
                    return SheetBusinessKindKind.ExcludedArea;

                case SyncConcept.SyncSIE:
                    return SheetBusinessKindKind.SIE;

                case SyncConcept.SyncZDH:
                    return SheetBusinessKindKind.ZDH;

                case SyncConcept.SyncSNA:
                    return SheetBusinessKindKind.SNA;

                case SyncConcept.SyncPrintingZone:
                    return SheetBusinessKindKind.PrintingZone;

                case SyncConcept.SyncSecondaryObject:
                    return SheetBusinessKindKind.SecondaryObject;

                case SyncConcept.SyncPlantedGrape:
                    return SheetBusinessKindKind.PlantedGrape;

                case SyncConcept.SyncSpreadingUnit:
                    return SheetBusinessKindKind.SpreadingUnitRPD;

                case SyncConcept.SyncExcludedSPArea:
                    return SheetBusinessKindKind.ExcludedSPArea;
                    
                case SyncConcept.SyncZone:
                    return SheetBusinessKindKind.Znt;

                // Reached for any concept not listed above, including ones that GetFilter or
                // AddJoinCTTable may know.
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gives the database table that holds a concept's map objects. DeleteEntities uses it both
        /// for the concept being deleted and to find every other sync concept stored in the same
        /// table. Because it calls GetSheetBusinessKindKind, it throws for concepts that method
        /// does not map.
        /// </summary>
        private static MapObjectTables GetMapObjectTable(SyncConcept concept)
        {
            // Les objets secondaires sont dans la table MapObject
            if (concept == SyncConcept.SyncSecondaryObject)
            {
                // Secondary objects are answered directly with MapObject and never go through the
                // sheet-kind lookup.
                return MapObjectTables.MapObject;
            }
            else
            {
                // The table is resolved from the sheet kind alone; the first three arguments are
                // passed as null, null and Guid.Empty.
                return MapObjectDalService.GetMapObjectTable(null, null, Guid.Empty, GetSheetBusinessKindKind(concept));
            }
        }

        /// <summary>
        /// Creates a new filter object of the type that matches the concept. LoadData sets it up
        /// through InitFilter. SyncIcons reuses IsletFilter, SyncZDH gets a plain FilterBase, and
        /// SyncZone gets ExcludedZntAreaFilter. Unknown concepts throw NotImplementedException.
        /// </summary>
        private static FilterBase GetFilter(SyncConcept syncConcept)
        {
            switch (syncConcept)
            {
                case SyncConcept.SyncPlot:
                    return new PlotFilter();

                case SyncConcept.SyncIslet:
                    return new IsletFilter();

                case SyncConcept.SyncIcons:
                    return new IsletFilter();

                case SyncConcept.SyncSoilAnalysis:
                    return new SoilAnalysisFilter();

                case SyncConcept.SyncSecondaryObject:
                    return new SecondaryObjectFilter();

                case SyncConcept.SyncReferenceLine:
                    return new ReferenceLineFilter();

                case SyncConcept.SyncReferencePoint:
                    return new ReferencePointFilter();

                case SyncConcept.SyncGuidance:
                    // The two guidance concepts use the same filter class and differ only in
                    // GuidanceKind: Normale here, Free for SyncFreeGuidance.
                    return new GuidanceFilter {GuidanceKind = GuidanceKind.Normale};

                case SyncConcept.SyncFreeGuidance:
                    return new GuidanceFilter {GuidanceKind = GuidanceKind.Free};

                case SyncConcept.SyncCadastralPlot:
                    return new CadastralPlotFilter();

                case SyncConcept.SyncExclusionCause:
                    return new ExclusionCauseFilter();

                case SyncConcept.SyncExclusionZone:
                    return new ExclusionZoneFilter();

                case SyncConcept.SyncExcludedArea:
                    return new ExcludedAreaFilter();

                case SyncConcept.SyncSIE:
                    return new SIEFilter();

                case SyncConcept.SyncZDH:
                    // ZDH has no dedicated filter type, so the base filter is used. DeleteZDH also
                    // deletes through a FilterBase.
                    return new FilterBase();

                case SyncConcept.SyncSNA:
                    return new SnaFilter();

                case SyncConcept.SyncPrintingZone:
                    return new PrintingZoneFilter();

                case SyncConcept.SyncPlantedGrape:
                    return new PlantedGrapeFilter();

                case SyncConcept.SyncSpreadingUnit:
                    return new SpreadingUnitFilter();

                case SyncConcept.SyncExcludedSPArea:
                    return new ExcludedSPAreaFilter();
                    
                case SyncConcept.SyncZone:
                    return new ExcludedZntAreaFilter();

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Copies the paging and threshold settings from the stream parameters into the filter.
        /// LastLoadedId is taken from MinId, the lower id bound the caller gives for this batch.
        /// RespectThreshold is passed on unchanged.
        /// </summary>
        private static void InitFilter(FilterBase filter, LoadDataStreamParameters parameters)
        {
            // Map-level information is requested for every concept.
            filter.FilterInfoLevels = FilterInfoLevels.MapFilter;
            // The sync filter parameters come from the client's SyncContext, not from the stream
            // parameters.
            filter.SyncFilter = parameters.SyncContext.Parameters;
            filter.RespectThreshold = parameters.RespectThreshold;
            filter.LastLoadedId = parameters.MinId;
        }

        /// <summary>Récupère les PVMapObject (seulement les PVMapObject) en fonction des paramètres passés</summary>
        /// <param name="kind">Kind de la sheet où rechercher</param>
        /// <param name="filter">Filtre</param>
        /// <returns>Liste de MapObject</returns>
        private static BusinessResult<ResponseDataMap> LoadMapObjects(SheetBusinessKindKind kind, FilterBase filter)
        {
            // The business result collects any violation from the sheet lookup, and br.Value holds
            // the DAL response.
            BusinessResult<ResponseDataMap> br = new BusinessResult<ResponseDataMap>();
            RequestDataMapParameters requestParameters = new RequestDataMapParameters();
            requestParameters.SheetBusinessKindKind = kind;
            // The sheet id is the system sheet for this kind, looked up with no connection;
            // failures are recorded in br.
            requestParameters.SheetId = SheetDalService.GetSystemSheetId(kind, null, br);
            requestParameters.Filter = filter;
            br.Value = MapObjectDalService.LoadMapObjects(requestParameters);
            return br;
        }

        /// <summary>
        /// Applies a client's stream of map objects on the server. It reads the stream and sorts
        /// the objects into lists. It then adds, updates and deletes in that order, with every
        /// violation merged into one result. Objects that must be removed on the client are
        /// returned as a stream, with their ids in EntityIdsToDelete.
        /// </summary>
        public override UpdateDataStreamResult UpdateData(UpdateDataStreamParameters parameters)
        {
            ParameterHelper.CheckNullParameter(parameters.SyncContext, "SyncContext");
            UpdateDataStreamResult result = new UpdateDataStreamResult {Br = new BusinessResult()};
            List<PVMapObject> addedEntities;
            List<PVMapObject> updatedEntities;
            List<PVMapObject> deletedEntities;
            List<PVMapObject> entitiesToReturn = new List<PVMapObject>();
            List<Guid> entitiesIdsToDelete = new List<Guid>();

            // Later steps read the concept and action from the shared context, including the SQL
            // built in DeleteBusinessEntities and UpdateBusinessEntities.
            SyncSqlQueryService.CurrentSyncContext = parameters.SyncContext;
            // Marks the current service call as coming from Wcf.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Wcf;

            // Objects are read in stream order until the serializer returns null.
            List<PVMapObject> mapObjects = DeserializeMapObjects(parameters.Stream);

            if (mapObjects.Any())
            {
                // LastLoadedId is the Id of the last object in stream order. An empty stream
                // leaves it unset.
                result.LastLoadedId = mapObjects.Last().Id;
            }

            // on initialise les listes qui vont être utilisées pour l'appel du service
            BusinessResult br = InitializeEntitiesList(parameters, out addedEntities, out updatedEntities, out deletedEntities, entitiesToReturn, entitiesIdsToDelete, mapObjects);

            // Violations from the sorting step are recorded, but processing continues: the add,
            // update and delete steps still run.
            if (br.HasViolations())
            {
                result.Br.Merge(br);
            }

            // Counts are taken after InitializeEntitiesList has pruned and moved entities. For
            // example, an added object whose Id already exists in the table is counted as updated,
            // not added.
            result.AddedEntitiesCount += addedEntities.Count;
            result.UpdatedEntitiesCount += updatedEntities.Count;
            result.DeletedEntitiesCount += deletedEntities.Count;

            // Each step gets its own result, so a violation in adding does not stop the updates or
            // the deletes.
            if (addedEntities.Count > 0)
            {
                br = AddEntities(parameters.SyncContext.SyncConcept, addedEntities);
                if (br.HasViolations())
                {
                    result.Br.Merge(br);
                }
            }

            if (updatedEntities.Count > 0)
            {
                br = UpdateEntities(parameters.SyncContext.SyncConcept, updatedEntities);
                if (br.HasViolations())
                {
                    result.Br.Merge(br);
                }
            }

            if (deletedEntities.Count > 0)
            {
                br = DeleteEntities(parameters.SyncContext.SyncConcept, deletedEntities);
                if (br.HasViolations())
                {
                    result.Br.Merge(br);
                }
            }

            // entitiesToReturn is filled only by UpdateEntitiesList, with objects whose sheet no
            // longer exists. They are sent back with their ids so the client removes them.
            if (entitiesToReturn.Count > 0)
            {
                MemoryStream serializeMapObjects = SerializeMapObjects(entitiesToReturn);
                result.Stream = serializeMapObjects;
                // EntityIdsToDelete is set only when there is something to return; otherwise it
                // keeps the value UpdateDataStreamResult starts with.
                result.EntityIdsToDelete = entitiesIdsToDelete;
            }

            // The stream is never null when this method returns; it is empty when nothing is
            // returned.
            if (result.Stream == null)
            {
                result.Stream = new MemoryStream();
            }

            return result;
        }

        /// <summary>
        /// Deletes the given map objects that still exist, together with what depends on them.
        /// First every sync concept stored in the same table has its business rows cleared or
        /// deleted. Then the map objects themselves are deleted. Everything reports into one
        /// BusinessResult.
        /// </summary>
        private BusinessResult DeleteEntities(SyncConcept concept, List<PVMapObject> deletedEntities)
        {
            List<PVMapObject> entitiesToDelete;

            // The table is resolved once and used both for the existence check and to compare
            // against the other concepts.
            MapObjectTables tbl = GetMapObjectTable(concept);
            // Objects whose Id is not in the table are dropped here, so deleting an object twice
            // is silently skipped.
            BusinessResult result = GetEntitiesToDelete(tbl, deletedEntities, out entitiesToDelete, null);

            // Si pas d'entité, pas de suppression
            if (entitiesToDelete.Count == 0)
            {
                // Returns the result of the existence check, which may already hold violations,
                // without touching any table.
                return result;
            }

            // Il faut mettre à jour les objets des autres concepts synchros qui peuvent être liés aux objets de tracé ou sol
            foreach (SyncConcept sync in SyncHelper.GetSyncMapConcepts())
            {
                // Only concepts whose objects share this table are handled, because the deleted
                // ids can only belong to them. The concept being deleted is one of these.
                if (GetMapObjectTable(sync) == tbl)
                {
                    switch (sync)
                    {
                        // For plots the row is kept and only its MapObjectId is set to NULL.
                        // Islets, soil analyses, cadastral plots and planted grapes are handled
                        // the same way.
                        case SyncConcept.SyncPlot:
                            UpdateBusinessEntities(entitiesToDelete.Select(mo => mo.Id), "PV.Plot", "MapObjectId", null, result);
                            break;

                        case SyncConcept.SyncIslet:
                        // Islets and icons are both stored in PV.Islet, so either concept clears
                        // the same column.
                        case SyncConcept.SyncIcons:
                            UpdateBusinessEntities(entitiesToDelete.Select(mo => mo.Id), "PV.Islet", "MapObjectId", null, result);
                            break;

                        case SyncConcept.SyncSoilAnalysis:
                            UpdateBusinessEntities(entitiesToDelete.Select(mo => mo.Id), "PV.SoilAnalysis", "MapObjectId", null, result);
                            break;

                        case SyncConcept.SyncSecondaryObject:
                            // Secondary objects are deleted rather than detached.
                            DeleteBusinessEntities(entitiesToDelete.Select(mo => mo.Id), "PV.SecondaryObject", "MapObjectId", null, result);
                            break;

                        case SyncConcept.SyncGuidance:
                        case SyncConcept.SyncFreeGuidance:
                            // The guidance row keeps existing with OutLineMapObjectId set to NULL.
                            // The five tables below lose every row linked through MapObjectId.
                            UpdateBusinessEntities(entitiesToDelete.Select(mo => mo.Id), "PV.Guidance", "OutLineMapObjectId", null, result);
                            DeleteBusinessEntities(entitiesToDelete.Select(mo => mo.Id), "PV.GuidancePoint", "MapObjectId", null, result);
                            DeleteBusinessEntities(entitiesToDelete.Select(mo => mo.Id), "PV.Guidance_NotWorkedHeadlandLine", "MapObjectId", null, result);
                            DeleteBusinessEntities(entitiesToDelete.Select(mo => mo.Id), "PV.ReferenceLine", "MapObjectId", null, result);
                            DeleteBusinessEntities(entitiesToDelete.Select(mo => mo.Id), "PV.Guidance_TrackPoly", "MapObjectId", null, result);
                            DeleteBusinessEntities(entitiesToDelete.Select(mo => mo.Id), "PV.Guidance_WorkedHeadlandLine", "MapObjectId", null, result);
                            break;

                        case SyncConcept.SyncCadastralPlot:
                            UpdateBusinessEntities(entitiesToDelete.Select(mo => mo.Id), "PV.CadastralPlot", "MapObjectId", null, result);
                            break;

                        case SyncConcept.SyncExclusionCause:
                            // Exclusion causes, excluded areas, spreading units and ZNT areas are
                            // deleted through their own DAL services. Each runs in its own
                            // DataAccessSession with the ids as a MapFilter.
                            DeleteExclusionCause(entitiesToDelete.Select(mo => mo.Id).ToList(), null, result);
                            break;

                        case SyncConcept.SyncExclusionZone:
                            DeleteBusinessEntities(entitiesToDelete.Select(mo => mo.Id), "PV.ExclusionZone", "MapObjectId", null, result);
                            break;

                        case SyncConcept.SyncExcludedArea:
                            DeleteExcludedArea(entitiesToDelete.Select(mo => mo.Id).ToList(), null, result);
                            break;

                        case SyncConcept.SyncSIE:
                            // SIE and ZDH take the map objects themselves and read their ids
                            // inside.
                            DeleteSIE(entitiesToDelete, result);
                            break;

                        case SyncConcept.SyncZDH:
                            DeleteZDH(entitiesToDelete, result);
                            break;

                        case SyncConcept.SyncSNA:
                            DeleteBusinessEntities(entitiesToDelete.Select(mo => mo.Id), "PV.Sna", "MapObjectId", null, result);
                            break;

                        case SyncConcept.SyncPrintingZone:
                            DeleteBusinessEntities(entitiesToDelete.Select(mo => mo.Id), "PV.PrintingZone", "MapObjectId", null, result);
                            break;

                        case SyncConcept.SyncPlantedGrape:
                            UpdateBusinessEntities(entitiesToDelete.Select(mo => mo.Id), "PV.PlantedGrape", "MapObjectId", null, result);
                            break;

                        case SyncConcept.SyncSpreadingUnit:
                            DeleteSpreadingUnit(entitiesToDelete.Select(mo => mo.Id).ToList(), null, result);
                            break;

                        case SyncConcept.SyncExcludedSPArea:
                            DeleteExcludedSPArea(entitiesToDelete.Select(mo => mo.Id).ToList(), null, result);
                            break;
                            
                        case SyncConcept.SyncZone:
                            DeleteExcludedZntArea(entitiesToDelete.Select(mo => mo.Id).ToList(), null, result);
                            break;
                    }

                    // After the first failure no further concept is processed. The map objects
                    // below are still passed to DeleteMapObjects with the same result.
                    if (!result.IsSuccess)
                    {
                        break;
                    }
                }
            }

            // Puis Suppression des MapObjects
            MapObjectDalService svc = new MapObjectDalService(concept);
            // Only the ids that passed the existence check are deleted.
            List<Guid> mapObjectIds = entitiesToDelete.Select(mo => mo.Id).ToList();
            // Deletes in the table resolved above, so secondary objects are deleted from
            // MapObject.
            svc.DeleteMapObjects(mapObjectIds, result, tbl);

            return result;
        }

        /// <summary>
        /// Exclusion causes are deleted through the DAL service, which records failures in br, so
        /// the session is completed only when br has no failure.
        /// </summary>
        private static void DeleteExclusionCause(List<Guid> mapObjectIds, ConnectBase connect, BusinessResult br)
        {
            // Builds the session from the caller's connect (null when called from DeleteEntities)
            // and br, so data-access exceptions are recorded in the same result.
            using (var commandSession = new DataAccessSession<SqlDataExceptionHandler<ExclusionCause>>(connect, br))
            {
                ExclusionCauseDalService svc = new ExclusionCauseDalService();
                // The DAL service uses the session's connection and writes into the same br.
                svc.Connect = commandSession.Connection as Progiciel.Data.Connect;
                svc.Br = br;
                ExclusionCauseFilter filter = new ExclusionCauseFilter();
                filter.MapFilter = new MapFilter {MapObjectIds = mapObjectIds};
                // The delete runs with the shared context in Initialisation mode. The mode is then
                // set to Normal rather than back to whatever value it had before. DeleteZDH uses
                // the same pairing.
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Initialisation;
                svc.Delete(filter);
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;

                if (br.IsSuccess)
                {
                    commandSession.Complete();
                }
            }
        }

        /// <summary>
        /// Deletes the excluded areas linked to the given map-object ids, in one session that is
        /// completed only when br is still successful.
        /// </summary>
        private static void DeleteExcludedArea(List<Guid> mapObjectIds, ConnectBase connect, BusinessResult br)
        {
            using (var commandSession = new DataAccessSession<SqlDataExceptionHandler<ExcludedArea>>(connect, br))
            {
                ExcludedAreaDalService svc = new ExcludedAreaDalService();
                svc.Connect = commandSession.Connection as Progiciel.Data.Connect;
                svc.Br = br;
                ExcludedAreaFilter filter = new ExcludedAreaFilter();
                filter.MapFilter = new MapFilter {MapObjectIds = mapObjectIds};
                // Unlike DeleteExclusionCause, the loading mode of the shared context is left as
                // it is here.
                svc.Delete(filter);
                if (br.IsSuccess)
                {
                    commandSession.Complete();
                }
            }
        }

        /// <summary>
        /// Deletes the excluded spreading areas linked to the given map-object ids. It follows the
        /// same session pattern and uses the ExcludedArea exception handler type.
        /// </summary>
        private static void DeleteExcludedSPArea(List<Guid> mapObjectIds, ConnectBase connect, BusinessResult br)
        {
            using (var commandSession = new DataAccessSession<SqlDataExceptionHandler<ExcludedArea>>(connect, br))
            {
                ExcludedSPAreaDalService svc = new ExcludedSPAreaDalService();
                svc.Connect = commandSession.Connection as Progiciel.Data.Connect;
                svc.Br = br;
                ExcludedSPAreaFilter filter = new ExcludedSPAreaFilter();
                filter.MapFilter = new MapFilter {MapObjectIds = mapObjectIds};
                svc.Delete(filter);
                if (br.IsSuccess)
                {
                    commandSession.Complete();
                }
            }
        }

        /// <summary>
        /// Deletes the ZNT excluded areas linked to the given map-object ids. The exception handler
        /// type is object, and the session's connection is assigned without a cast.
        /// </summary>
        private static void DeleteExcludedZntArea(List<Guid> mapObjectIds, ConnectBase connect, BusinessResult br)
        {
            using (var commandSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                ExcludedZntAreaDalService svc = new ExcludedZntAreaDalService();
                svc.Connect = commandSession.Connection;
                svc.Br = br;
                ExcludedZntAreaFilter filter = new ExcludedZntAreaFilter();
                filter.MapFilter = new MapFilter {MapObjectIds = mapObjectIds};
                svc.Delete(filter);
                if (br.IsSuccess)
                {
                    commandSession.Complete();
                }
            }
        }

        /// <summary>
        /// Deletes the spreading units linked to the given map-object ids, in one session completed
        /// only on success.
        /// </summary>
        private static void DeleteSpreadingUnit(List<Guid> mapObjectIds, ConnectBase connect, BusinessResult br)
        {
            using (var commandSession = new DataAccessSession<SqlDataExceptionHandler<ExcludedArea>>(connect, br))
            {
                SpreadingUnitDalService svc = new SpreadingUnitDalService();
                svc.Connect = commandSession.Connection as Progiciel.Data.Connect;
                svc.Br = br;
                SpreadingUnitFilter filter = new SpreadingUnitFilter();
                // RespectThreshold is switched off for this delete filter only.
                filter.RespectThreshold = false;
                filter.MapFilter = new MapFilter {MapObjectIds = mapObjectIds};
                svc.Delete(filter);
                if (br.IsSuccess)
                {
                    commandSession.Complete();
                }
            }
        }

        /// <summary>
        /// Deletes the SIE rows linked to the given map objects. The session is built from the
        /// business result alone, with no connect passed in.
        /// </summary>
        private static void DeleteSIE(List<PVMapObject> entitiesToDelete, BusinessResult deleteBusinessResult)
        {
            using (var commandSession = new DataAccessSession<SqlDataExceptionHandler<Lanlavik.PV.Common.Map.SIE.SIE>>(deleteBusinessResult))
            {
                SIEFilter filter = new SIEFilter();
                filter.MapFilter = new MapFilter {MapObjectIds = entitiesToDelete.Select(mo => mo.Id).ToList()};
                SIEDalService svc = new SIEDalService { Connect = commandSession.Connection as Progiciel.Data.Connect, Br = deleteBusinessResult };
                svc.Delete(filter);
                if (deleteBusinessResult.IsSuccess)
                {
                    commandSession.Complete();
                }
            }
        }

        /// <summary>
        /// Deletes the ZDH rows linked to the given map objects through the static
        /// ZDHDalService.Delete. Its returned result is merged into the caller's result before the
        /// success check.
        /// </summary>
        private static void DeleteZDH(List<PVMapObject> entitiesToDelete, BusinessResult deleteBusinessResult)
        {
            using (var commandSession = new DataAccessSession<SqlDataExceptionHandler<Lanlavik.PV.Common.Map.ZDH.ZDH>>(deleteBusinessResult))
            {
                FilterBase filter = new FilterBase();
                filter.MapFilter = new MapFilter {MapObjectIds = entitiesToDelete.Select(mo => mo.Id).ToList()};
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Initialisation;
                // The delete runs on the session's connection; its violations decide whether the
                // session is completed just below.
                deleteBusinessResult.Merge(ZDHDalService.Delete(filter, commandSession.Connection));
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;
                if (deleteBusinessResult.IsSuccess)
                {
                    commandSession.Complete();
                }
            }
        }

        /// <summary>Determines which of the given entities must be effectively deleted</summary>
        /// <param name="tbl">Map Object Table</param>
        /// <param name="deletedEntities">all the entities to verify</param>
        /// <param name="entitiesToDelete">the entities to delete, out parameter</param>
        /// <param name="connect">Connection</param>
        /// <returns>Business Result</returns>
        private static BusinessResult GetEntitiesToDelete(MapObjectTables tbl, List<PVMapObject> deletedEntities, out List<PVMapObject> entitiesToDelete, Progiciel.Data.Connect connect)
        {
            BusinessResult br = new BusinessResult();
            entitiesToDelete = new List<PVMapObject>();

            // An empty input gives an empty output list and a fresh result with no database query.
            if (deletedEntities.Any())
            {
                CommonRuleService service = new CommonRuleService();
                // One query returns which of the ids are in the table's Id column. A HashSet keeps
                // each membership test cheap.
                HashSet<Guid> existingIds = new HashSet<Guid>(service.GetExistingIds(deletedEntities.Select(mo => mo.Id).ToList(), MapObjectDalService.GetTableName(tbl), "Id", connect, br));
                // Keeps input order. For example, if ids A, B and C are passed and only A and C
                // exist, the output is A then C.
                entitiesToDelete = deletedEntities.Where(item => existingIds.Contains(item.Id)).ToList();
            }

            return br;
        }

        /// <summary>
        /// Updates map objects sheet by sheet. Each distinct SheetId gets its own UpdateMapObjects
        /// call and its own result, which is merged into the total. A failure on one sheet does not
        /// stop the others.
        /// </summary>
        private static BusinessResult UpdateEntities(SyncConcept concept, List<PVMapObject> updatedEntities)
        {
            BusinessResult result = new BusinessResult();
            if (updatedEntities.Count == 0)
            {
                return result;
            }

            // The service is built from the current context's concept. UpdateData passes that same
            // concept as the argument, so both refer to the same concept.
            MapObjectDalService svc = new MapObjectDalService(SyncSqlQueryService.CurrentSyncContext.SyncConcept);
            MapObjectTables tbl = GetMapObjectTable(concept);

            // Besoin de regrouper par sheetId pour appeler la méthode UpdateMapObjects dans une dataAccessSession(avec TransactionScope)
            foreach (Guid sheetId in updatedEntities.Select(mo => mo.SheetId).Distinct().ToList())
            {
                BusinessResult br = new BusinessResult();
                svc.UpdateMapObjects(updatedEntities.Where(mo => mo.SheetId == sheetId).ToList(), sheetId, true, br, tbl);
                result.Merge(br);
            }

            return result;
        }

        /// <summary>
        /// Adds map objects sheet by sheet, in the same way as UpdateEntities: one AddMapObjects
        /// call and one merged result for each distinct SheetId.
        /// </summary>
        private static BusinessResult AddEntities(SyncConcept concept, List<PVMapObject> addedEntities)
        {
            BusinessResult result = new BusinessResult();
            if (addedEntities.Count == 0)
            {
                return result;
            }

            // Built from the current context's concept, which UpdateData sets to the same concept
            // as the argument.
            MapObjectDalService svc = new MapObjectDalService(SyncSqlQueryService.CurrentSyncContext.SyncConcept);
            MapObjectTables tbl = GetMapObjectTable(concept);

            // Besoin de regrouper par sheetId pour appeler la méthode AddMapObjects dans une dataAccessSession (avec TransactionScope)
            foreach (Guid sheetId in addedEntities.Select(mo => mo.SheetId).Distinct().ToList())
            {
                BusinessResult br = new BusinessResult();
                svc.AddMapObjects(sheetId, addedEntities.Where(mo => mo.SheetId == sheetId).ToList(), br, tbl);
                result.Merge(br);
            }

            return result;
        }

        /// <summary>
        /// Writes each object's serialized bytes one after another, with no separator, into one
        /// stream. DeserializeMapObjects reads that same concatenated layout.
        /// </summary>
        private MemoryStream SerializeMapObjects(List<PVMapObject> entitiesToReturn)
        {
            PVMapObjectSerializer serializer = new PVMapObjectSerializer();
            MemoryStream stream = new MemoryStream();
            foreach (PVMapObject mapObject in entitiesToReturn)
            {
                byte[] bytes = serializer.Serialize(mapObject);
                stream.Write(bytes, 0, bytes.Length);
            }

            stream.Flush();
            // Rewound so the caller reads from the first object rather than from the end of the
            // written data.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Sorts the client's objects into add, update and delete lists and fills the lists of
        /// objects and ids to send back. Reference lines and guidances are first pruned of objects
        /// tied to plots that no longer exist. The conflict-resolution id lists take precedence
        /// over the sync action when they are used. UpdateEntitiesList makes the final
        /// reclassification.
        /// </summary>
        private static BusinessResult InitializeEntitiesList(UpdateDataStreamParameters parameters, out List<PVMapObject> addedEntities, out List<PVMapObject> updatedEntities, out List<PVMapObject> deletedEntities, List<PVMapObject> entitiesToReturn, List<Guid> entitiesIdsToDelete, List<PVMapObject> mapObjects)
        {
            BusinessResult result = new BusinessResult();
            addedEntities = new List<PVMapObject>();
            updatedEntities = new List<PVMapObject>();
            deletedEntities = new List<PVMapObject>();
            // Reference-line pruning applies only to add and update actions, and only when stream
            // parameters were sent.
            if (parameters.SyncContext.SyncConcept == SyncConcept.SyncReferenceLine)
            {
                if (parameters.SyncContext.SyncAction == SyncAction.AddInServer || parameters.SyncContext.SyncAction == SyncAction.UpdateInServer)
                {
                    if (parameters.SyncStreamParameters != null)
                        RemoveRefLineMissingPlot(parameters, mapObjects, result);
                }
            }

            // Suppression des guidances créées ou modifiées sur le serveur alors que la parcelle a été supprimée
            if (parameters.SyncContext.SyncConcept == SyncConcept.SyncGuidance || parameters.SyncContext.SyncConcept == SyncConcept.SyncFreeGuidance)
            {
                // Guidance pruning has the same conditions as reference lines. It also covers free
                // guidances with no plot.
                if (parameters.SyncContext.SyncAction == SyncAction.AddInServer || parameters.SyncContext.SyncAction == SyncAction.UpdateInServer)
                {
                    if (parameters.SyncStreamParameters != null)
                    {
                        // Plot pruning runs first, then the free-guidance check; both remove
                        // objects from the shared mapObjects list.
                        RemoveGuidanceMissingPlot(parameters, mapObjects, result);
                        RemoveFreeGuidanceWithoutPlot(parameters, mapObjects);
                    }
                }
            }

            // The explicit id lists are used only while conflicts are being updated and
            // EntityIdsToAdd holds at least one id. Otherwise the sync action decides, even during
            // a conflict update.
            if (parameters.SyncContext.IsUpdatingConflictedData && parameters.EntityIdsToAdd.Cast<Guid>().Any())
            {
                // An object in none of the three id lists is ignored. An object whose id is in
                // several lists is put in each of them.
                addedEntities.AddRange(mapObjects.Where(mo => parameters.EntityIdsToAdd.Cast<Guid>().Contains(mo.Id)));
                updatedEntities.AddRange(mapObjects.Where(mo => parameters.EntityIdsToUpdate.Cast<Guid>().Contains(mo.Id)));
                deletedEntities.AddRange(mapObjects.Where(mo => parameters.EntityIdsToDelete.Cast<Guid>().Contains(mo.Id)));
            }
            else
            {
                // Si c'est des guidances ou des lignes de référence qui sont remontées, on les charge avec les plots (Par geoloc par exemple)
                // On supprime directement les guidances chargées avant (Plus fiable que de les "réenregistrer")
                if (parameters.SyncContext.SyncConcept == SyncConcept.SyncGuidance || parameters.SyncContext.SyncConcept == SyncConcept.SyncFreeGuidance)
                {
                    // When guidances arrive as additions or updates with stream parameters, their
                    // current geometries are deleted first and every received object is then
                    // treated as an addition.
                    if ((parameters.SyncContext.SyncAction == SyncAction.AddInServer || parameters.SyncContext.SyncAction == SyncAction.UpdateInServer) && parameters.SyncStreamParameters != null)
                    {
                        SyncGuidanceMapStreamParameters p = parameters.SyncStreamParameters as SyncGuidanceMapStreamParameters;
                        GuidanceFilter filter = new GuidanceFilter();
                        filter.FilterInfoLevels = FilterInfoLevels.MapFilter;
                        // The sync filter is given an empty IdsToLoad list.
                        filter.SyncFilter = new SyncFilter() { IdsToLoad = new List<Guid>() };
                        GuidanceDalService gs = new GuidanceDalService();
                        // Geometries are deleted for each guidance listed in GuidanceDescriptions,
                        // with no connect passed.
                        gs.DeleteGuidancesGeometries(filter, p.GuidanceDescriptions.Select(guidance => guidance.GuidanceId).ToList(), null);

                        // Les guidances seront "ajoutées" dans le client pour qui elles ont déjà été chargées avec les plots
                        addedEntities.AddRange(updatedEntities);
                        updatedEntities.Clear();
                        // Every remaining object, including ones sent as updates, goes to the add
                        // list. UpdateEntitiesList then moves those whose Id still exists in the
                        // table back to updates.
                        addedEntities.AddRange(mapObjects);
                    }
                    else
                    {
                        // Without stream parameters, or for other actions, guidances follow the
                        // action like any other concept. An action other than these three leaves
                        // all lists empty.
                        switch (parameters.SyncContext.SyncAction)
                        {
                            case SyncAction.AddInServer:
                                addedEntities.AddRange(mapObjects);
                                break;

                            case SyncAction.UpdateInServer:
                                updatedEntities.AddRange(mapObjects);
                                break;

                            case SyncAction.DeleteInServer:
                                deletedEntities.AddRange(mapObjects);
                                break;
                        }
                    }
                }
                else
                {
                    // Actions other than add, update or delete leave all three lists empty.
                    switch (parameters.SyncContext.SyncAction)
                    {
                        case SyncAction.AddInServer:
                            addedEntities.AddRange(mapObjects);
                            break;

                        case SyncAction.UpdateInServer:
                            updatedEntities.AddRange(mapObjects);
                            break;

                        case SyncAction.DeleteInServer:
                            deletedEntities.AddRange(mapObjects);
                            break;
                    }
                }
            }

            // Runs for both paths: adds that already exist become updates, and objects whose sheet
            // is gone are set aside to be returned.
            UpdateEntitiesList(parameters.SyncContext.SyncConcept, addedEntities, updatedEntities, entitiesToReturn, entitiesIdsToDelete, result);

            return result;
        }

        /// <summary>
        /// Removes from mapObjects the reference lines whose plot no longer exists. Plot ids that
        /// are not null or empty are checked in one query against PV.Plot. Each description whose
        /// plot is missing then removes the map object whose Id equals the description's
        /// MapObjectId.
        /// </summary>
        private static void RemoveRefLineMissingPlot(UpdateDataStreamParameters parameters, List<PVMapObject> mapObjects, BusinessResult br)
        {
            // No descriptions means nothing to check, and the objects are kept.
            if ((parameters.SyncStreamParameters as SyncReferenceLineMapStreamParameters).ReferenceLineDescriptions == null)
            {
                return;
            }

            List<Guid> unexistingPlotIds = new CommonRuleService().GetUnexistingIds((parameters.SyncStreamParameters as SyncReferenceLineMapStreamParameters)
                                                                                              .ReferenceLineDescriptions.Where(g => !GuidHelper.IsNullOrEmpty(g.PlotId))
                                                                                              .Select(g => g.PlotId.Value).ToList(),
                                                                                   "PV.Plot",
                                                                                   "Id", null, br);
            // A set, so a map object named by several descriptions is removed once.
            HashSet<Guid> mapObjectsToDelete = new HashSet<Guid>();
            foreach (ReferenceLineDescription refLineDescription in (parameters.SyncStreamParameters as SyncReferenceLineMapStreamParameters).ReferenceLineDescriptions)
            {
                if (refLineDescription.PlotId.HasValue)
                {
                    // For example, if descriptions name plots P1 and P2 and only P2 is missing,
                    // only the map objects of the P2 descriptions are removed.
                    if (unexistingPlotIds.Contains(refLineDescription.PlotId.Value))
                        mapObjectsToDelete.Add(refLineDescription.MapObjectId);
                }
            }

            // The list is changed in place, and InitializeEntitiesList keeps using that list.
            mapObjects.RemoveAll(mo => mapObjectsToDelete.Contains(mo.Id));
        }

        /// <summary>
        /// Removes every map object of a guidance whose plot no longer exists. Matching is on
        /// OwnerId equal to the GuidanceId, so all objects of that guidance go, not just one object
        /// id.
        /// </summary>
        private static void RemoveGuidanceMissingPlot(UpdateDataStreamParameters parameters, List<PVMapObject> mapObjects, BusinessResult br)
        {
            // Without descriptions nothing is removed.
            if ((parameters.SyncStreamParameters as SyncGuidanceMapStreamParameters).GuidanceDescriptions == null)
            {
                return;
            }

            List<Guid> unexistingPlotIds = new CommonRuleService().GetUnexistingIds((parameters.SyncStreamParameters as SyncGuidanceMapStreamParameters)
                                                                                              .GuidanceDescriptions.Where(g => !GuidHelper.IsNullOrEmpty(g.PlotId))
                                                                                              .Select(g => g.PlotId.Value).ToList(),
                                                                                   "PV.Plot",
                                                                                   "Id", null, br);
            // Descriptions with no plot id are left alone here; RemoveFreeGuidanceWithoutPlot
            // handles them for free guidances.
            foreach (GuidanceDescription guidanceDescription in (parameters.SyncStreamParameters as SyncGuidanceMapStreamParameters).GuidanceDescriptions)
            {
                if (guidanceDescription.PlotId.HasValue)
                {
                    if (unexistingPlotIds.Contains(guidanceDescription.PlotId.Value))
                        mapObjects.RemoveAll(mo => mo.OwnerId == guidanceDescription.GuidanceId);
                }
            }
        }

        /// <summary>
        /// For free guidances only, removes every map object owned by a guidance whose PlotId is
        /// null or empty.
        /// </summary>
        private static void RemoveFreeGuidanceWithoutPlot(UpdateDataStreamParameters parameters, List<PVMapObject> mapObjects)
        {
            // Normal guidances keep objects with no plot.
            if (parameters.SyncContext.SyncConcept != SyncConcept.SyncFreeGuidance)
            {
                return;
            }

            // Without descriptions no guidance can be matched, so nothing is removed.
            if ((parameters.SyncStreamParameters as SyncGuidanceMapStreamParameters).GuidanceDescriptions == null)
            {
                return;
            }

            foreach (GuidanceDescription guidanceDescription in (parameters.SyncStreamParameters as SyncGuidanceMapStreamParameters).GuidanceDescriptions)
            {
                if (GuidHelper.IsNullOrEmpty(guidanceDescription.PlotId))
                {
                    mapObjects.RemoveAll(mo => mo.OwnerId == guidanceDescription.GuidanceId);
                }
            }
        }

        /// <summary>Répartit les entités : les ajouts déjà existants passent en modification, celles dont la sheet n'existe plus sont renvoyées pour suppression</summary>
        /// <param name="concept">Concept</param>
        /// <param name="addedEntities">Nouvelles entités à ajouter</param>
        /// <param name="updatedEntities">Entités à modifier</param>
        /// <param name="entitiesToReturn">Entités à retourner</param>
        /// <param name="entitiesIdsToDelete">Entités à supprimer</param>
        /// <param name="br">Résultat métier</param>
        private static void UpdateEntitiesList(SyncConcept concept, List<PVMapObject> addedEntities, List<PVMapObject> updatedEntities, List<PVMapObject> entitiesToReturn, List<Guid> entitiesIdsToDelete, BusinessResult br)
        {
            BusinessResult resultSheets = new BusinessResult();
            CommonRuleService svc = new CommonRuleService();
            // récupérer les tables MapObjects
            MapObjectTables tbl = GetMapObjectTable(concept);

            // SecondaryObject -> pas de tables définies pour la syncro
            HashSet<Guid> unExistingSheetIds;
            // Sheet existence is checked only for secondary objects, against SheetId in
            // PV.Sheet_Domain. For every other concept the set stays empty, so only the
            // add-to-update move below applies.
            if (concept == SyncConcept.SyncSecondaryObject)
            {
                unExistingSheetIds = new HashSet<Guid>(svc.GetUnexistingIds(addedEntities.Concat(updatedEntities).Select(mo => mo.SheetId).Distinct().ToList(), "PV.Sheet_Domain", "SheetId", null, resultSheets));
            }
            else
            {
                unExistingSheetIds = new HashSet<Guid>();
            }

            // Violations of the sheet check are passed to the caller's result, and the lists are
            // still processed.
            if (resultSheets.HasViolations())
            {
                br.Merge(resultSheets);
            }

            // Test ajout
            if (addedEntities.Count > 0)
            {
                // Test existence des mapObjects ajoutés
                HashSet<Guid> existingIds = new HashSet<Guid>(svc.GetExistingIds(addedEntities.Select(mo => mo.Id).ToList(), MapObjectDalService.GetTableName(tbl), "Id", null, resultSheets));
                if (resultSheets.HasViolations())
                {
                    br.Merge(resultSheets);
                }

                // For example, if A and B are received as added and B is already in the table, B
                // moves to updatedEntities and A stays an addition.
                if (existingIds != null && existingIds.Any())
                {
                    // Déplacer vers la updatedEntities
                    updatedEntities.AddRange(addedEntities.Where(item => existingIds.Contains(item.Id)));

                    // Supprimer de currentEntities
                    addedEntities.RemoveAll(item => existingIds.Contains(item.Id));
                }

                // Si sheet n'existe plus, il faut supprimer la mapObject
                if (unExistingSheetIds.Count > 0)
                {
                    // Added objects on missing sheets are collected by Id. Duplicate Ids among
                    // them would make ToDictionary throw.
                    Dictionary<Guid, PVMapObject> mapObjectToDelete = addedEntities.Where(mo => unExistingSheetIds.Contains(mo.SheetId)).ToDictionary(item => item.Id);

                    // les ajouter à outEntitiesToDelete
                    entitiesIdsToDelete.AddRange(mapObjectToDelete.Keys);
                    // These objects are sent back to the client with their ids as ones to delete,
                    // and are not written on the server.
                    entitiesToReturn.AddRange(mapObjectToDelete.Values);

                    // supprimer de addedEntities
                    addedEntities.RemoveAll(item => mapObjectToDelete.ContainsKey(item.Id));
                }
            }

            // Test modification
            if (updatedEntities.Count > 0 && unExistingSheetIds.Count > 0)
            {
                // Si sheet n'existe plus, il faut supprimer la mapObject
                Dictionary<Guid, PVMapObject> mapObjectToUpdate = updatedEntities.Where(mo => unExistingSheetIds.Contains(mo.SheetId)).ToDictionary(item => item.Id);

                // les ajouter à outEntitiesToDelete
                entitiesIdsToDelete.AddRange(mapObjectToUpdate.Keys);
                // Returned to the client for deletion, and removed from the update list just
                // below.
                entitiesToReturn.AddRange(mapObjectToUpdate.Values);

                // supprimer de updatedEntites
                updatedEntities.RemoveAll(item => mapObjectToUpdate.ContainsKey(item.Id));
            }
        }

        /// <summary>Supprime des businessEntities en fonction des GUID des mapObjects et le nom de la table concernée (et optionnellement le nom de la colonne à utiliser pour faire le lien avec la table MapObject) avec le connect passé en paramètre</summary>
        /// <param name="mapObjectIds">Ids des mapObjects</param>
        /// <param name="tableName">Nom de la table à modifier</param>
        /// <param name="fieldName">Nom de la colonne concernée</param>
        /// <param name="connect">Connect du service en cours</param>
        /// <param name="businessResult">businessResult à retourner</param>
        private void DeleteBusinessEntities(IEnumerable<Guid> mapObjectIds, string tableName, string fieldName, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // The table and column names are put straight into the SQL text; only the ids and the
            // domain are parameters.
            string sqlDelete = "DELETE FROM " + tableName
                               + " where " + tableName + "." + fieldName + " IN (SELECT Id FROM @MapObjectIds) and " + tableName + ".DomainId = @DomainId";

            Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                using (TransactionScope session = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connectLocal)))
                {
                    using (var tableCommand = connectLocal.CreateSqlCommand(sqlDelete))
                    {
                        tableCommand.Parameters.Clear();
                        // One table-valued parameter carries every id, so any number of objects is
                        // deleted in a single statement.
                        tableCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MapObjectIds", mapObjectIds.ToList()));
                        tableCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // Adds the sync-context part to the command, based on the current
                        // context's concept.
                        SyncSqlQueryService.UseContextInQuery(SyncSqlQueryService.CurrentSyncContext.SyncConcept, tableCommand);
                        tableCommand.ExecuteNonQuery();
                    }

                    if (!businessResult.HasViolations())
                    {
                        session.Complete();
                    }
                }
            }
            catch (SqlException ex)
            {
                SqlDataExceptionHandlerMapObject exHandler = new SqlDataExceptionHandlerMapObject();
                exHandler.Analyze(ex, businessResult);
            }
            finally
            {
                // Always releases the local connection, based on whether a connect was passed in.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
        }

        /// <summary>Modifie des businessEntities en fonction des GUID des mapObjects et le nom de la table concernée (et optionnellement le nom de la colonne à utiliser pour faire le lien avec la table MapObject) avec le connect passé en paramètre</summary>
        /// <param name="mapObjectIds">Ids des mapObjects</param>
        /// <param name="tableName">Nom de la table à modifier</param>
        /// <param name="fieldName">Nom de la colonne concernée</param>
        /// <param name="connect">Connect du service en cours</param>
        /// <param name="businessResult">businessResult à retourner</param>
        private void UpdateBusinessEntities(IEnumerable<Guid> mapObjectIds, string tableName, string fieldName, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            string sqlUpdate = "Update " + tableName + " set " + tableName + "." + fieldName + " = NULL where " + tableName + "." + fieldName
                               + "= @MapObjectId and " + tableName + ".DomainId = @DomainId";

            Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                using (TransactionScope session = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connectLocal)))
                {
                    // A new command is created per id, each with one Guid parameter.
                    foreach (Guid id in mapObjectIds)
                    {
                        using (var tableCommand = connectLocal.CreateSqlCommand(sqlUpdate))
                        {
                            tableCommand.Parameters.Clear();
                            tableCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", id));
                            tableCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // Each command also gets the sync-context part for the current
                            // concept.
                            SyncSqlQueryService.UseContextInQuery(SyncSqlQueryService.CurrentSyncContext.SyncConcept, tableCommand);
                            tableCommand.ExecuteNonQuery();
                        }
                    }

                    if (!businessResult.HasViolations())
                    {
                        session.Complete();
                    }
                }
            }
            catch (SqlException ex)
            {
                SqlDataExceptionHandlerMapObject exHandler = new SqlDataExceptionHandlerMapObject();
                exHandler.Analyze(ex, businessResult);
            }
            finally
            {
                // The local connection is released whether or not the updates succeeded.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
        }

        /// <summary>
        /// Reads objects one after another until the serializer returns null, keeping stream order.
        /// UpdateData relies on that order when it takes the last object's Id.
        /// </summary>
        private List<PVMapObject> DeserializeMapObjects(Stream stream)
        {
            List<PVMapObject> mapObjects = new List<PVMapObject>();

            PVMapObjectSerializer serializer = new PVMapObjectSerializer();

            PVMapObject mapObject;
            while ((mapObject = serializer.Deserialize(stream)) != null)
            {
                mapObjects.Add(mapObject);
            }

            return mapObjects;
        }

        /// <summary>
        /// Returns the SQL join fragment that links PV.MapObject rows to the concept's business
        /// table and, for most concepts, to its farm. Concepts tied to a plot or a spreading unit
        /// join through that table to reach the farm. Unknown concepts throw
        /// NotImplementedException.
        /// </summary>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            switch (syncContext.SyncConcept)
            {
                case SyncConcept.SyncSoilAnalysis:
                    // Soil analyses, secondary objects, reference points and exclusion causes get
                    // no farm join; AddFilterCTTable filters them on their own table instead.
                    return SyncHelper.GetMapObjectJoin("PV.SoilAnalysis");
                
                case SyncConcept.SyncIslet:
                case SyncConcept.SyncIcons:
                    return SyncHelper.GetMapObjectJoin("PV.Islet") + SyncHelper.GetFarmJoin("PV.Islet");
                
                case SyncConcept.SyncPlot:
                    return SyncHelper.GetMapObjectJoin("PV.Plot") + SyncHelper.GetFarmJoin("PV.Plot");

                case SyncConcept.SyncSecondaryObject:
                    return SyncHelper.GetMapObjectJoin("PV.SecondaryObject");

                case SyncConcept.SyncReferenceLine:
                    // Reference lines reach the farm through their plot, on the same domain.
                    return SyncHelper.GetMapObjectJoin("PV.ReferenceLine") + " INNER JOIN PV.Plot ON (PV.Plot.Id = PV.ReferenceLine.PlotId AND PV.Plot.DomainId = PV.ReferenceLine.DomainId)" + SyncHelper.GetFarmJoin("PV.Plot");

                case SyncConcept.SyncReferencePoint:
                    return SyncHelper.GetMapObjectJoin("PV.ReferencePoint");

                case SyncConcept.SyncCadastralPlot:
                    return SyncHelper.GetMapObjectJoin("PV.CadastralPlot") + SyncHelper.GetFarmJoin("PV.CadastralPlot");

                case SyncConcept.SyncExclusionCause:
                    return SyncHelper.GetMapObjectJoin("PV.ExclusionCause");

                case SyncConcept.SyncExclusionZone:
                    return SyncHelper.GetMapObjectJoin("PV.ExclusionZone") + SyncHelper.GetFarmJoin("PV.ExclusionZone");

                case SyncConcept.SyncSIE:
                    return SyncHelper.GetMapObjectJoin("PV.Sie") + SyncHelper.GetFarmJoin("PV.Sie");

                case SyncConcept.SyncZDH:
                    return SyncHelper.GetMapObjectJoin("PV.Zdh") + SyncHelper.GetFarmJoin("PV.Zdh");

                case SyncConcept.SyncSNA:
                    return SyncHelper.GetMapObjectJoin("PV.Sna") + SyncHelper.GetFarmJoin("PV.Sna");

                case SyncConcept.SyncPrintingZone:
                    return SyncHelper.GetMapObjectJoin("PV.PrintingZone") + SyncHelper.GetFarmJoin("PV.PrintingZone");

                case SyncConcept.SyncPlantedGrape:
                    return SyncHelper.GetMapObjectJoin("PV.PlantedGrape") + " INNER JOIN PV.Plot ON (PV.Plot.Id = PV.PlantedGrape.PlotId AND PV.Plot.DomainId = PV.PlantedGrape.DomainId)" + SyncHelper.GetFarmJoin("PV.Plot");

                case SyncConcept.SyncExcludedArea:
                    return SyncHelper.GetMapObjectJoin("PV.ExcludedArea") + " INNER JOIN PV.Plot ON (PV.Plot.Id = PV.ExcludedArea.PlotId AND PV.Plot.DomainId = PV.ExcludedArea.DomainId)" + SyncHelper.GetFarmJoin("PV.Plot");

                case SyncConcept.SyncFreeGuidance:
                    // Free guidances are reached through the outline map object of the guidance
                    // and then PV.FreeGuidance, with the farm joined from PV.FreeGuidance.
                    return @"  INNER JOIN PV.Guidance ON PV.Guidance.OutLineMapObjectId = PV.MapObject.Id
                                INNER JOIN PV.FreeGuidance ON PV.Guidance.Id = PV.FreeGuidance.FreeGuideId" + SyncHelper.GetFarmJoin("PV.FreeGuidance");

                case SyncConcept.SyncGuidance:
                    // Normal guidances use outer joins on six tables and no farm join. A map
                    // object may belong to any of these tables, and AddFilterCTTable keeps only
                    // those matched by at least one.
                    return @"  LEFT OUTER JOIN PV.Guidance ON PV.Guidance.OutLineMapObjectId = PV.MapObject.Id
                                LEFT OUTER JOIN PV.Guidance_NotWorkedHeadlandLine ON Guidance_NotWorkedHeadlandLine.MapObjectId = PV.MapObject.Id
                                LEFT OUTER JOIN PV.Guidance_WorkedHeadlandLine ON Guidance_WorkedHeadlandLine.MapObjectId = PV.MapObject.Id
                                LEFT OUTER JOIN PV.Guidance_TrackPoly ON PV.Guidance_TrackPoly.MapObjectId = PV.MapObject.Id
                                LEFT OUTER JOIN PV.GuidancePoint ON PV.GuidancePoint.MapObjectId = PV.MapObject.Id
                                LEFT OUTER JOIN PV.ReferenceLine ON PV.ReferenceLine.MapObjectId = PV.MapObject.Id";

                case SyncConcept.SyncSpreadingUnit:
                    return SyncHelper.GetMapObjectJoin("PV.SpreadingUnit") + SyncHelper.GetFarmJoin("PV.SpreadingUnit");

                case SyncConcept.SyncExcludedSPArea:
                    // Excluded SP areas reach the farm through their spreading unit. The fragment
                    // begins with a line break.
                    return SyncHelper.GetMapObjectJoin("PV.ExcludedSPArea") + "\r\nINNER JOIN PV.SpreadingUnit ON (PV.SpreadingUnit.Id = PV.ExcludedSPArea.SpreadingUnitId AND PV.SpreadingUnit.DomainId = PV.ExcludedSPArea.DomainId)" + SyncHelper.GetFarmJoin("PV.SpreadingUnit");
                    
                case SyncConcept.SyncZone:
                    // ZNT areas join from PV.MapObjectExcludedZntArea, then through the plot to
                    // PV.Farm, matching on the domain at each step.
                    return @"
INNER JOIN PV.ExcludedZntArea ON PV.MapObjectExcludedZntArea.DomainId = PV.ExcludedZntArea.DomainId AND PV.MapObjectExcludedZntArea.Id = PV.ExcludedZntArea.MapObjectId
    INNER JOIN PV.Plot ON PV.ExcludedZntArea.DomainId = PV.Plot.DomainId AND PV.ExcludedZntArea.PlotId = PV.Plot.Id
        INNER JOIN PV.Farm ON PV.Plot.DomainId = PV.Farm.DomainId AND PV.Plot.FarmId = PV.Farm.FarmId";

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Returns the filter queries for each sync version, per concept. Concepts whose joins
        /// reach a farm are filtered on PV.Farm. Concepts without a farm join are filtered on their
        /// own table. The boolean is passed through to GetFarmGroupFilterQueries unchanged. Unknown
        /// concepts throw NotImplementedException.
        /// </summary>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            switch (syncContext.SyncConcept)
            {
                case SyncConcept.SyncSoilAnalysis:
                    // Filtered on its own table, as AddJoinCTTable gives soil analyses no farm
                    // join.
                    return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.SoilAnalysis", false);

                case SyncConcept.SyncSecondaryObject:
                    return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.SecondaryObject", true);

                case SyncConcept.SyncExclusionCause:
                    return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.ExclusionCause", true);

                case SyncConcept.SyncReferencePoint:
                    return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.ReferencePoint", false);
                case SyncConcept.SyncZDH:
                case SyncConcept.SyncExclusionZone:
                case SyncConcept.SyncExcludedArea:
                case SyncConcept.SyncSIE:
                case SyncConcept.SyncZone:
                case SyncConcept.SyncSNA:
                case SyncConcept.SyncPrintingZone:
                case SyncConcept.SyncPlantedGrape:
                case SyncConcept.SyncSpreadingUnit:
                case SyncConcept.SyncExcludedSPArea:
                    // These concepts are joined to PV.Farm in AddJoinCTTable and all pass true.
                    return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", true);

                case SyncConcept.SyncPlot:
                case SyncConcept.SyncIslet:
                case SyncConcept.SyncIcons:
                case SyncConcept.SyncCadastralPlot:
                case SyncConcept.SyncFreeGuidance:
                    // Also filtered on PV.Farm, but with false.
                    return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);

                case SyncConcept.SyncReferenceLine:
                    return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);

                case SyncConcept.SyncGuidance:
                    // Normal guidances have no farm join, so the filter keeps only map objects
                    // matched by at least one of the outer-joined guidance tables from
                    // AddJoinCTTable.
                    return SyncHelper.GetFilterQueries(syncContext, @"  AND (
                                    PV.Guidance.Id IS NOT NULL
                                    OR PV.Guidance_NotWorkedHeadlandLine.GuidanceId IS NOT NULL
                                    OR PV.Guidance_WorkedHeadlandLine.GuidanceId IS NOT NULL
                                    OR PV.Guidance_TrackPoly.GuidanceId IS NOT NULL
                                    OR PV.GuidancePoint.GuidanceId IS NOT NULL
                                    OR PV.ReferenceLine.GuidanceId IS NOT NULL
                                    )");

                default:
                    throw new NotImplementedException();
            }
        }
    }
}
