/*
 * Reads and writes planted-grape rows in PV.PlantedGrape, together with their map geometries
 * through MapObjectDalService and their Cuaderno details through CuadernoPlantedGrapeDal. Each
 * instance method opens a DataAccessSession on Connect. SQL errors and business messages from
 * every step go into the shared Br, and the session is completed only while Br reports success. On
 * write, surfaces are multiplied by a unit factor; on read, they are converted back with
 * UnitHelper.ConvertFromReferenceUnit. Load picks either a plain filtered, thresholded load or a
 * sync load, depending on SyncSqlQueryService.CurrentSyncContext. The static lookup loaders skip
 * Connect and open their own Data.Connect.
 */
namespace Lanlavik.PV.Core.Parcels.Plot
{
    #region Usings

    using System;
    using System.Collections. Generic;
    using System. Linq;
    using System.Data;
    using System.Collections;
    using Lanlavik.PV.Common.Parcels.Plot;
    using System.Data.Common;
    using System.Security;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Parcels;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Threshold;
    using Lanlavik.PV.Core.Parcels.Plot.Cuaderno;
    using Lanlavik.PV.Core.Map;
    using Data = Lanlavik.Progiciel.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Core.List.Unit;
    using Microsoft.Data.SqlClient;

    #endregion

    /// <summary>
    /// Plot dal Service class. 
    /// </summary>
    [SecurityCritical]
    public class PlantedGrapeDalService
    {
        #region Fields & Propreties

        /// <summary>
        /// Passed to SyncSqlQueryService.UseContextInQuery by Add, Update, DeleteEntities and
        /// DeleteGeometries, so each of their write commands carries the sync context of the
        /// planted-grape concept.
        /// </summary>
        public static SyncConcept SyncConcept => SyncConcept.PlantedGrape;

        /// <summary>
        /// Specify the database connection to use.
        /// </summary>
        /// <value>The connection.</value>
        public ConnectBase Connect { get; set; }

        /// <summary>
        /// Business result for errors management on properties.
        /// </summary>
        /// <value>The BR.</value>
        public BusinessResult Br { get; set; } = new BusinessResult();

        #endregion

        #region Public methods
        /// <summary>
        /// Méthode d'ajout des parcelles saisies dans le MapEditor
        /// </summary>
        /// <param name="addedPlantedGrapeMapObjects"></param>
        public void Add(IList<PlantedGrapeMapObject> addedPlantedGrapeMapObjects)
        {
            // A null or empty list writes nothing at all, neither map objects nor rows.
            if (addedPlantedGrapeMapObjects == null || addedPlantedGrapeMapObjects.Count == 0)
            {
                return;
            }

            // Map objects are written only when at least one item carries one. The sheet id comes
            // from the first such item, and every map object of this call is added under that
            // single sheet.
            if (addedPlantedGrapeMapObjects.Any(item => item.MapObject != null))
            {
                // The list passed is built from each item's MapObject in input order.
                new MapObjectDalService().AddMapObjects(addedPlantedGrapeMapObjects.First(item => item.MapObject != null).MapObject.SheetId, addedPlantedGrapeMapObjects.Select(item => item.MapObject).ToList(), this.Connect, this.Br);
            }

            // Map objects are written first, in their own session. The rows then go through the
            // other overload, which applies the surface conversion and the Cuaderno merge.
            this.Add(addedPlantedGrapeMapObjects.Select(item => item.PlantedGrape));
        }
        /// <summary>
        /// Méthode d'ajout des parcelles enregistrées ailleurs que dans le MapEditor
        /// </summary>
        /// <param name="addedPlantedGrapes"></param>
        public void Add(IEnumerable<PlantedGrape> addedPlantedGrapes)
        {
            // One single-row insert, run once per planted grape. The column list and the VALUES
            // list must keep the same count and order.
            const string INSERTSQLCOMMAND = @"    INSERT INTO PV.PlantedGrape
                                                    (
                                                        Id,
                                                        ClaimId,
                                                        MapObjectId,
                                                        CutKindId,
                                                        RootstockId,
                                                        NamingId,
                                                        TrellisingKindId,
                                                        PlotId,
                                                        DomainId,
                                                        Surface,
                                                        SowingDate,
                                                        SnatchingDate,
                                                        Comment,
                                                        Density,
                                                        RealVineFeetNumber,
                                                        DeadVineFeetNumber,
                                                        SpaceBetweenFeet,
                                                        GapBetweenRows,
                                                        GrassingKindId,
                                                        GrassingGapBetweenRows,
                                                        FrostProtectionKindId,
                                                        HailProtectionKindId,
                                                        ManagementKind,
                                                        Clone,
                                                        PFI,
                                                        SexualConfusion,
                                                        SituationId,
                                                        OvergraftingDate,
                                                        FirstSheetDate
                                                    )
                                                    VALUES
                                                    (
                                                        @Id,
                                                        @ClaimId,
                                                        @MapObjectId,
                                                        @CutKindId,
                                                        @RootstockId,
                                                        @NamingId,
                                                        @TrellisingKindId,
                                                        @PlotId,
                                                        @DomainId,
                                                        @Surface,
                                                        @SowingDate,
                                                        @SnatchingDate,
                                                        @Comment,
                                                        @Density,
                                                        @RealVineFeetNumber,
                                                        @DeadVineFeetNumber,
                                                        @SpaceBetweenFeet,
                                                        @GapBetweenRows,
                                                        @GrassingKindId,
                                                        @GrassingGapBetweenRows,
                                                        @FrostProtectionKindId,
                                                        @HailProtectionKindId,
                                                        @ManagementKind,
                                                        @Clone,
                                                        @PFI,
                                                        @SexualConfusion,
                                                        @SituationId,
                                                        @OvergraftingDate,
                                                        @FirstSheetDate
                                                        );";
            // The unit lookup, every insert and the Cuaderno merge share this session's
            // connection. They are completed together or not at all.
            using (DataAccessSession<SqlDataExceptionHandlerPlantedGrape> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(this.Connect, this.Br))
            {
                Lanlavik.Data.BusinessResult businessResult;
                // Loads the unit configured for TraitementPlanSaisie surfaces. Its messages land
                // in a local BusinessResult that is merged into Br below.
                Unit unit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.TraitementPlanSaisie, dataAccessSession.Connection, out businessResult);
                // A factor of 1 leaves surfaces unchanged when no unit is configured. With a
                // factor of 2, a Surface of 1.5 would be stored as 3.
                decimal unitConvertion = decimal.One;
                if (unit != null)
                {
                    unitConvertion = UnitHelperService.GetConvertionValue(unit.Id, (Data.Connect)dataAccessSession.Connection, businessResult);
                }

                // Merged before the loop, so a failed unit lookup still lets the inserts run but
                // keeps the session from being completed.
                Br.Merge(businessResult);

                // The sequence is enumerated here and again by the Cuaderno merge. A lazy
                // sequence, such as the Select passed by the list overload, is projected twice and
                // yields the same PlantedGrape objects both times.
                foreach (PlantedGrape plantedGrape in addedPlantedGrapes)
                {
                    using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(INSERTSQLCOMMAND))
                    {
                        dataAccessCommand.ClearParams();
                        dataAccessCommand.SetParam("@Id", plantedGrape.Id);
                        dataAccessCommand.SetParam("@ClaimId", plantedGrape.ClaimId);
                        // Guid.Empty stands for "no geometry" in the object and is written as
                        // NULL.
                        dataAccessCommand.SetParam("@MapObjectId", plantedGrape.MapObjectId == Guid.Empty ? (Guid?)null : plantedGrape.MapObjectId) ;
                        // A cut kind of 0 is written as NULL; the same holds for trellising kind
                        // below.
                        dataAccessCommand.SetParam("@CutKindId", plantedGrape.CutKind == 0 ? null : plantedGrape.CutKind);
                        dataAccessCommand.SetParam("@RootstockId", plantedGrape.RootstockId);
                        dataAccessCommand.SetParam("@NamingId", plantedGrape.NamingId);
                        dataAccessCommand.SetParam("@TrellisingKindId", plantedGrape.TrellisingKind == 0 ? null : plantedGrape.TrellisingKind);
                        dataAccessCommand.SetParam("@PlotId", plantedGrape.PlotId);
                        // DomainId never comes from the object: each row is stamped with the
                        // current domain, which Update and Delete later use in their WHERE
                        // clauses.
                        dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        // The conversion is applied on write only. LoadNoSync and
                        // GetAddedOrUpdatedSync convert back with ConvertFromReferenceUnit.
                        dataAccessCommand.SetParam("@Surface", plantedGrape.Surface * unitConvertion);
                        dataAccessCommand.SetParam("@SowingDate", plantedGrape.SowingDate);
                        dataAccessCommand.SetParam("@SnatchingDate", plantedGrape.SnatchingDate);
                        dataAccessCommand.SetParam("@Comment", plantedGrape.Comment);
                        dataAccessCommand.SetParam("@Density", plantedGrape.Density);
                        dataAccessCommand.SetParam("@RealVineFeetNumber", plantedGrape.RealVineFeetNumber);
                        dataAccessCommand.SetParam("@DeadVineFeetNumber", plantedGrape.DeadVineFeetNumber);
                        dataAccessCommand.SetParam("@SpaceBetweenFeet", plantedGrape.SpaceBetweenFeet);
                        dataAccessCommand.SetParam("@GapBetweenRows", plantedGrape.GapBetweenRows);
                        dataAccessCommand.SetParam("@GrassingKindId", plantedGrape.GrassingKindId);
                        dataAccessCommand.SetParam("@GrassingGapBetweenRows", plantedGrape.GrassingGapBetweenRows);
                        // Both protection enums are stored as their int values, and the loaders
                        // cast them back to the enum types.
                        dataAccessCommand.SetParam("@FrostProtectionKindId", (int)plantedGrape.FrostProtectionKindId);
                        dataAccessCommand.SetParam("@HailProtectionKindId", (int)plantedGrape.HailProtectionKindId);
                        dataAccessCommand.SetParam("@ManagementKind", plantedGrape.ManagementKind);
                        dataAccessCommand.SetParam("@Clone", plantedGrape.CloneData);
                        dataAccessCommand.SetParam("@PFI", plantedGrape.PFI);
                        dataAccessCommand.SetParam("@SexualConfusion", plantedGrape.SexualConfusion);
                        // A missing situation stays NULL; otherwise the enum's int value is
                        // stored.
                        dataAccessCommand.SetParam("@SituationId", plantedGrape.SituationId == null ? null : (int?)plantedGrape.SituationId.GetValueOrDefault());
                        dataAccessCommand.SetParam("@OvergraftingDate", plantedGrape.OvergraftingDate);
                        dataAccessCommand.SetParam("@FirstSheetDate", plantedGrape.FirstSheetDate);
                        // Attaches the sync context to this command only after all parameters are
                        // set, right before it executes.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, dataAccessCommand);

                        dataAccessCommand.ExecuteNonQuery();
                    }
                }

                // Runs after every insert, on the same connection, so the Cuaderno rows fall under
                // the same completion as the PlantedGrape rows.
                new CuadernoPlantedGrapeDal(dataAccessSession.Connection, this.Br).Merge(addedPlantedGrapes);

                // Marque la tentative de transaction comme valide
                if (Br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>
        /// Méthode de mise à jour des parcelles saisies dans le MapEditor
        /// </summary>
        /// <param name="updatedPlantedGrapeMapObjects"></param>
        public void Update(IList<PlantedGrapeMapObject> updatedPlantedGrapeMapObjects)
        {
            // Items without a map object are skipped. The rest are updated under the sheet id of
            // the first remaining one.
            List<PVMapObject> mapObjectToUpdate = updatedPlantedGrapeMapObjects.Select(item => item.MapObject).Where(item => item != null).ToList();
            if (mapObjectToUpdate.Count > 0)
            {
                new MapObjectDalService().UpdateMapObjects(mapObjectToUpdate, mapObjectToUpdate[0].SheetId, false, this.Connect, this.Br, default(MapObjectTables), true);
            }

            // Rows are updated after their map objects, through the other overload.
            this.Update(updatedPlantedGrapeMapObjects.Select(item => item.PlantedGrape));
        }
        /// <summary>
        /// Méthode de mise à jour des parcelles enregistrées ailleurs que dans le MapEditor
        /// </summary>
        /// <param name="updatedPlantedGrapes"></param>
        public void Update(IEnumerable<PlantedGrape> updatedPlantedGrapes)
        {
            // DomainId and Id appear only in the WHERE clause, so an update never moves a row to
            // another domain. An Id absent from the current domain updates nothing, and since the
            // affected-row count is not read, no message is raised.
            const string UPDATESQLCOMMAND = @"
UPDATE PV.PlantedGrape
SET
    ClaimId = @ClaimId,
    CutKindId = @CutKindId,
    RootstockId = @RootstockId,
    NamingId = @NamingId,
    TrellisingKindId = @TrellisingKindId,
    PlotId = @PlotId,
    Surface = @Surface,
    SowingDate = @SowingDate,
    SnatchingDate = @SnatchingDate,
    Comment = @Comment,
    Density = @Density,
    RealVineFeetNumber = @RealVineFeetNumber,
    DeadVineFeetNumber = @DeadVineFeetNumber,
    SpaceBetweenFeet = @SpaceBetweenFeet,
    GapBetweenRows = @GapBetweenRows,
    MapObjectId = @MapObjectId,
    GrassingKindId = @GrassingKindId,
    GrassingGapBetweenRows = @GrassingGapBetweenRows,
    FrostProtectionKindId = @FrostProtectionKindId,
    HailProtectionKindId = @HailProtectionKindId,
    ManagementKind = @ManagementKind,
    Clone = @Clone,
    PFI = @PFI,
    SexualConfusion = @SexualConfusion,
    SituationId = @SituationId,
    OvergraftingDate = @OvergraftingDate,
    FirstSheetDate = @FirstSheetDate
WHERE DomainId = @DomainId AND Id = @Id;";
            using (DataAccessSession<SqlDataExceptionHandlerPlantedGrape> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(this.Connect, this.Br))
            {
                // Same factor logic as Add: 1 when no unit is found, otherwise the converted
                // value. With a factor of 2, a Surface of 1.5 is written as 3.
                Unit unit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.TraitementPlanSaisie, this.Connect, out var businessResult);
                decimal unitConvertion = decimal.One;
                if (unit != null)
                {
                    unitConvertion = UnitHelperService.GetConvertionValue(unit.Id, this.Connect as Connect, businessResult);
                }

                // A unit lookup failure does not stop the updates, but it keeps Complete from
                // running.
                Br.Merge(businessResult);
                
                // Issues one UPDATE per planted grape, each from a fresh command.
                foreach (PlantedGrape plantedGrape in updatedPlantedGrapes)
                {
                    using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(UPDATESQLCOMMAND))
                    {
                        dataAccessCommand.ClearParams();
                        dataAccessCommand.SetParam("@Id", plantedGrape.Id);
                        dataAccessCommand.SetParam("@ClaimId", plantedGrape.ClaimId);
                        dataAccessCommand.SetParam("@CutKindId", plantedGrape.CutKind == 0 ? null : plantedGrape.CutKind);
                        dataAccessCommand.SetParam("@RootstockId", plantedGrape.RootstockId);
                        dataAccessCommand.SetParam("@NamingId", plantedGrape.NamingId);
                        dataAccessCommand.SetParam("@TrellisingKindId", plantedGrape.TrellisingKind == 0 ? null : plantedGrape.TrellisingKind);
                        dataAccessCommand.SetParam("@PlotId", plantedGrape.PlotId);
                        dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        dataAccessCommand.SetParam("@Surface", plantedGrape.Surface * unitConvertion);
                        dataAccessCommand.SetParam("@SowingDate", plantedGrape.SowingDate);
                        dataAccessCommand.SetParam("@SnatchingDate", plantedGrape.SnatchingDate);
                        dataAccessCommand.SetParam("@Comment", plantedGrape.Comment);
                        dataAccessCommand.SetParam("@Density", plantedGrape.Density);
                        dataAccessCommand.SetParam("@RealVineFeetNumber", plantedGrape.RealVineFeetNumber);
                        dataAccessCommand.SetParam("@DeadVineFeetNumber", plantedGrape.DeadVineFeetNumber);
                        dataAccessCommand.SetParam("@SpaceBetweenFeet", plantedGrape.SpaceBetweenFeet);
                        dataAccessCommand.SetParam("@GapBetweenRows", plantedGrape.GapBetweenRows);
                        // MapObjectId is rewritten on every update. Guid.Empty detaches the
                        // geometry by storing NULL, but the map object itself is not deleted here.
                        dataAccessCommand.SetParam("@MapObjectId", plantedGrape.MapObjectId == Guid.Empty ? (Guid?)null : plantedGrape.MapObjectId);
                        dataAccessCommand.SetParam("@GrassingKindId",  plantedGrape.GrassingKindId);
                        dataAccessCommand.SetParam("GrassingGapBetweenRows",  plantedGrape.GrassingGapBetweenRows);
                        dataAccessCommand.SetParam("@FrostProtectionKindId", (int)plantedGrape.FrostProtectionKindId);
                        dataAccessCommand.SetParam("@HailProtectionKindId", (int)plantedGrape.HailProtectionKindId);
                        dataAccessCommand.SetParam("@ManagementKind", plantedGrape.ManagementKind);
                        dataAccessCommand.SetParam("@Clone", plantedGrape.CloneData);
                        dataAccessCommand.SetParam("@PFI", plantedGrape.PFI);
                        dataAccessCommand.SetParam("@SexualConfusion", plantedGrape.SexualConfusion);
                        dataAccessCommand.SetParam("@SituationId", plantedGrape.SituationId == null ? null : (int?)plantedGrape.SituationId.GetValueOrDefault());
                        dataAccessCommand.SetParam("@OvergraftingDate", plantedGrape.OvergraftingDate);
                        dataAccessCommand.SetParam("@FirstSheetDate", plantedGrape.FirstSheetDate);
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, dataAccessCommand);

                        dataAccessCommand.ExecuteNonQuery();
                    }
                }

                // The Cuaderno merge enumerates updatedPlantedGrapes a second time, after all the
                // row updates.
                var cpgDal = new CuadernoPlantedGrapeDal(dataAccessSession.Connection, this.Br);
                
                cpgDal.Merge(updatedPlantedGrapes);

                // Marque la tentative de transaction comme valide
                if (Br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }
        /// <summary>
        /// Configures a builder for the sync loads (GetAddedOrUpdatedSync, GetDeletedSync). The
        /// non-sync paths use PlantedGrapeFilterHelper.SetFilter instead.
        /// </summary>
        public static void SetFilter(PlantedGrapeQueryBuilder qb, SyncFilter filter)
        {
            // Clears every restriction first, so a reused builder keeps no earlier ids, sheet or
            // map objects. SheetId and MapObjectIds stay null here.
            qb.Ids = null;
            qb.FarmGroupIds = null;
            qb.SheetId = null;
            qb.MapObjectIds = null;

            // With farm groups, only plantations of those groups are selected.
            if (filter.HaveFarmGroups)
            {
                qb.FarmGroupIds = filter.FarmGroupIds;
            }
            else
            {
                // Pas de groupes  pas de plantations
                qb.FarmGroupIds = new List<Guid>();
            }

            // Without ids to load, only the farm-group restriction applies. With them, the query
            // is narrowed to those ids as well.
            if (filter.HaveIdsToLoad)
            {
                qb.Ids = filter.IdsToLoad;
            }
        }

        /// <summary>
        /// Sets the paging of LoadNoSync. The values reset first are the ones that stay when the
        /// filter is null or does not ask for a threshold.
        /// </summary>
        private void SetThreshold(PlantedGrapeQueryBuilder qb, PlantedGrapeFilter filter)
        {
            qb.MinId = null;
            qb.MaxRecord = -1;
            qb.SortingFields.Clear();

            // A null filter leaves the builder unpaged and unsorted.
            if (filter == null)
            {
                return;
            }

            if (filter.RespectThreshold)
            {
                // The page size comes from the configured PlantedGrape threshold, and MinId makes
                // the page start after the caller's last loaded id. The second page therefore
                // starts after the last Id of the first.
                qb.MaxRecord = ThresholdService.GetThresholdValue(ThresholdConcept.PlantedGrape, this.Connect, this.Br);
                qb.MinId = filter.LastLoadedId;
                qb.SortingFields.Add("PV.PlantedGrape.Id"); // important de trier pour que le DbContinuousScrollLoadBehavior fonctionne, car son tri est en dur
            }
        }

        /// <summary>
        /// Counts the plot corresponding to the filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        public int Count(PlantedGrapeFilter filter)
        {
            // Counts rows with the same filter helper as GetIds and LoadNoSync. No threshold is
            // applied, so the count covers all matching rows, not one page.
            var qb = new PlantedGrapeQueryBuilder();
            // Replaces the field list with a single aggregate, so the scalar read below is the
            // count.
            qb.Fields.Set("COUNT(*)");
            PlantedGrapeFilterHelper.SetFilter(qb, filter);
            qb.Build();

            // Uses the generic SqlDataExceptionHandler rather than the planted-grape one, unlike
            // every other session in this class.
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(this.Connect, this.Br))
            {
                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(dataAccessCommand.Parameters);

                    // Reads the first column of the first row as an int and returns it whether or
                    // not the session is completed.
                    var res = dataAccessCommand.ExecuteScalar().CommandResultAsInt.Value;

                    // Marque la tentative de transaction comme valide
                    if (this.Br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }

                    return res;
                }
            }
        }
        /// <summary>
        /// Méthode de chargement des parcelles
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public List<PlantedGrape> Load(PlantedGrapeFilter filter)
        {
            // Every branch fills this same list, which is returned even when it stays empty.
            var dst = new List<PlantedGrape>();

            // With no sync context, or with LoadingMode.NoSync, the filter is used directly,
            // including its threshold paging.
            if (SyncSqlQueryService.CurrentSyncContext == null || SyncSqlQueryService.CurrentSyncContext.LoadingMode == LoadingMode.NoSync)
            {
                LoadNoSync(filter, dst);
            }
            else
            {
                // Sync actions read filter.SyncFilter, so on this path the filter must be
                // non-null; the other filter settings are ignored.
                switch (SyncSqlQueryService.CurrentSyncContext.SyncAction)
                {
                    // Get and GetChanged take the same path: both return full rows from
                    // GetAddedOrUpdatedSync.
                    case SyncAction.Get:
                        foreach (var res in this.GetAddedOrUpdatedSync(filter.SyncFilter))
                        {
                            dst.Add(res);
                        }
                        break;
                    case SyncAction.GetChanged:
                        foreach (var res in this.GetAddedOrUpdatedSync(filter.SyncFilter))
                        {
                            dst.Add(res);
                        }
                        break;
                    // For Delete, only ids are available. Each one is wrapped in an otherwise
                    // empty PlantedGrape so that the return type stays the same.
                    case SyncAction.Delete:
                        foreach (var res in this.GetDeletedSync(filter.SyncFilter))
                        {
                            dst.Add(new PlantedGrape { Id = res });
                        }
                        break;
                    // Any other SyncAction raises NotSupportedException, so no partial result is
                    // returned.
                    default:
                        throw new NotSupportedException();
                }
            }

            return dst;
        }

        /// <summary>
        /// A null filter or a level of None selects All, so callers that set no levels get the base
        /// fields and the Cuaderno data.
        /// </summary>
        private static PlantedGrapeInfoLevels GetDefaultInfoLevels(PlantedGrapeFilter filter)
        {
            if (filter == null || filter.PlantedGrapeInfoLevels == PlantedGrapeInfoLevels.None)
            {
                return PlantedGrapeInfoLevels.All;
            }
            else
            {
                return filter.PlantedGrapeInfoLevels;
            }
        }

        /// <summary>
        /// Méthode de chargement des parcelles
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="dst"></param>
        public void LoadNoSync(PlantedGrapeFilter filter, ICollection<PlantedGrape> dst)
        {
            // The builder is configured fully — fields, filter, threshold — before Build, because
            // Build turns those settings into qb.Query.
            var qb = new PlantedGrapeQueryBuilder();

            // Besides the PlantedGrape columns, this reads the plot name, the variety and
            // map-object data. The two Name columns are aliased PlotName and VarietyName so the
            // reader can tell them apart.
            qb.Fields.Set(

                    "PV.PlantedGrape.Id",
                    "PV.PlantedGrape.ClaimId",
                    "PV.PlantedGrape.CutKindId",
                    "PV.PlantedGrape.RootstockId",
                    "PV.PlantedGrape.NamingId",
                    "PV.PlantedGrape.TrellisingKindId",
                    "PV.PlantedGrape.PlotId",
                    "PV.PlantedGrape.Surface",
                    "PV.PlantedGrape.SowingDate",
                    "PV.PlantedGrape.SnatchingDate",
                    "PV.PlantedGrape.Comment",
                    "PV.PlantedGrape.Density",
                    "PV.PlantedGrape.RealVineFeetNumber",
                    "PV.PlantedGrape.DeadVinefeetNumber",
                    "PV.PlantedGrape.SpaceBetweenFeet",
                    "PV.PlantedGrape.GapBetweenRows",

                    "PV.Plot.VarietyId",
                    "PV.Plot.Name AS PlotName",
                    "PV.Harvest.Name AS VarietyName",

                    "PV.PlantedGrape.MapObjectId",
                    "PV.MapObject.ObjectBusinessKindId",
                    "PV.MapObject.MapSurface",

                     "PV.PlantedGrape.GrassingKindId",
                     "PV.PlantedGrape.GrassingGapBetweenRows",
                     "PV.PlantedGrape.FrostProtectionKindId",
                     "PV.PlantedGrape.HailProtectionKindId",
                     "PV.PlantedGrape.ManagementKind",
                     "PV.PlantedGrape.Clone",
                     "PV.PlantedGrape.PFI",
                     "PV.PlantedGrape.SexualConfusion",
                     "PV.PlantedGrape.SituationId",
                     "PV.PlantedGrape.OvergraftingDate",
                     "PV.PlantedGrape.FirstSheetDate"
                    );

            // Filter first, then paging: SetThreshold only touches MinId, MaxRecord and sorting,
            // so the two don't overwrite each other.
            PlantedGrapeFilterHelper.SetFilter(qb, filter);
            this.SetThreshold(qb, filter);
            qb.Build();

            // The info levels decide below which parts of each row are read and whether Cuaderno
            // data is loaded.
            PlantedGrapeInfoLevels he = GetDefaultInfoLevels(filter);

            using (DataAccessSession<SqlDataExceptionHandlerPlantedGrape> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(this.Connect, this.Br))
            {
                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(dataAccessCommand.Parameters);

                    // The surface unit is needed to convert every row back from the reference
                    // unit, so it is fetched before the reader opens.
                    Lanlavik.Data.BusinessResult<Unit> businessResultUnit = UnitHelperService.GetUnit(PlotKindSurfaceUnitType.TraitementPlanSaisie, dataAccessSession.Connection as Data.Connect);
                    Br.Merge(businessResultUnit);

                    // Any violation already in Br, including one left from an earlier call, ends
                    // the load here. dst stays unchanged and the session is not completed.
                    if (Br.HasViolations())
                    {
                        return;
                    }

                    Unit unitSurface = businessResultUnit.Value;

                    using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            var res = new PlantedGrape();

                            // The Id is always read. Every other field depends on the Base flag,
                            // so a Cuaderno-only level yields objects holding just an Id plus
                            // their Cuaderno data.
                            res.Id = dataAccessReaderResult.GetValue<Guid>("Id");

                            if (he.HasFlag(PlantedGrapeInfoLevels.Base))
                            {
                                res.ClaimId = dataAccessReaderResult.GetNullableValue<Guid>("ClaimId");
                                res.CutKind = dataAccessReaderResult.GetNullableValue<int>("CutKindId");
                                res.RootstockId = dataAccessReaderResult.GetNullableValue<Guid>("RootstockId");
                                res.NamingId = dataAccessReaderResult.GetNullableValue<Guid>("NamingId");
                                res.TrellisingKind = dataAccessReaderResult.GetNullableValue<int>("TrellisingKindId");
                                res.PlotId = dataAccessReaderResult.GetValue<Guid>("PlotId");
                                // A NULL Surface is read as 0 before conversion. The converter
                                // returns a nullable value, and its Value is taken.
                                res.Surface = UnitHelper.ConvertFromReferenceUnit(unitSurface, dataAccessReaderResult.GetValue<decimal>("Surface", decimal.Zero)).Value;
                                res.SowingDate = dataAccessReaderResult.GetNullableValue<DateTime>("SowingDate");
                                res.SnatchingDate = dataAccessReaderResult.GetNullableValue<DateTime>("SnatchingDate");
                                res.Comment = dataAccessReaderResult.GetValue<string>("Comment", null);
                                res.Density = dataAccessReaderResult.GetNullableValue<int>("Density");
                                res.RealVineFeetNumber = dataAccessReaderResult.GetNullableValue<int>("RealVineFeetNumber");
                                res.DeadVineFeetNumber = dataAccessReaderResult.GetNullableValue<int>("DeadVineFeetNumber");
                                res.SpaceBetweenFeet = dataAccessReaderResult.GetNullableValue<int>("SpaceBetweenFeet");
                                res.GapBetweenRows = dataAccessReaderResult.GetNullableValue<int>("GapBetweenRows");
                                res.Name = dataAccessReaderResult.GetValue<string>("PlotName", null);
                                res.VarietyId = dataAccessReaderResult.GetNullableValue<Guid>("VarietyId");
                                res.VarietyName = dataAccessReaderResult.GetValue<string>("VarietyName", null);
                                // MapSurface is read as a nullable double and cast to decimal?
                                // before conversion, so rows without a map object are handed null.
                                res.PlanSurface = UnitHelper.ConvertFromReferenceUnit(unitSurface, (decimal?)dataAccessReaderResult.GetNullableValue<double>("MapSurface"));

                                // A missing geometry reads back as Guid.Empty, which matches the
                                // NULL written by Add and Update for Guid.Empty.
                                res.ObjectBusinessKindId = dataAccessReaderResult.GetValue<Guid>("ObjectBusinessKindId", Guid.Empty);
                                res.MapObjectId = dataAccessReaderResult.GetValue<Guid>("MapObjectId", Guid.Empty);
                                // A NULL GrassingKindId becomes 0 here, whereas
                                // GetAddedOrUpdatedSync substitutes 1.
                                res.GrassingKindId = dataAccessReaderResult.GetValue<int>("GrassingKindId", 0);
                                res.GrassingGapBetweenRows = dataAccessReaderResult.GetNullableValue<int>("GrassingGapBetweenRows");
                                res.FrostProtectionKindId = (FrostProtectionKind)dataAccessReaderResult.GetValue<int>("FrostProtectionKindId");
                                res.HailProtectionKindId = (HailProtectionKind)dataAccessReaderResult.GetValue<int>("HailProtectionKindId");
                                res.ManagementKind = dataAccessReaderResult.GetValue<string>("ManagementKind", null);
                                res.CloneData = dataAccessReaderResult.GetValue<string>("Clone", null);
                                res.PFI = dataAccessReaderResult.GetValue<bool>("PFI");
                                res.SexualConfusion = dataAccessReaderResult.GetValue<bool>("SexualConfusion");
                                res.SituationId = (Situation?)dataAccessReaderResult.GetNullableValue<int>("SituationId");
                                res.OvergraftingDate = dataAccessReaderResult.GetNullableValue<DateTime>("OvergraftingDate");
                                res.FirstSheetDate = dataAccessReaderResult.GetNullableValue<DateTime>("FirstSheetDate");
                            }

                            dst.Add(res);
                        }
                    }

                    // Runs after the reader is disposed, on the same connection. It loads Cuaderno
                    // data for the whole collection, including any items the caller had already
                    // put in dst.
                    if (he.HasFlag(PlantedGrapeInfoLevels.Cuaderno))
                    {
                        new CuadernoPlantedGrapeDal(dataAccessSession.Connection, this.Br).Load(dst);
                    }

                    // Marque la tentative de transaction comme valide
                    if (Br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the added or changed rows for sync Get and GetChanged. A threshold-sized page is
        /// read with the sync filter, and Cuaderno data is always loaded.
        /// </summary>
        public List<PlantedGrape> GetAddedOrUpdatedSync(SyncFilter filter)
        {
            var qb = new PlantedGrapeQueryBuilder();
            // Both sync loads set this prefix to "@", while GetMapObjectsIds sets it to an empty
            // string.
            qb.KeywordsPrefix = "@";

            qb.Fields.Set(

                    "PV.PlantedGrape.Id",
                    "PV.Plot.Name",
                    "PV.PlantedGrape.ClaimId",
                    "PV.PlantedGrape.CutKindId",
                    "PV.PlantedGrape.RootstockId",
                    "PV.PlantedGrape.NamingId",
                    "PV.PlantedGrape.TrellisingKindId",
                    "PV.PlantedGrape.PlotId",
                    "PV.PlantedGrape.Surface",
                    "PV.PlantedGrape.SowingDate",
                    "PV.PlantedGrape.SnatchingDate",
                    "PV.PlantedGrape.Comment",
                    "PV.PlantedGrape.Density",
                    "PV.PlantedGrape.RealVineFeetNumber",
                    "PV.PlantedGrape.DeadVinefeetNumber",
                    "PV.PlantedGrape.SpaceBetweenFeet",
                    "PV.PlantedGrape.GapBetweenRows",
                    "PV.PlantedGrape.MapObjectId",
                     "PV.PlantedGrape.GrassingKindId",
                     "PV.PlantedGrape.GrassingGapBetweenRows",
                     "PV.PlantedGrape.FrostProtectionKindId",
                     "PV.PlantedGrape.HailProtectionKindId",
                     "PV.PlantedGrape.ManagementKind",
                     "PV.PlantedGrape.Clone",
                     "PV.PlantedGrape.PFI",
                     "PV.PlantedGrape.SexualConfusion",
                     "PV.PlantedGrape.SituationId",
                     "PV.PlantedGrape.OvergraftingDate",
                     "PV.PlantedGrape.FirstSheetDate"
                    );

            // This class's static SetFilter, not the filter helper: farm groups and optional ids
            // from the sync filter.
            SetFilter(qb, filter);

            qb.Build();

            var dst = new List<PlantedGrape>();

            using (DataAccessSession<SqlDataExceptionHandlerPlantedGrape> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(this.Connect, this.Br))
            {
                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(qb.Query))
                {
                    Lanlavik.Data.BusinessResult<Unit> businessResultUnit = UnitHelperService.GetUnit(PlotKindSurfaceUnitType.TraitementPlanSaisie, dataAccessSession.Connection as Data.Connect);
                    this.Br.Merge(businessResultUnit);
                    // On any violation in Br, a new empty list is returned rather than dst, and
                    // the session is not completed.
                    if (this.Br.HasViolations())
                    {
                        return new List<PlantedGrape>();
                    }
                    Unit unitSurface = businessResultUnit.Value;

                    // The same threshold value is passed both to CompleteQuery and to
                    // SaveLastEntityId, so the query and the saved last id work from one page
                    // size.
                    int threshold = ThresholdService.GetThresholdValue(ThresholdConcept.PlantedGrape, dataAccessSession.Connection as Data.Connect, Br);

                    qb.CopyParams(dataAccessCommand.Parameters);
                    // Called after the builder parameters are copied. It is given the table, the
                    // key column and the threshold to finish the command.
                    SqlQueryService.CompleteQuery(dataAccessCommand, "PV.PlantedGrape", "Id", threshold, null);

                    using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            var res = new PlantedGrape();

                            res.Id = dataAccessReaderResult.GetValue<Guid>("Id");
                            // The unaliased PV.Plot.Name column is read as "Name" here. LoadNoSync
                            // reads it through the PlotName alias.
                            res.Name = dataAccessReaderResult.GetStringValue("Name");
                            res.ClaimId = dataAccessReaderResult.GetNullableValue<Guid>("ClaimId");
                            res.CutKind = dataAccessReaderResult.GetNullableValue<int>("CutKindId");
                            res.RootstockId = dataAccessReaderResult.GetNullableValue<Guid>("RootstockId");
                            res.NamingId = dataAccessReaderResult.GetNullableValue<Guid>("NamingId");
                            res.TrellisingKind = dataAccessReaderResult.GetNullableValue<int>("TrellisingKindId");
                            res.PlotId = dataAccessReaderResult.GetValue<Guid>("PlotId");
                            // As in LoadNoSync, a NULL Surface is converted as 0 from the
                            // reference unit.
                            res.Surface = UnitHelper.ConvertFromReferenceUnit(unitSurface, dataAccessReaderResult.GetValue<decimal>("Surface", decimal.Zero)).Value;
                            res.SowingDate = dataAccessReaderResult.GetNullableValue<DateTime>("SowingDate");
                            res.SnatchingDate = dataAccessReaderResult.GetNullableValue<DateTime>("SnatchingDate");
                            res.Comment = dataAccessReaderResult.GetValue<string>("Comment", null);
                            res.Density = dataAccessReaderResult.GetNullableValue<int>("Density");
                            res.RealVineFeetNumber = dataAccessReaderResult.GetNullableValue<int>("RealVineFeetNumber");
                            res.DeadVineFeetNumber = dataAccessReaderResult.GetNullableValue<int>("DeadVineFeetNumber");
                            res.SpaceBetweenFeet = dataAccessReaderResult.GetNullableValue<int>("SpaceBetweenFeet");
                            res.GapBetweenRows = dataAccessReaderResult.GetNullableValue<int>("GapBetweenRows");
                            res.MapObjectId = dataAccessReaderResult.GetValue<Guid>("MapObjectId", Guid.Empty);
                            // A NULL GrassingKindId becomes 1 here, not the 0 used by LoadNoSync.
                            res.GrassingKindId = dataAccessReaderResult.GetValue<int>("GrassingKindId", 1);
                            res.GrassingGapBetweenRows = dataAccessReaderResult.GetNullableValue<int>("GrassingGapBetweenRows");
                            res.FrostProtectionKindId = (FrostProtectionKind)dataAccessReaderResult.GetValue<int>("FrostProtectionKindId");
                            res.HailProtectionKindId = (HailProtectionKind)dataAccessReaderResult.GetValue<int>("HailProtectionKindId");
                            res.ManagementKind = dataAccessReaderResult.GetValue<string>("ManagementKind", null);
                            res.CloneData = dataAccessReaderResult.GetValue<string>("Clone", null);
                            res.PFI = dataAccessReaderResult.GetValue<bool>("PFI");
                            res.SexualConfusion = dataAccessReaderResult.GetValue<bool>("SexualConfusion");
                            res.SituationId = (Situation?)dataAccessReaderResult.GetNullableValue<int>("SituationId");
                            res.OvergraftingDate = dataAccessReaderResult.GetNullableValue<DateTime>("OvergraftingDate");
                            res.FirstSheetDate = dataAccessReaderResult.GetNullableValue<DateTime>("FirstSheetDate");

                            dst.Add(res);
                        }
                    }

                    // Records the ids of the rows just read, together with the threshold, before
                    // Cuaderno data is attached.
                    SyncSqlQueryService.SaveLastEntityId(dst, item => item.Id, threshold);

                    // No info levels apply on the sync path: Cuaderno data is loaded for every row
                    // returned.
                    new CuadernoPlantedGrapeDal(dataAccessSession.Connection, this.Br).Load(dst);

                    // Marque la tentative de transaction comme valide
                    if (Br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            return dst;
        }

        /// <summary>
        /// Returns only the ids for sync Delete. It uses the same sync filter, threshold,
        /// CompleteQuery and SaveLastEntityId steps as GetAddedOrUpdatedSync, but reads no unit and
        /// loads no Cuaderno data.
        /// </summary>
        public List<Guid> GetDeletedSync(SyncFilter filter)
        {
            var qb = new PlantedGrapeQueryBuilder();
            qb.KeywordsPrefix = "@";

            qb.Fields.Set("PV.PlantedGrape.Id");

            SetFilter(qb, filter);

            qb.Build();

            var dst = new List<Guid>();

            using (DataAccessSession<SqlDataExceptionHandlerPlantedGrape> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(this.Connect, this.Br))
            {
                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(qb.Query))
                {
                    int threshold = ThresholdService.GetThresholdValue(ThresholdConcept.PlantedGrape, dataAccessSession.Connection as Data.Connect, Br);

                    qb.CopyParams(dataAccessCommand.Parameters);
                    SqlQueryService.CompleteQuery(dataAccessCommand, "PV.PlantedGrape", "Id", threshold, null);

                    using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            dst.Add(dataAccessReaderResult.GetValue<Guid>("Id"));
                        }
                    }

                    // Uses the overload that takes the id list directly, since there are no
                    // entities to project.
                    SyncSqlQueryService.SaveLastEntityId(dst, threshold);

                    // Marque la tentative de transaction comme valide
                    if (Br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            return dst;
        }

        /// <summary>
        /// Pairs each loaded planted grape with its map object. Rows are read first, then all their
        /// map objects in one call, and the two are joined in memory by MapObjectId.
        /// </summary>
        public void LoadNoSync(PlantedGrapeFilter filter, ICollection<PlantedGrapeMapObject> dst)
        {
            var src = new List<PlantedGrape>();

            // Uses the filter's info levels. Without the Base flag, MapObjectId stays Guid.Empty,
            // so no map objects are looked up.
            this.LoadNoSync(filter, src);

            // Rows without geometry are left out of the lookup. ToDictionary throws if the service
            // returns two map objects with the same Id.
            var mapObjs = MapObjectDalService.LoadMapObjects(
                src.Where(item => item.MapObjectId != Guid.Empty)
                    .Select(item => item.MapObjectId)
                    .ToList(),
                Guid.Empty,
                this.Connect,
                this.Br).ToDictionary(item => item.Id);

            foreach (var pg in src)
            {
                // When no map object matches, including every Guid.Empty id, mapObj stays null and
                // the pair gets a null MapObject.
                mapObjs.TryGetValue(pg.MapObjectId, out var mapObj);

                var pgmo = new PlantedGrapeMapObject()
                {
                    PlantedGrape = pg,
                    MapObject = mapObj
                };

                dst.Add(pgmo);
            }
        }

        /// <summary>
        /// Méthode de suppression des parcelles
        /// </summary>
        /// <param name="filter"></param>
        public void Delete(PlantedGrapeFilter filter)
        {
            // Delete order: matching ids, then their map-object ids, then the rows with their
            // Cuaderno data, then the map objects.
            using (DataAccessSession<SqlDataExceptionHandlerPlantedGrape> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(this.Connect, this.Br))
            {
                List<Guid> ids = this.GetIds(filter);

                // When nothing matches, no delete runs, but the session is still completed if Br
                // succeeds.
                if (ids.Count != 0)
                {
                    // The map-object ids must be collected before the rows go, because afterwards
                    // no PlantedGrape row links them any more.
                    List<Guid> mapObjIds = GetMapObjectsIds(filter);
                    // DeleteEntities opens its own session and removes the Cuaderno rows before
                    // the PlantedGrape rows.
                    this.DeleteEntities(ids);
                    // Map objects are deleted last, on this outer session's connection, once no
                    // row refers to them.
                    new MapObjectDalService().DeleteMapObjects(mapObjIds, dataAccessSession.Connection as Data.Connect, this.Br);
                }

                // Marque la tentative de transaction comme valide
                if (Br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>
        /// Méthode de suppression des parcelles
        /// </summary>
        /// <param name="ids"></param>
         private void DeleteEntities(IList<Guid> ids)
        {
            // An empty list returns before any session is opened.
            if (ids.Count == 0)
            {
                return;
            }

            // The ids travel as a table-valued parameter, so one statement deletes them all. The
            // DomainId condition leaves rows of other domains untouched.
            const string COMMAND = @"
DELETE FROM PV.PlantedGrape
WHERE 
    PV.PlantedGrape.Id IN (SELECT Id FROM @deletedPlantedGrapeIds)
    AND PV.PlantedGrape.DomainId = @DomainId;
";

            using (DataAccessSession<SqlDataExceptionHandlerPlantedGrape> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(this.Connect, this.Br))
            {
                // Cuaderno rows keyed by these planted-grape ids are removed first, before the
                // rows they are keyed by.
                new CuadernoPlantedGrapeDal(dataAccessSession.Connection, this.Br).Delete(ids);

                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(COMMAND))
                {
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@deletedPlantedGrapeIds", ids));
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", SqlQueryService.GetCurrentDomainId()));

                    SyncSqlQueryService.UseContextInQuery(SyncConcept, dataAccessCommand);

                    dataAccessCommand.ExecuteNonQuery();
                }

                // Marque la tentative de transaction comme valide
                if (Br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>
        /// Method to get the PlantedGrape MapObject ids based on the filter conditions
        /// </summary>
        /// <param name="filter"></param>
        public List<Guid> GetMapObjectsIds(PlantedGrapeFilter filter)
        {
            // Selects the map-object ids of the matching rows; Delete uses them to remove
            // geometries.
            var qb = new PlantedGrapeQueryBuilder();

            qb.KeywordsPrefix = string.Empty;

            qb.Fields.Set(
                "PV.PlantedGrape.MapObjectId");
            PlantedGrapeFilterHelper.SetFilter(qb, filter);
            // Restricts the query to rows that have a geometry, so each row read yields a
            // map-object id.
            qb.OnlyWithGeometry = true;
            qb.Build();

            var ids = new List<Guid>();

            using (DataAccessSession<SqlDataExceptionHandlerPlantedGrape> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(this.Connect, this.Br))
            {
                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(dataAccessCommand.Parameters);
                    using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            ids.Add(dataAccessReaderResult.GetValue<Guid>("MapObjectId"));
                        }
                    }
                    // Marque la tentative de transaction comme valide
                    if (this.Br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// Method to get the plot ids based on the filter conditions.
        /// </summary>
        /// <param name="filter">The filter.</param>
        public List<Guid> GetIds(PlantedGrapeFilter filter)
        {
            // Selects the ids of the rows matching the filter, with no threshold. Delete uses them
            // to choose what to remove.
            var qb = new PlantedGrapeQueryBuilder();

            qb.Fields.Set(
                "PV.PlantedGrape.Id");
            PlantedGrapeFilterHelper.SetFilter(qb, filter);
            qb.Build();

            var ids = new List<Guid>();

            using (DataAccessSession<SqlDataExceptionHandlerPlantedGrape> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(this.Connect, this.Br))
            {
                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(dataAccessCommand.Parameters);
                    using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            ids.Add(dataAccessReaderResult.GetValue<Guid>("Id"));
                        }
                    }

                    // Marque la tentative de transaction comme valide
                    if (this.Br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// Méthode de récupération des identifiants des plantations et de leurs parcelles
        /// </summary>
        /// <param name="filter"></param>
        public List<Tuple<Guid, Guid>> GetPlotIds(PlantedGrapeFilter filter)
        {
            // Returns one (planted grape Id, PlotId) pair per matching row, in reader order.
            var qb = new PlantedGrapeQueryBuilder();

            qb.Fields.Set("PV.PlantedGrape.Id", "PV.PlantedGrape.PlotId");
            PlantedGrapeFilterHelper.SetFilter(qb, filter);
            qb.Build();

            var ids = new List<Tuple<Guid, Guid>>();

            using (DataAccessSession<SqlDataExceptionHandlerPlantedGrape> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(this.Connect, this.Br))
            {
                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(dataAccessCommand.Parameters);
                    using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            // Item1 is the planted-grape Id and Item2 its PlotId.
                            ids.Add(Tuple.Create(dataAccessReaderResult.GetValue<Guid>("Id"), dataAccessReaderResult.GetValue<Guid>("PlotId")));
                        }
                    }

                    // Marque la tentative de transaction comme valide
                    if (this.Br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// Méthode de suppression des contours des parcelles
        /// </summary>
        /// <param name="mapObjectIds"></param>
        public void DeleteGeometries(List<Guid> mapObjectIds)
        {
            // An empty list returns before any session is opened.
            if (mapObjectIds.Count == 0)
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandlerPlantedGrape> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(this.Connect, this.Br))
            {
                // Clears the links in the current domain first, so no PlantedGrape row still
                // refers to a map object when it is deleted below.
                const string QUERY = @"
UPDATE PV.PlantedGrape 
SET MapObjectId = NULL 
WHERE
    DomainId = @DomainId
    AND MapObjectId IN (SELECT Id FROM @MapObjectIds)";

                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(QUERY))
                {
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MapObjectIds", mapObjectIds));
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, dataAccessCommand);

                    dataAccessCommand.ExecuteNonQuery();
                    // Deletes the map objects on the same session connection, after the links are
                    // cleared.
                    new MapObjectDalService().DeleteMapObjects(mapObjectIds, dataAccessSession.Connection as Data.Connect, this.Br);
                    // Marque la tentative de transaction comme valide
                    if (this.Br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Copie les parcelles planté passées en paramètre avec leurs ilots de saisie associés
        /// </summary>
        /// <param name="plantedGrapeIdsToCopy"></param>
        /// <param name="plotId"> Id de la parcelle où les planté parcelles doivent être intégrées, <c>null</c> dans la même parcelle</param>
        /// <param name="connect"> connexion SQL ouverte, <c>null</c> sinon</param>
        /// <returns>Liste des planté parcelles copiées</returns>
        public BusinessResult<List<PlantedGrape>> CopyPlantedGrapes(HashSet<Guid> plantedGrapeIdsToCopy, Guid? plotId, Connect connect)
        {
            // Rejects a null id set through ParameterHelper before anything is loaded.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(plantedGrapeIdsToCopy, "plantedGrapeIdsToCopy");

            // Value stays null until the loop ends, then holds the copies that were kept.
            var result = new BusinessResult<List<PlantedGrape>>() { Value = null };

            // RespectThreshold is false, so all requested ids are loaded in one pass instead of
            // one page.
            var filter = new PlantedGrapeFilter { RespectThreshold = false, Ids = plantedGrapeIdsToCopy };

            // Goes through Load, so inside a sync context the sync filter is used instead of these
            // Ids.
            var src = this.Load(filter);

            var dst = new List<PlantedGrape>();

            MapObjectDalService mapObjectDal = new MapObjectDalService();

            foreach (var pg in src)
            {
                // Each item gets its own result, which is merged into the overall result only when
                // a map object is copied.
                BusinessResult generalResult = new BusinessResult();

                // The clone keeps every field of the source, including Surface as converted on
                // load, and then gets a new Id and, optionally, a new plot.
                var pgCopy = pg.Clone();

                pgCopy.Id = Guid.NewGuid();

                // A null plotId keeps the copy on the source plot.
                if (plotId != null)
                {
                    pgCopy.PlotId = plotId.Value;
                }

                // Only sources with a geometry get a new map-object id and a copied map object,
                // written through the given connect.
                if (!pg.MapObjectId.IsNullOrEmpty())
                {
                    pgCopy.MapObjectId = Guid.NewGuid();

                    mapObjectDal.CopyMapObject(pgCopy.MapObjectId, pg.MapObjectId, connect, generalResult);

                    result.Merge(generalResult);
                }

                // The check is cumulative. Once any map-object copy fails, that item and every
                // later one are left out, while earlier copies stay in the list.
                if (!result.HasViolations())
                {
                    dst.Add(pgCopy);
                }
            }

            // Nothing is written to PV.PlantedGrape here: the copies exist only in the returned
            // list.
            result.Value = dst;

            return result;
        }

        #endregion

        #region LookUp methods
        /// <summary>
        /// Chargement des types de Taille
        /// </summary>
        /// <param name="businessResult">Variable de retour de messages métier</param>
        /// <returns></returns>
        public static LookupCutKindCollection LoadCutKinds(out BusinessResult businessResult)
        {
            // Starts with an empty result that receives any SQL error analysis.
            businessResult = new BusinessResult();
            LookupCutKindCollection lookupCutKindCollection;

            // Opens its own connection, independent of Connect. Open runs before the try, so its
            // errors are not passed to the handler.
            using (Data.Connect connect = new Data.Connect())
            {
                connect.Open();
                // The name column comes from SqlQueryService.GetResourceString and is aliased
                // "Name", which is the column read below.
                string COMMANDSELECT = @"SELECT PV_System.CutKind.Id as Id, " + SqlQueryService.GetResourceString("PV_System.CutKind.NameResourceId", "Name") + " FROM PV_System.CutKind ;";
                try
                {
                    using (SqlCommand sqlCommand = connect.CreateSqlCommand(COMMANDSELECT))
                    {
                        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                        {
                            lookupCutKindCollection = new LookupCutKindCollection();
                            while (dataReader.Read())
                            {
                                var lookup = new LookupCutKind();
                                lookup.Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                                lookup.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                lookupCutKindCollection.Add(lookup);
                            }
                        }
                    }
                }
                catch (SqlException sqlEx)
                {
                    // A SQL error is turned into messages in businessResult, and null is returned
                    // instead of a partial collection.
                    new SqlDataExceptionHandlerPlantedGrape().Analyze(sqlEx, businessResult);
                    return null;
                }
            }

            return lookupCutKindCollection;
        }

        /// <summary>
        /// Chargement des types de Palissage
        /// </summary>
        /// <param name="businessResult">Variable de retour de messages métier</param>
        /// <returns></returns>
        public static LookupTrellisingKindCollection LoadTrellisingKinds(out BusinessResult businessResult)
        {
            // Same steps as LoadCutKinds, applied to PV_System.TrellisingKind.
            businessResult = new BusinessResult();
            LookupTrellisingKindCollection lookupTrellisingKindCollection;

            using (Data.Connect connect = new Data.Connect())
            {
                connect.Open();

                // The resource-based name is aliased "Name" to match the reader call below.
                string COMMANDSELECT = @"SELECT PV_System.TrellisingKind.Id as Id, " + SqlQueryService.GetResourceString("PV_System.TrellisingKind.NameResourceId","Name") + " FROM PV_System.TrellisingKind;";
                try
                {
                    using (SqlCommand sqlCommand = connect.CreateSqlCommand(COMMANDSELECT))
                    {
                        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                        {
                            lookupTrellisingKindCollection = new LookupTrellisingKindCollection();
                            while (dataReader.Read())
                            {
                                var lookup = new LookupTrellisingKind();
                                lookup.Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                                lookup.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                lookupTrellisingKindCollection.Add(lookup);
                            }
                        }
                    }
                }
                catch (SqlException sqlEx)
                {
                    // On a SQL error, messages go into businessResult and null is returned.
                    new SqlDataExceptionHandlerPlantedGrape().Analyze(sqlEx, businessResult);
                    return null;
                }
            }

            return lookupTrellisingKindCollection;
        }

        /// <summary>
        /// Copies planted grapes: each tuple pairs a source id with the destination id to create,
        /// and plotChange maps each source plot to the destination plot. Map objects, rows,
        /// Cuaderno rows and grass-cover links are copied in that order within one session.
        /// </summary>
        public void Duplicate(List<Tuple<Guid, Guid>> ids, Func<Guid, Guid> plotChange)
        {
            var qb = new PlantedGrapeQueryBuilder();

            // Only the three columns needed to plan the copy are read. The values of the other
            // columns are copied later in SQL.
            qb.Fields.Add("PV.PlantedGrape.Id", "PV.PlantedGrape.MapObjectId", "PV.PlantedGrape.PlotId");
            // The query is restricted to the source ids only; no PlantedGrapeFilterHelper is
            // applied.
            qb.Ids = ids.Select(item => item.Item1).ToList();
            qb.Build();

            // ToDictionary throws if the same source id appears twice in ids.
            Dictionary<Guid, Guid> idsDic = ids.ToDictionary(item => item.Item1, item => item.Item2);

            var duplicateds = new List<Duplicated>();

            using (DataAccessSession<SqlDataExceptionHandlerPlantedGrape> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(this.Connect, this.Br))
            {
                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(dataAccessCommand.Parameters);
                    using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            var dup = new Duplicated();
                            dup.SrcId = dataAccessReaderResult.GetValue<Guid>("Id");
                            dup.SrcMapObjectId = dataAccessReaderResult.GetValue<Guid>("MapObjectId", Guid.Empty);
                            dup.SrcPlotId = dataAccessReaderResult.GetValue<Guid>("PlotId");
                            // The lookup always succeeds, since the query only returns ids taken
                            // from this dictionary's keys.
                            dup.DstId = idsDic[dup.SrcId];
                            // A new map-object id is created only when the source has a geometry.
                            // Otherwise the copy stays without one.
                            dup.DstMapObjectId = dup.SrcMapObjectId != Guid.Empty  ? Guid.NewGuid() : Guid.Empty;
                            // plotChange is called once per source row read.
                            dup.DstPlotId = plotChange(dup.SrcPlotId);

                            duplicateds.Add(dup);
                        }
                    }

                    // When no source row is found, nothing is written and the session is not
                    // completed.
                    if (duplicateds.Count == 0)
                    {
                        return;
                    }

                    // Only pairs with a geometry are passed, each as (source map object,
                    // destination map object).
                    new MapObjectDalService().Duplicate(
                        duplicateds.Where(item => item.SrcMapObjectId != Guid.Empty)
                            .Select(item => Tuple.Create(item.SrcMapObjectId, item.DstMapObjectId))
                            .ToList(),
                        null,
                        null,
                        dataAccessSession.Connection as Data.Connect,
                        Br);

                    // The temp table holds the source-to-destination mapping, so that the copies
                    // below run as set-based INSERT…SELECT statements.
                    using (TempTable tempTable = new TempTable(dataAccessSession.Connection, "#PlantedGrapeIds", @"
    SrcId uniqueidentifier, 
    DstId uniqueidentifier,
    DstMapObjectId uniqueidentifier,
    DstPlotId uniqueidentifier,
"))
                    {
                        using (DataAccessCommand dataAccessCommand3 = dataAccessSession.CreateSqlCommand(@"INSERT INTO #PlantedGrapeIds (SrcId, DstId, DstMapObjectId, DstPlotId) VALUES (@SrcId, @DstId, @DstMapObjectId, @DstPlotId)"))
                        {
                            // The four parameters are created once, and their values are rewritten
                            // per row by position: 0 SrcId, 1 DstId, 2 DstMapObjectId, 3
                            // DstPlotId. The order of these Add calls must match those indexes.
                            dataAccessCommand3.Parameters.Add(SqlQueryService.CreateGuidParameter("@SrcId", Guid.Empty));
                            dataAccessCommand3.Parameters.Add(SqlQueryService.CreateGuidParameter("@DstId", Guid.Empty));
                            dataAccessCommand3.Parameters.Add(SqlQueryService.CreateGuidParameter("@DstMapObjectId", Guid.Empty));
                            dataAccessCommand3.Parameters.Add(SqlQueryService.CreateGuidParameter("@DstPlotId", Guid.Empty));

                            foreach(Duplicated duplicated in duplicateds)
                            {
                                dataAccessCommand3.Parameters[0].Value = duplicated.SrcId;
                                dataAccessCommand3.Parameters[1].Value = duplicated.DstId;
                                if (duplicated.DstMapObjectId == Guid.Empty)
                                {
                                    // A copy without a geometry gets NULL, matching how Add stores
                                    // Guid.Empty.
                                    dataAccessCommand3.Parameters[2].Value = DBNull.Value;
                                }
                                else
                                {
                                    dataAccessCommand3.Parameters[2].Value = duplicated.DstMapObjectId;
                                }
                                dataAccessCommand3.Parameters[3].Value = duplicated.DstPlotId;
                                dataAccessCommand3.ExecuteNonQuery();
                            }
                        }
                        // Copies every column from the source row except Id, MapObjectId and
                        // PlotId, which come from the temp table. DomainId is copied from the
                        // source, and only rows of the current domain are copied.
                        using (DataAccessCommand dataAccessCommand2 = dataAccessSession.CreateSqlCommand(@"
INSERT INTO PV.PlantedGrape (
    Id, ClaimId, MapObjectId, CutKindId, RootstockId,
    NamingId, TrellisingKindId, PlotId, DomainId, Surface,
    SowingDate, SnatchingDate, Comment, Density, RealVineFeetNumber,
    DeadVineFeetNumber, SpaceBetweenFeet, GapBetweenRows, GrassingKindId, GrassingGapBetweenRows,
    FrostProtectionKindId, HailProtectionKindId, ManagementKind, Clone, PFI, SexualConfusion, SituationId, OvergraftingDate, FirstSheetDate)
SELECT 
    #PlantedGrapeIds.DstId,
    PV.PlantedGrape.ClaimId,
    #PlantedGrapeIds.DstMapObjectId,
    PV.PlantedGrape.CutKindId,
    PV.PlantedGrape.RootstockId,
    PV.PlantedGrape.NamingId,
    PV.PlantedGrape.TrellisingKindId,
    #PlantedGrapeIds.DstPlotId,
    PV.PlantedGrape.DomainId,
    PV.PlantedGrape.Surface,
    PV.PlantedGrape.SowingDate,
    PV.PlantedGrape.SnatchingDate,
    PV.PlantedGrape.Comment,
    PV.PlantedGrape.Density,
    PV.PlantedGrape.RealVineFeetNumber,
    PV.PlantedGrape.DeadVineFeetNumber,
    PV.PlantedGrape.SpaceBetweenFeet,
    PV.PlantedGrape.GapBetweenRows,
    PV.PlantedGrape.GrassingKindId,
    PV.PlantedGrape.GrassingGapBetweenRows,
    PV.PlantedGrape.FrostProtectionKindId,
    PV.PlantedGrape.HailProtectionKindId,
    PV.PlantedGrape.ManagementKind,
    PV.PlantedGrape.Clone,
    PV.PlantedGrape.PFI,
    PV.PlantedGrape.SexualConfusion,
    PV.PlantedGrape.SituationId,
    PV.PlantedGrape.OvergraftingDate,
    PV.PlantedGrape.FirstSheetDate
FROM PV.PlantedGrape
    INNER JOIN #PlantedGrapeIds ON PV.PlantedGrape.Id = #PlantedGrapeIds.SrcId
WHERE PV.PlantedGrape.DomainId = @DomainId;
"))
                        {
                            dataAccessCommand2.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            dataAccessCommand2.ExecuteNonQuery();
                        }
                        // Copies the Cuaderno row of each source, with DstId as the new
                        // PlantedGrapeId. This runs after the PlantedGrape rows exist.
                        using (DataAccessCommand dataAccessCommand3 = dataAccessSession.CreateSqlCommand(@"
                        INSERT INTO PV.CuadernoPlantedGrape (PlantedGrapeId, DomainId, CoverageWidth, FreeProjectionWidth, CoveredDate, InertCoveredDate)
                        SELECT #PlantedGrapeIds.DstId, CPG.DomainId, CPG.CoverageWidth, CPG.FreeProjectionWidth, CPG.CoveredDate, CPG.InertCoveredDate
                        FROM PV.CuadernoPlantedGrape CPG
                        INNER JOIN #PlantedGrapeIds ON CPG.PlantedGrapeId = #PlantedGrapeIds.SrcId
                        WHERE CPG.DomainId = @DomainId;"))
                        {
                            dataAccessCommand3.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            dataAccessCommand3.ExecuteNonQuery();
                        }
                        // Copies the grass-cover links joined on the source id, with DstId as
                        // CuadernoPlantedGrapeId — the same id used as PlantedGrapeId in the
                        // Cuaderno copy above.
                        using (DataAccessCommand dataAccessCommand4 = dataAccessSession.CreateSqlCommand(@"
                        INSERT INTO PV.CuadernoPlantedGrape_GrassCoverActivity (CuadernoPlantedGrapeId, GrassCoverActivityId, DomainId)
                        SELECT #PlantedGrapeIds.DstId, CPG.GrassCoverActivityId, CPG.DomainId
                        FROM PV.CuadernoPlantedGrape_GrassCoverActivity CPG
                        INNER JOIN #PlantedGrapeIds ON CPG.CuadernoPlantedGrapeId = #PlantedGrapeIds.SrcId
                        WHERE CPG.DomainId = @DomainId;"))
                        {
                            dataAccessCommand4.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            dataAccessCommand4.ExecuteNonQuery();
                        }
                    }
                }
                // Marque la tentative de transaction comme valide
                if (Br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>
        /// Chargement des types de semi-enherbement
        /// </summary>
        /// <returns></returns>
        public static BusinessResult<LookupGrassingKindCollection> LoadGrassingKinds()
        {
            LookupGrassingKindCollection lookupGrassingKindCollection;
            // Value stays unset unless the read completes.
            var result = new BusinessResult<LookupGrassingKindCollection>();

            using (Data.Connect connect = new Data.Connect())
            {
                connect.Open();

                // Kinds are restricted to the Lanlavik domain. The inner join keeps only kinds
                // that have an aspect row in the current domain, and results are sorted by the
                // resource-based Name.
                string COMMANDSELECT = @"
SELECT PV_System.GrassingKind.Id as Id, " + SqlQueryService.GetResourceString("PV_System.GrassingKind.NameResourceId", "Name") + @",
    PV.GrassingKind_Aspect.AspectId
FROM PV_System.GrassingKind 
INNER JOIN PV.GrassingKind_Aspect ON PV.GrassingKind_Aspect.GrassingKindId = PV_System.GrassingKind.Id
    AND PV.GrassingKind_Aspect.DomainId = @DomainId
WHERE PV_System.GrassingKind.DomainId = @LanlavikDomainId
ORDER BY Name;";

                try
                {
                    using (SqlCommand sqlCommand = connect.CreateSqlCommand(COMMANDSELECT))
                    {
                        // The current domain filters the aspect rows, and the Lanlavik domain
                        // filters the kinds themselves.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                        {
                            lookupGrassingKindCollection = new LookupGrassingKindCollection();
                            while (dataReader.Read())
                            {
                                var lookup = new LookupGrassingKind
                                {
                                    Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id"),
                                    Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name"),
                                    Aspect = new Lanlavik.PV.Common.Map.Representation.Aspect { Id = SqlQueryService.GetGuidFromDataReader(dataReader, "AspectId") },
                                };

                                lookupGrassingKindCollection.Add(lookup);
                            }
                        }
                    }
                }
                catch (SqlException sqlEx)
                {
                    // On a SQL error, the result is returned with its messages and no Value.
                    new SqlDataExceptionHandlerPlantedGrape().Analyze(sqlEx, result);
                    return result;
                }
            }

            // Value is set only after every row has been read.
            result.Value = lookupGrassingKindCollection;

            return result;
        }

        #endregion
        #region private class

        /// <summary>
        /// Holds the plan for one copied row in Duplicate: the source ids read from the database,
        /// plus the destination ids from the caller's tuple, a new map-object id and plotChange.
        /// </summary>
        private class Duplicated
        {
            public Guid SrcId { get; set; }
            public Guid DstId { get; set; }
            public Guid SrcMapObjectId { get; set; }
            public Guid DstMapObjectId { get; set; }
            public Guid SrcPlotId { get; set; }
            public Guid DstPlotId { get; set; }
        }

        #endregion
    }
}
