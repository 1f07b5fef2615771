/*
 * Loads, inserts, updates and deletes sheet business kinds in PV.SheetBusinessKind, together with
 * their linked object business kinds, their legend-variable link rows and, on delete, the sheets
 * that use them. Each public method checks the filter, opens a DataAccessSession on the given
 * connection and passes that connection to the private helpers. Each helper opens its own session
 * over the same connection. Each method calls Complete only while its BusinessResult is still
 * successful. The filter's InfoLevel flags decide which SQL columns are read or written. The flags
 * also decide whether object kinds are handled. SyncNew mode skips the relation work and tracks a
 * threshold id for incremental loads.
 */
namespace Lanlavik.PV.Core.Map.Config.SheetBusinessKind
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.IC.Core;
    using Lanlavik.IC.Core.Geometries;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Map.Config.Sheet;
    using Lanlavik.PV.Common.Map.Representation;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Common.Threshold;
    using Lanlavik.PV.Core.Map.Config.Sheet;
    using Lanlavik.PV.Core.Map.Representation;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.Rights;
    using SheetBusinessKindInfoLevel = Lanlavik.PV.Common.Map.Config.Sheet.SheetBusinessKindInfoLevels;

    /// <summary>
    /// Service d'accès aux donnés: SheetBusinessKind
    /// </summary>
    public static class SheetBusinessKindDalService
    {
        #region Properties

        /// <summary>
        /// Concept de synchro des racines principale
        /// </summary>
        public static SyncConcept SyncConcept
        {
            // Sync concept handed to SyncSqlQueryService.UseContextInQuery for every write to the
            // PV.SheetBusinessKind table itself. The link tables written by the helpers do not get
            // it.
            get { return SyncConcept.SheetBusinessKind; }
        }

        #endregion Properties

        #region Public static methods
#pragma warning disable S1541
        /// <summary>
        /// Chargement des types de représentation de carte
        /// </summary>
        /// <param name="filter">Filtre</param>
        /// <param name="loadingLevel">Niveau de chargement</param>
        /// <param name="idsToLoad">liste des ids à charger</param>
        /// <param name="connect">La connexion</param>
        /// <returns>Un résultat de récupération de données de projet</returns>
        public static BusinessResult<SheetBusinessKindCollection> LoadSheetBusinessKinds(SheetBusinessKindFilter filter, LoadingLevel loadingLevel, List<Guid> idsToLoad = null, ConnectBase connect = null)
        {
            // A ById load needs a non-null id list, checked before anything else. Other loading
            // levels accept null and load every row the domain and kind filters allow.
            if (loadingLevel == LoadingLevel.ById)
            {
                ParameterHelper.CheckNullParameter(idsToLoad, "idsToLoad");
            }

            // Check parameters
            ParameterHelper.CheckNullParameter(filter, "filter");
            // Receives whether the filter is in SyncNew mode. The add, update and delete methods
            // repeat this same check.
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.SyncNew);

            BusinessResult<SheetBusinessKindCollection> result = new BusinessResult<SheetBusinessKindCollection>();
            SheetBusinessKind sheetBusinessKind;

            // Read once, before the session opens. A Delete action makes the reader fill only Id
            // and skip the rights check, so every matching row is returned as a bare id.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            // The same result object is handed to the session and later returned. Everything
            // merged into it decides whether Complete runs at the end.
            using (DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>> session = new DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>>(connect, result))
            {
                // Création de la requête
                var query = GetLoadSheetBusinessKindQuery(filter, loadingLevel, idsToLoad);

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // The query keeps rows whose DomainId is either the current domain or the
                    // shared Lanlavik domain. The CASE expression in the query also uses @DomainId
                    // to compute IsUser.
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

                    // The kind ids in this list are left out of every load, through the NOT IN
                    // subquery against this table-valued parameter.
                    command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ExcludedSheetBusinessKindKindIds", new List<int> { 3, 9, 8 }));

                    if (loadingLevel == LoadingLevel.ById && idsToLoad != null)
                    {
                        // Matches the extra IN clause that GetLoadSheetBusinessKindQuery appends
                        // under the same ById and non-null condition. The two conditions must stay
                        // identical, or the SQL refers to a parameter that was never added.
                        command.Parameters.Add(SqlQueryService.CreateTableParameter("@SheetBusinessKindIds", idsToLoad));
                    }

                    // Get functions for current user
                    FunctionManager functionManager = ComputeRightDalService.GetFunctions(session.Connection as Connect, result);

                    // Paramètre pour gérer le threshold
                    BusinessResult<int> threshold = new BusinessResult<int>()
                    {
                        Value = 0
                    };
                    // Without RespectThreshold the threshold stays at 0. With it, the stored
                    // threshold value is read through GetThreshold.
                    if (filter.RespectThreshold)
                    {
                        threshold = GetThreshold(session.Connection as Connect);
                    }

                    // This id is passed both to CompleteQuery and, in SyncNew mode, to
                    // SaveLastEntityId after the read. Changing how it is obtained affects both
                    // places.
                    int lastSheetBusinessKindId = threshold.Value;

                    // Receives the command, the table name, the key column and the threshold id.
                    // The query text still carries its @SELECT, @FROM, @WHERE and @ORDER BY
                    // markers when it reaches this call.
                    SqlQueryService.CompleteQuery(command, "PV.SheetBusinessKind", "Id", lastSheetBusinessKindId);

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        // On initialise les valeurs du résultat
                        result.Value = new SheetBusinessKindCollection();
                        int? functionnalRightId;
                        while (dataReader.Read())
                        {
                            // Rights apply only when the filter asks for them and the sync action
                            // is not Delete. Otherwise the id is forced to 0, and 0 means no right
                            // is required. The test below is A || (B && C), because && binds
                            // tighter. A row is kept if its right id is 0, or if the user's
                            // FunctionManager has a function with that id as a string and a
                            // RightType of at least ReadWrite. For example, right id 42 with a
                            // Read-only function is skipped.
                            if (filter.ApplyRights && syncAction != SyncAction.Delete)
                            {
                                // The query always selects FunctionnalRightId from the joined kind
                                // table, so this read works at every info level.
                                functionnalRightId = dataReader.GetValue<int>("FunctionnalRightId", 0);
                            }
                            else
                            {
                                functionnalRightId = 0;
                            }

                            // Detect if the user can read the sheet
                            if (functionnalRightId == 0 || functionManager.GetFunction(functionnalRightId.ToString()) != null && functionManager.GetFunction(functionnalRightId.ToString()).RightType >= ManifestRightType.ReadWrite)
                            {
                                // A fresh object per kept row. Rows refused by the rights check
                                // never create one.
                                sheetBusinessKind = new SheetBusinessKind();
                                sheetBusinessKind.Id = dataReader.GetGuidValue("Id");

                                // A Delete sync action stops here with only Id set. That is enough
                                // for the caller to know which ids to remove.
                                if (syncAction != SyncAction.Delete)
                                {
                                    // Fill the rest of the properties
                                    if ((filter.SheetBusinessKindInfoLevel &
                                        SheetBusinessKindInfoLevel.GeneralInfos) == SheetBusinessKindInfoLevel.GeneralInfos)
                                    {
                                        // The stored Name wins when it is non-empty. Otherwise the
                                        // localized name, exposed by GetResourceString as the
                                        // SheetBusinessKindName column, is used.
                                        string sheetBusinessKindName = dataReader.GetStringValue("Name");
                                        if (string.IsNullOrEmpty(sheetBusinessKindName))
                                        {
                                            sheetBusinessKind.Name = dataReader.GetStringValue("SheetBusinessKindName");
                                        }
                                        else
                                        {
                                            sheetBusinessKind.Name = sheetBusinessKindName;
                                        }

                                        // The kind id is read as an int, turned into a string and
                                        // parsed back by EnumHelperPV. AddSheetBusinessKinds does
                                        // the reverse, using StringValueOf and Convert.ToInt32.
                                        sheetBusinessKind.SheetBusinessKindKind = EnumHelperPV.EnumValueOf<SheetBusinessKindKind>(dataReader.GetValue<int>("SheetBusinessKindKindId").ToString(CultureInfo.CurrentCulture));
                                        sheetBusinessKind.DomainId = dataReader.GetValue<int>("DomainId");
                                        // The flag columns are read as short and stored as short
                                        // rather than bool. The insert and update methods cast
                                        // them back to int for their parameters.
                                        sheetBusinessKind.IsMultiple = dataReader.GetValue<short>("IsMultiple");
                                        sheetBusinessKind.MinScale = dataReader.GetValue<int>("MinScale");
                                        sheetBusinessKind.MaxScale = dataReader.GetValue<int>("MaxScale");
                                        sheetBusinessKind.IsVirtualSheet = dataReader.GetValue<short>("IsVirtualSheet");
                                        sheetBusinessKind.IsZoomable = dataReader.GetValue<short>("IsZoomable");
                                        sheetBusinessKind.IsNameable = dataReader.GetValue<short>("IsNameable");
                                        sheetBusinessKind.IsSecondaryObject = dataReader.GetValue<short>("IsSecondaryObject");
                                        // The int column is cast straight to the SideBarTabs enum.
                                        // A combined value is kept as it is, without any check.
                                        sheetBusinessKind.AvailableSideBarTabs = (SideBarTabs)dataReader.GetValue<int>("AvailableSideBarTabs");
                                        sheetBusinessKind.SheetBusinessKindType = EnumHelperPV.EnumValueOf<SheetBusinessKindType>(dataReader.GetValue<string>("Type", null));
                                        sheetBusinessKind.Icon = dataReader.GetValue<string>("Icon", null);
                                        // The default of 0 is used when the column is null.
                                        sheetBusinessKind.CanAddObjectBusinessKind = dataReader.GetValue<short>("CanAddObjectBusinessKind", 0);
                                        // The query computes IsUser as an int: 1 when the row
                                        // belongs to the current domain, 0 when it belongs to the
                                        // shared Lanlavik domain. It is narrowed to short here.
                                        sheetBusinessKind.IsUser = (short)dataReader.GetValue<int>("IsUser");
                                        // Never null at this point, because both branches above
                                        // assign an int.
                                        sheetBusinessKind.FunctionnalRightId = functionnalRightId.Value;
                                        // These three right ids stay null when their column is
                                        // null. They are read only, and play no part in the
                                        // visibility check.
                                        sheetBusinessKind.DomainRightId = dataReader.GetValue<int?>("DomainRightId", null);
                                        sheetBusinessKind.FarmGroupRightId = dataReader.GetValue<int?>("FarmGroupRightId", null);
                                        sheetBusinessKind.FarmRightId = dataReader.GetValue<int?>("FarmRightId", null);
                                    }
                                }

                                // ON remplit l'objet à partir du reader
                                if (result.IsSuccess)
                                {
                                    // Check if the sheet is not duplicated
                                    if (!result.Value.Select(item => item.Id).Contains(sheetBusinessKind.Id))
                                    {
                                        // The row is added only when the result is still
                                        // successful and its Id is not already in the collection.
                                        // The check is a linear scan, so each duplicate id read is
                                        // dropped after the first.
                                        result.Value.Add(sheetBusinessKind);
                                    }
                                }
                            }
                        }

                        // Saving the last sheetBusinessKind id
                        if (filter.FilterInfoLevels == FilterInfoLevels.SyncNew)
                        {
                            // Runs after the read loop, with the selector for Id and the threshold
                            // that was used for this load.
                            result.Value.SaveLastEntityId(item => item.Id, lastSheetBusinessKindId);
                        }
                    }

                    // On charge les ObjectBusinessKinds qui sont liés
                    if (filter.FilterInfoLevels != FilterInfoLevels.SyncNew && (filter.SheetBusinessKindInfoLevel & SheetBusinessKindInfoLevel.Relations) == SheetBusinessKindInfoLevel.Relations)
                    {
                        // Relations are skipped in SyncNew mode. Otherwise each loaded kind costs
                        // one extra query, because LoadObjectBusinessKinds is called with a
                        // single-id list. Ten sheet kinds mean ten separate reads.
                        foreach (SheetBusinessKind item in result.Value)
                        {
                            BusinessResult<ObjectBusinessKindCollection> objectBusinessKindsResult = LoadObjectBusinessKinds(new List<Guid> { item.Id }, session.Connection as Connect);
                            item.ObjectBusinessKinds = objectBusinessKindsResult.Value;
                            // Failures from any object-kind load are merged in, so they can stop
                            // Complete and mark the whole load as failed. The kinds already loaded
                            // stay in the value.
                            result.Merge(objectBusinessKindsResult);
                        }
                    }
                }

                // we manage the connexion
                if (result.IsSuccess)
                {
                    // Called only when every step, including the rights lookup and relation loads,
                    // left the result successful. Otherwise the session is disposed without
                    // Complete.
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Créé la requête de chargement des SheetBusinessKind
        /// </summary>
        /// <param name="filter">Filtre</param>
        /// <param name="loadingLevel">Niveau de chargement</param>
        /// <param name="idsToLoad">liste des ids à charger</param>
        /// <returns>La requête de chargement</returns>
        private static string GetLoadSheetBusinessKindQuery(SheetBusinessKindFilter filter, LoadingLevel loadingLevel, List<Guid> idsToLoad)
        {
            // The id and the four right columns from the joined kind table are always selected.
            // The reader relies on FunctionnalRightId being present at every level.
            var query =
                            @"@SELECT 
                                PV.SheetBusinessKind.Id,
                                PV_System.SheetBusinessKindKind.FunctionnalRightId,
                                PV_System.SheetBusinessKindKind.DomainRightId,
                                PV_System.SheetBusinessKindKind.FarmGroupRightId,
                                PV_System.SheetBusinessKindKind.FarmRightId";
            // This flag test must match the one in the reader loop. If the columns are dropped
            // here while the reader still asks for them, reading Name and the other fields fails.
            if ((filter.SheetBusinessKindInfoLevel & SheetBusinessKindInfoLevel.GeneralInfos) == SheetBusinessKindInfoLevel.GeneralInfos)
            {
                // IsUser is computed in SQL by comparing each row's DomainId with @DomainId, so
                // the reader gets it without knowing either domain id.
                query +=
                            @", 
                            PV.SheetBusinessKind.Name,
                            " + SqlQueryService.GetResourceString("PV.SheetBusinessKind.ResourceNameId", "SheetBusinessKindName") + @",
                            PV.SheetBusinessKind.SheetBusinessKindKindId,
                            PV.SheetBusinessKind.DomainId,
                            PV.SheetBusinessKind.IsMultiple,
                            PV.SheetBusinessKind.MinScale,
                            PV.SheetBusinessKind.MaxScale,
                            PV.SheetBusinessKind.IsVirtualSheet,
                            PV.SheetBusinessKind.IsZoomable,
                            PV.SheetBusinessKind.IsNameable,
                            PV.SheetBusinessKind.IsSecondaryObject,
                            PV.SheetBusinessKind.AvailableSideBarTabs,
                            PV.SheetBusinessKind.Type,
                            PV.SheetBusinessKind.Icon,
                            PV.SheetBusinessKind.CanAddObjectBusinessKind,
                            CASE PV.SheetBusinessKind.DomainId WHEN @DomainId THEN 1 ELSE 0 END as IsUser";
            }

            // The inner join drops any sheet business kind whose kind id has no row in
            // PV_System.SheetBusinessKindKind.
            query +=
                        @" @FROM PV.SheetBusinessKind
                            INNER JOIN PV_System.SheetBusinessKindKind ON PV_System.SheetBusinessKindKind.Id = PV.SheetBusinessKind.SheetBusinessKindKindId
                            @WHERE PV.SheetBusinessKind.DomainId IN (@DomainId, @LanlavikDomainId)
                            AND PV.SheetBusinessKind.SheetBusinessKindKindId NOT IN (SELECT Id FROM @ExcludedSheetBusinessKindKindIds)";

            // Same condition as the parameter setup in LoadSheetBusinessKinds. It must stay in
            // sync with that code.
            if (loadingLevel == LoadingLevel.ById && idsToLoad != null)
            {
                query += " AND PV.SheetBusinessKind.Id IN (SELECT Id FROM @SheetBusinessKindIds)";
            }

            // Rows are sorted by kind id, then name, only when Name is selected and the load is
            // not SyncNew. SyncNew reads come back in whatever order the database returns.
            if ((filter.SheetBusinessKindInfoLevel & SheetBusinessKindInfoLevel.GeneralInfos) == SheetBusinessKindInfoLevel.GeneralInfos && filter.FilterInfoLevels != FilterInfoLevels.SyncNew)
            {
                query += " @ORDER BY PV.SheetBusinessKind.SheetBusinessKindKindId, PV.SheetBusinessKind.Name;";
            }

            // The string still holds @-prefixed SQL keywords. LoadSheetBusinessKinds passes it
            // through CompleteQuery before executing it.
            return query;
        }

        /// <summary>
        /// Fonciton permettant de charger le threshold déjà utilisé pour load le dernier objet SheetBusinessKind
        /// </summary>
        /// <param name="connect">Objet connect</param>
        /// <returns>Le Threshold déjà utilisé.</returns>
        private static BusinessResult<int> GetThreshold(Connect connect)
        {
            BusinessResult<int> result = new BusinessResult<int>();

            int threshold = 00000;

            BusinessResult res = new BusinessResult();
            // Reads the stored threshold under ThresholdConcept.LegendBusinessKind. Problems are
            // reported into the local res and merged below, so the caller sees them.
            threshold = ThresholdService.GetThresholdValue(ThresholdConcept.LegendBusinessKind, connect, res);
            result.Merge(res);
            // The value is set even when res reports a problem. The caller then uses it as the
            // starting id.
            result.Value = threshold;

            return result;
        }

        /// <summary>
        /// Chargement des ObjectBusinessKinds
        /// </summary>
        /// <param name="sheetBusinessKindIds">Liste des Ids de SheetBusinessKind</param>
        /// <param name="connect">La connect</param>
        /// <returns>Un résultat de récupération de données de projet</returns>
        private static BusinessResult<ObjectBusinessKindCollection> LoadObjectBusinessKinds(List<Guid> sheetBusinessKindIds, Connect connect)
        {
            // Accepts several ids, though LoadSheetBusinessKinds passes one at a time.
            // DeleteObjectBusinessKinds passes the whole set.
            ParameterHelper.CheckNullParameter(sheetBusinessKindIds, "sheetBusinessKindIds");

            BusinessResult<ObjectBusinessKindCollection> result = new BusinessResult<ObjectBusinessKindCollection>();
            ObjectBusinessKindCollection objectBusinessKinds = null;
            // Gathers one aspect id per object kind read, Guid.Empty included, for the single
            // LoadAspects call below.
            List<Guid> aspectIds = new List<Guid>();
            ObjectBusinessKind objectBusinessKind;

            using (DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>> session = new DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>>(connect, result))
            {
                // Only object kinds in the current domain are returned, matched through the link
                // table on both the kind id and the domain. Rows are ordered by the link's
                // DisplayOrder. With several sheet ids, an object kind linked to more than one of
                // them comes back once per link.
                var query = @"SELECT 
                            PV.ObjectBusinessKind.Id,
                            PV.ObjectBusinessKind.Name,
                            " + SqlQueryService.GetResourceString("PV.ObjectBusinessKind.ResourceId", "ObjectBusinessKindName", true) + @",
                            PV.ObjectBusinessKind.MapObjectKindId,
                            PV.ObjectBusinessKind.ObjectKindId,
                            PV.ObjectBusinessKind.OpenModalAfterCreated,
                            PV.ObjectBusinessKind.Visible,
                            PV.ObjectBusinessKind.IsSystem,
                            PV.ObjectBusinessKind.IsDefault,
                            PV.ObjectBusinessKind.AspectId,
                            PV.ObjectBusinessKind.Icon,
                            PV.ObjectBusinessKind.AssociatedExclusionCauseId,
                            PV.ObjectBusKind_SheetBusKind.DisplayOrder

                        FROM PV.ObjectBusinessKind
                        INNER JOIN PV.ObjectBusKind_SheetBusKind ON (PV.ObjectBusKind_SheetBusKind.ObjectBusinessKindId = PV.ObjectBusinessKind.Id AND PV.ObjectBusKind_SheetBusKind.DomainId = PV.ObjectBusinessKind.DomainId)
                        WHERE PV.ObjectBusinessKind.DomainId = @DomainId
                        AND PV.ObjectBusKind_SheetBusKind.SheetBusinessKindId IN (SELECT Id FROM @SheetBusinessKindIds)
                        ORDER BY PV.ObjectBusKind_SheetBusKind.DisplayOrder";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // Passes the list of sheet ids as a table-valued parameter, read by the IN
                    // subquery.
                    command.Parameters.Add(SqlQueryService.CreateTableParameter("@SheetBusinessKindIds", sheetBusinessKindIds));

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        // Created before reading, so a query with no matching rows yields an empty
                        // collection rather than null.
                        objectBusinessKinds = new ObjectBusinessKindCollection();
                        while (dataReader.Read())
                        {
                            // ON remplit l'objet à partir du reader
                            objectBusinessKind = new ObjectBusinessKind();
                            objectBusinessKind.Id = dataReader.GetGuidValue("Id");
                            string objectBusinessKindName = dataReader.GetStringValue("Name");
                            if (string.IsNullOrEmpty(objectBusinessKindName))
                            {
                                objectBusinessKind.Name = dataReader.GetStringValue("ObjectBusinessKindName");
                            }
                            else
                            {
                                objectBusinessKind.Name = objectBusinessKindName;
                            }

                            // MapObjectKindId and ObjectKindId are cast directly to their enums,
                            // with no range check.
                            objectBusinessKind.GeometryType = (GeometryType)dataReader.GetValue<int>("MapObjectKindId");
                            objectBusinessKind.ObjectKind = (ObjectKind)dataReader.GetValue<int>("ObjectKindId");
                            // Short flags equal to 1 become true, and any other value, 2 included,
                            // becomes false. IsSystem below is kept as a raw short instead.
                            objectBusinessKind.OpenModalAfterCreated = dataReader.GetValue<short>("OpenModalAfterCreated") == 1;
                            objectBusinessKind.DisplayOrder = dataReader.GetValue<int>("DisplayOrder");
                            objectBusinessKind.Visible = dataReader.GetValue<short>("Visible") == 1;
                            objectBusinessKind.IsDefault = dataReader.GetValue<short>("IsDefault") == 1;
                            objectBusinessKind.IsSystem = dataReader.GetValue<short>("IsSystem");
                            objectBusinessKind.Icon = dataReader.GetStringValue("Icon");
                            // Null in the database stays null here, through the helper instead of
                            // GetGuidValue.
                            objectBusinessKind.AssociatedExclusionCauseId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "AssociatedExclusionCauseId");

                            // A placeholder Aspect holding only the id. It is replaced by the
                            // loaded Aspect, or set to null, once the aspects are fetched.
                            objectBusinessKind.Aspect = new Aspect();
                            // A null AspectId becomes Guid.Empty, which the linking loop later
                            // treats as having no aspect.
                            objectBusinessKind.Aspect.Id = dataReader.GetValue<Guid>("AspectId", Guid.Empty);

                            // On ajoute l'id de l'aspect.
                            aspectIds.Add(objectBusinessKind.Aspect.Id);

                            // On ajoute l'objet businessKind à la liste
                            objectBusinessKinds.Add(objectBusinessKind);
                        }
                    }

                    // On récupère les aspects liés
                    if (objectBusinessKinds.IsNotNullOrEmpty())
                    {
                        // A single LoadAspects call covers every object kind read, and it reports
                        // into this method's result.
                        AspectDalService aspectDalService = new AspectDalService();
                        AspectCollection aspects = aspectDalService.LoadAspects(connect, aspectIds, result);

                        // Si on a pas de violation on peut lier les ObjectBusinessKind aux Aspect
                        if (!result.HasViolations())
                        {
                            // Runs only when LoadAspects added no violations. With violations,
                            // each object kind keeps its placeholder aspect that holds only an id.
                            foreach (var currentObjectBusinessKind in objectBusinessKinds)
                            {
                                if (!currentObjectBusinessKind.Aspect.Id.IsNullOrEmpty())
                                {
                                    // Every non-empty aspect id must appear in the loaded aspects,
                                    // because First throws InvalidOperationException when nothing
                                    // matches.
                                    currentObjectBusinessKind.Aspect = aspects.First(item => item.Id == currentObjectBusinessKind.Aspect.Id);
                                }
                                else
                                {
                                    // An object kind with no aspect id ends up with a null Aspect
                                    // instead of the placeholder.
                                    currentObjectBusinessKind.Aspect = null;
                                }
                            }
                        }
                    }
                }

                // we manage the connexion
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Assigned after the session is disposed, so callers get the collection whether or not
            // Complete ran.
            result.Value = objectBusinessKinds;

            return result;
        }

        /// <summary>
        /// Add the provided SheetBusinessKinds in the DB.
        /// </summary>
        /// <param name="filter">L'objet filtre pour les opérations.</param>
        /// <param name="sheetBusinessKinds">The sheetBusinessKinds to add</param>
        /// <param name="addObjectBusinessKinds">Determine if the ObjectBusinessKind should be added</param>
        /// <param name="connect">The connect to use</param>
        /// <returns>The BusinessResult</returns>
        public static BusinessResult AddSheetBusinessKinds(FilterBase filter, SheetBusinessKindCollection sheetBusinessKinds, bool addObjectBusinessKinds = false, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(sheetBusinessKinds, "SheetBusinessKinds");
            ParameterHelper.CheckNullParameter(filter, "filter");
            // Same SyncNew parameter check as in the load.
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.SyncNew);

            var queryInsert =
                                @"  INSERT INTO PV.SheetBusinessKind (
                                                    Id,
                                                    DomainId,
                                                    SheetBusinessKindKindId,
                                                    ConceptId,
                                                    IsMultiple,
                                                    MinScale,
                                                    MaxScale,
                                                    Name,
                                                    IsVirtualSheet,
                                                    IsZoomable,
                                                    IsNameable,
                                                    IsSecondaryObject,
                                                    AvailableSideBarTabs,
                                                    CanAddObjectBusinessKind,
                                                    Type,
                                                    Icon
                                                ) 
                                                VALUES (
                                                    @Id,
                                                    @DomainId,
                                                    @SheetBusinessKindKindId,
                                                    @ConceptId,
                                                    @IsMultiple,
                                                    @MinScale,
                                                    @MaxScale,
                                                    @Name,
                                                    @IsVirtualSheet,
                                                    @IsZoomable,
                                                    @IsNameable,
                                                    @IsSecondaryObject,
                                                    @AvailableSideBarTabs,
                                                    @CanAddObjectBusinessKind,
                                                    @Type,
                                                    @Icon
                                                );";

            BusinessResult result = new BusinessResult();
            // One instance serves every sheet kind in the loop, and it writes into the same
            // result.
            ObjectBusinessKindDalService objectBusinessKindDalService = new ObjectBusinessKindDalService();

            using (DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>> connection = new DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>>(connect, result))
            {
                foreach (SheetBusinessKind sheetBusinessKind in sheetBusinessKinds)
                {
                    // Null entries in the collection are skipped without a violation.
                    if (sheetBusinessKind != null)
                    {
                        using (DataAccessCommand command = connection.CreateSqlCommand(queryInsert))
                        {
                            command.SetParam("@Id", sheetBusinessKind.Id);
                            // Every row is written under the current domain, whatever DomainId the
                            // object carries.
                            command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            // Inverse of the read in LoadSheetBusinessKinds. StringValueOf must
                            // yield a numeric string, or Convert.ToInt32 throws FormatException.
                            command.SetParam("@SheetBusinessKindKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(sheetBusinessKind.SheetBusinessKindKind), CultureInfo.InvariantCulture));
                            // ConceptId is the same for every inserted row, derived from
                            // Concept.LegendBusinessKind in the same string-to-int way.
                            command.SetParam("@ConceptId", Convert.ToInt32(EnumHelperPV.StringValueOf(Concept.LegendBusinessKind), CultureInfo.InvariantCulture));
                            command.SetParam("@IsMultiple", (int)sheetBusinessKind.IsMultiple);
                            command.SetParam("@MinScale", sheetBusinessKind.MinScale);
                            command.SetParam("@MaxScale", sheetBusinessKind.MaxScale);
                            command.SetParam("@Name", sheetBusinessKind.Name);
                            command.SetParam("@IsVirtualSheet", (int)sheetBusinessKind.IsVirtualSheet);
                            command.SetParam("@IsZoomable", (int)sheetBusinessKind.IsZoomable);
                            command.SetParam("@IsNameable", (int)sheetBusinessKind.IsNameable);
                            command.SetParam("@IsSecondaryObject", (int)sheetBusinessKind.IsSecondaryObject);
                            command.SetParam("@AvailableSideBarTabs", (int)sheetBusinessKind.AvailableSideBarTabs);
                            command.SetParam("@CanAddObjectBusinessKind", (int)sheetBusinessKind.CanAddObjectBusinessKind);
                            // The type is stored as the enum's string value.
                            // LoadSheetBusinessKinds reads it back with EnumValueOf.
                            command.SetParam("@Type", EnumHelperPV.StringValueOf(sheetBusinessKind.SheetBusinessKindType));
                            command.SetParam("@Icon", sheetBusinessKind.Icon);

                            // Applies the sync context to the insert, so the row is tied to the
                            // SheetBusinessKind sync concept.
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                            // Each row runs as its own statement inside the shared session. A
                            // failure partway through leaves Complete uncalled for the batch.
                            command.ExecuteNonQuery();
                        }

                        // We add the theme variable of the sheetBusinessKind
                        result.Merge(AddSheetBusinessKindThemeVariables(sheetBusinessKind.Id, connection.Connection as Connect));

                        // On ajoute les ObjectBusinessKind
                        if (filter.FilterInfoLevels != FilterInfoLevels.SyncNew && addObjectBusinessKinds)
                        {
                            // Runs only outside SyncNew when the caller asks for it. The service
                            // first receives the object kinds themselves, then the private helper
                            // below writes one link row per kind with its DisplayOrder.
                            objectBusinessKindDalService.AddObjectBusinessKinds(sheetBusinessKind.ObjectBusinessKinds, new ObjectBusinessKindFilter(), connection.Connection, result);
                            result.Merge(AddObjectBusinessKinds(sheetBusinessKind.Id, sheetBusinessKind.ObjectBusinessKinds, connection.Connection));
                        }
                    }
                }

                // we manage the connexion
                if (result.IsSuccess)
                {
                    // Runs after every row, theme link and object kind in the batch has been
                    // processed and the result is still successful.
                    connection.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Add a theme variable to the specified sheetBusinessKind
        /// </summary>
        /// <param name="sheetBusinessKindId">The sheetBusinessKind id</param>
        /// <param name="connect">The connect</param>
        /// <returns>the BusinessResult</returns>
        private static BusinessResult AddSheetBusinessKindThemeVariables(Guid sheetBusinessKindId, Connect connect)
        {
            ParameterHelper.CheckNullParameter(sheetBusinessKindId, "sheetBusinessKindId");

            var queryInsert =
                                @"  INSERT INTO PV.SheetBusinessKind_LegendVariable (
                                                    LegendVariableId,
                                                    DomainId,
                                                    SheetBusinessKindId,
                                                    DisplayOrder
                                                ) 
                                                VALUES (
                                                    @VariableId,
                                                    @DomainId,
                                                    @SheetBusinessKindId,
                                                    @DisplayOrder
                                                );";

            BusinessResult result = new BusinessResult();
            BusinessResult<Guid> variableId;
            Guid themeVariableId;

            // This method opens a session inside the session of AddSheetBusinessKinds, on the
            // connection passed in.
            using (DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>> connection = new DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>>(connect, result))
            {
                // we load the themeVariableId
                variableId = GetThemeVariableId(connection.Connection as Connect);
                // Guid.Empty when GetThemeVariableId finds no row. The insert then runs with that
                // value.
                themeVariableId = variableId.Value;

                // Merged after the value is taken, so a failed lookup still lets the insert run.
                // It does prevent Complete afterwards.
                result.Merge(variableId);

                using (DataAccessCommand command = connection.CreateSqlCommand(queryInsert))
                {
                    // The same theme variable id is linked to every sheet kind. This method looks
                    // it up again on each call.
                    command.SetParam("@VariableId", themeVariableId);
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@SheetBusinessKindId", sheetBusinessKindId);

                    // WARNING it depend on the ConceptId, even worse it may not be accurate when multi domain involved...
                    command.SetParam("@DisplayOrder", 99);

                    command.ExecuteNonQuery();
                }

                // we manage the connexion
                if (result.IsSuccess)
                {
                    connection.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Load the register theme variable for SheetBusinessKind
        /// </summary>
        /// <param name="connect">The connect to use</param>
        /// <returns>The theme variable id</returns>
        private static BusinessResult<Guid> GetThemeVariableId(Connect connect)
        {
            BusinessResult<Guid> result = new BusinessResult<Guid>();

            // Stays Guid.Empty when the query returns nothing.
            Guid themeVariableId = Guid.Empty;

            // Only legend variables in the shared Lanlavik domain whose variable has the
            // LegendBusinessKind concept qualify.
            var query =
                    @"SELECT PV.LegendVariable.VariableId
                        FROM PV.LegendVariable
                        INNER JOIN PV.Variable ON PV.Variable.Id = PV.LegendVariable.VariableId AND PV.Variable.ConceptId = @ConceptId
                        WHERE PV.LegendVariable.DomainId = @LanlavikDomainId
                        ";

            using (DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>> session = new DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    // Here the concept is cast straight to int, while AddSheetBusinessKinds goes
                    // through StringValueOf for the ConceptId column.
                    command.SetParam("@ConceptId", (int)Concept.LegendBusinessKind);
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        // Only the first row is read. With no ORDER BY, which row comes first when
                        // several match is up to the database.
                        if (dataReader.Read())
                        {
                            themeVariableId = dataReader.GetGuidValue("VariableId");
                        }
                    }
                }

                // we manage the connexion
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            result.Value = themeVariableId;

            return result;
        }

        /// <summary>
        /// Add the object business kinds
        /// </summary>
        /// <param name="sheetBusinessKindId">the sheet business kind id</param>
        /// <param name="objectBusinessKinds">the objectbusinesskind to add</param>
        /// <param name="connect">The connect to use</param>
        /// <returns>The BusinessResult</returns>
        private static BusinessResult AddObjectBusinessKinds(Guid sheetBusinessKindId, ObjectBusinessKindCollection objectBusinessKinds, ConnectBase connect)
        {
            // A null collection is refused, while an empty one inserts nothing and still
            // completes.
            ParameterHelper.CheckNullParameter(objectBusinessKinds, "objectBusinessKinds");

            var queryInsert =
                                @"  INSERT INTO PV.ObjectBusKind_SheetBusKind (
                                                    ObjectBusinessKindId,
                                                    SheetBusinessKindId,
                                                    DomainId,
                                                    DisplayOrder
                                                ) 
                                                VALUES (
                                                    @ObjectBusinessKindId,
                                                    @SheetBusinessKindId,
                                                    @DomainId,
                                                    @DisplayOrder
                                                );";
            BusinessResult result = new BusinessResult();

            // One INSERT per object kind into the link table, all under the current domain and the
            // given sheet kind.
            using (DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>> connection = new DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>>(connect, result))
            {
                foreach (ObjectBusinessKind objectBusinessKind in objectBusinessKinds)
                {
                    using (DataAccessCommand command = connection.CreateSqlCommand(queryInsert))
                    {
                        command.SetParam("@ObjectBusinessKindId", objectBusinessKind.Id);
                        command.SetParam("@SheetBusinessKindId", sheetBusinessKindId);
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        // The link's display order comes from each object kind's DisplayOrder,
                        // which LoadObjectBusinessKinds also fills from the link row.
                        command.SetParam("@DisplayOrder", objectBusinessKind.DisplayOrder);

                        command.ExecuteNonQuery();
                    }
                }

                // we manage the connexion
                if (result.IsSuccess)
                {
                    connection.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Update the provided SheetBusinessKinds in the DB.
        /// </summary>
        /// <param name="filter">L'objet filtre pour les opérations.</param>
        /// <param name="sheetBusinessKinds">The sheetBusinessKinds to update</param>
        /// <param name="addedObjectBusinessKinds">the object business kinds to add</param>
        /// <param name="updatedObjectBusinessKinds">the object business kinds to update<</param>
        /// <param name="deletedObjectBusinessKindIds">the object business kinds to remove<</param>
        /// <param name="connect">The connect to use</param>
        /// <returns>The BusinessResult</returns>
        public static BusinessResult UpdateSheetBusinessKinds(SheetBusinessKindFilter filter, SheetBusinessKindCollection sheetBusinessKinds, ObjectBusinessKindCollection addedObjectBusinessKinds = null, ObjectBusinessKindCollection updatedObjectBusinessKinds = null, List<Guid> deletedObjectBusinessKindIds = null, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(sheetBusinessKinds, "sheetBusinessKinds");
            ParameterHelper.CheckNullParameter(filter, "filter");
            // Same SyncNew parameter check as the other write methods.
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.SyncNew);

            var queryUpdate = @"  UPDATE PV.SheetBusinessKind SET ";

            // The SET clause changes with the info level. The parameters added in the loop follow
            // the same flag test.
            if ((filter.SheetBusinessKindInfoLevel & SheetBusinessKindInfoLevel.GeneralInfos) == SheetBusinessKindInfoLevel.GeneralInfos)
            {
                queryUpdate +=
                                                @"
                                                        PV.SheetBusinessKind.Name = @Name,
                                                        PV.SheetBusinessKind.IsVirtualSheet = @IsVirtualSheet,
                                                        PV.SheetBusinessKind.IsZoomable = @IsZoomable";
            }
            else
            {
                // Without GeneralInfos, the update assigns DomainId its own value, since the WHERE
                // already requires it to equal @DomainId. This keeps the SET clause non-empty and
                // still runs an UPDATE on the row.
                queryUpdate +=
                                                @"
                                                        PV.SheetBusinessKind.DomainId = @DomainId";
            }

            // The WHERE on the current domain means rows of the Lanlavik domain are never updated
            // here, and that case raises no error.
            queryUpdate += @" WHERE PV.SheetBusinessKind.DomainId = @DomainId 
                                                    AND PV.SheetBusinessKind.Id = @Id ;";
            BusinessResult result = new BusinessResult();
            ObjectBusinessKindDalService objectBusinessKindDalService = new ObjectBusinessKindDalService();

            // One session covers every sheet kind. The early returns below leave this using block,
            // so the session is disposed without Complete.
            using (DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>> connection = new DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>>(connect, result))
            {
                foreach (SheetBusinessKind sheetBusinessKind in sheetBusinessKinds)
                {
                    // Null entries are skipped.
                    if (sheetBusinessKind != null)
                    {
                        using (DataAccessCommand command = connection.CreateSqlCommand(queryUpdate))
                        {
                            command.SetParam("@Id", sheetBusinessKind.Id);
                            // Always set, because both SET variants and the WHERE clause use
                            // @DomainId.
                            command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                            // Must test the same flag as the query build above, or the SQL refers
                            // to @Name, @IsVirtualSheet and @IsZoomable without values.
                            if ((filter.SheetBusinessKindInfoLevel & SheetBusinessKindInfoLevel.GeneralInfos) == SheetBusinessKindInfoLevel.GeneralInfos)
                            {
                                command.SetParam("@Name", sheetBusinessKind.Name);
                                command.SetParam("@IsVirtualSheet", (int)sheetBusinessKind.IsVirtualSheet);
                                command.SetParam("@IsZoomable", (int)sheetBusinessKind.IsZoomable);
                            }

                            // Applies the sync context to the update, as on insert and delete.
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                            command.ExecuteNonQuery();
                        }

                        // Update the ObjectBusinessKinds
                        if (filter.FilterInfoLevels != FilterInfoLevels.SyncNew &&
                            (filter.SheetBusinessKindInfoLevel & SheetBusinessKindInfoLevel.Relations) == SheetBusinessKindInfoLevel.Relations)
                        {
                            // Add the new object business kinds
                            objectBusinessKindDalService.AddObjectBusinessKinds(addedObjectBusinessKinds, new ObjectBusinessKindFilter(), connection.Connection, result);
                            // Relation steps run in this order: add new object kinds, split out
                            // the kinds whose geometry change is blocked by use, update the rest,
                            // update their display orders, delete the removed ids, then add link
                            // rows for the new kinds. Each step reports into the shared result.
                            // The checks here and below return at once on failure, without
                            // Complete. The same three collections are applied again for every
                            // sheet kind in the loop.
                            if (!result.IsSuccess)
                            {
                                return result;
                            }

                            // With Relations requested, updatedObjectBusinessKinds must be
                            // non-null and its ids unique. ToDictionary throws on a null source or
                            // a repeated key.
                            Dictionary<Guid, ObjectBusinessKind> obksIndex = updatedObjectBusinessKinds.ToDictionary(item => item.Id);

                            // Identify already used ObjectBusinessKind
                            List<Guid> usedOBKIds = ObjectBusinessKindRuleService.GetUsed(
                                ObjectBusinessKindRuleService.GetChangingGeometryType(updatedObjectBusinessKinds, connection.Connection, result), connection.Connection, result);
                            // GetUsed receives the kinds whose geometry type changes, as found by
                            // GetChangingGeometryType. A violation is added for each id that comes
                            // back.
                            ObjectBusinessKindRuleService.AddUsedViolations(usedOBKIds, result);
                            // These kinds are dropped from the update below. Every id returned
                            // must be a key of obksIndex, or the indexer throws
                            // KeyNotFoundException.
                            ObjectBusinessKindCollection alreadyUsedOBKs = new ObjectBusinessKindCollection();
                            // The objects come from obksIndex, so they are the same instances as
                            // in updatedObjectBusinessKinds. This lets Except remove them even
                            // with reference equality.
                            alreadyUsedOBKs.AddRange(usedOBKIds.Select(id => obksIndex[id]));

                            // Luckily ObjectBusinessKind subclasses don't have custom properties to update in the SheetBusinessKind context so removing them ensures they are not, yet updating them would not apply the changed GeometryType
                            updatedObjectBusinessKinds = new ObjectBusinessKindCollection(updatedObjectBusinessKinds.Except(alreadyUsedOBKs).ToList());

                            // Update properties otherwise related to the alreadyUsedOBKs
                            objectBusinessKindDalService.UpdateObjectBusinessKinds(updatedObjectBusinessKinds, new ObjectBusinessKindFilter(), result);

                            // Update the DisplayOrders
                            result.Merge(UpdateObjectBusinessKindDisplayOrders(sheetBusinessKind.Id, updatedObjectBusinessKinds, connection.Connection as Connect));
                            // The display-order update ran with the filtered collection, so a used
                            // kind keeps its old DisplayOrder. For example, with updated kinds A
                            // and B where B is used, only A's link row gets a new order.
                            if (!result.IsSuccess)
                            {
                                return result;
                            }

                            // Remove the wanted ObjectBusinessKinds
                            result.Merge(ObjectBusinessKindDalService.DeleteObjectBusinessKinds(deletedObjectBusinessKindIds, connection.Connection as Connect));
                            // Stops before the link rows are added when the delete failed.
                            // Otherwise the last step calls AddObjectBusinessKinds, which refuses
                            // a null addedObjectBusinessKinds.
                            if (!result.IsSuccess)
                            {
                                return result;
                            }

                            // Add the ObjectBusinessKinds
                            result.Merge(AddObjectBusinessKinds(sheetBusinessKind.Id, addedObjectBusinessKinds, connection.Connection));
                        }
                    }
                }

                // we manage the connexion
                if (result.IsSuccess)
                {
                    connection.Complete();
                }
            }

            // Returns after every sheet kind is processed, with Complete called only if nothing
            // failed.
            return result;
        }

        /// <summary>
        /// Update the DisplayOrders for the specified ObjectBusinessKinds
        /// </summary>
        /// <param name="sheetBusinessKindId">The sheetBusinessKindId</param>
        /// <param name="updatedObjectBusinessKinds">the ObjectBusinessKinds to update</param>
        /// <param name="connect">the connect</param>
        /// <returns>the BusinessResult</returns>
        private static BusinessResult UpdateObjectBusinessKindDisplayOrders(Guid sheetBusinessKindId, ObjectBusinessKindCollection updatedObjectBusinessKinds, ConnectBase connect)
        {
            // The checks are made before any session is opened.
            ParameterHelper.CheckNullParameter(sheetBusinessKindId, "sheetBusinessKindId");
            ParameterHelper.CheckNullParameter(updatedObjectBusinessKinds, "updatedObjectBusinessKinds");

            // One UPDATE per object kind, matched on domain, sheet kind and object kind. A kind
            // with no link row to this sheet kind changes nothing and raises no error.
            var queryUpdate =
                            @"UPDATE PV.ObjectBusKind_SheetBusKind SET
                                DisplayOrder = @DisplayOrder
                            WHERE DomainId = @DomainId
                            AND SheetBusinessKindId = @SheetBusinessKindId 
                            AND ObjectBusinessKindId = @ObjectBusinessKindId";

            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>> connection = new DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>>(connect, result))
            {
                foreach (ObjectBusinessKind objectBusinessKind in updatedObjectBusinessKinds)
                {
                    using (DataAccessCommand command = connection.CreateSqlCommand(queryUpdate))
                    {
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.SetParam("@DisplayOrder", objectBusinessKind.DisplayOrder);
                        command.SetParam("@SheetBusinessKindId", sheetBusinessKindId);
                        command.SetParam("@ObjectBusinessKindId", objectBusinessKind.Id);

                        // Each statement runs separately, so the number of statements grows with
                        // the number of updated kinds.
                        command.ExecuteNonQuery();
                    }
                }

                // we manage the connexion
                if (result.IsSuccess)
                {
                    connection.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Delete all the SheetBusinessKinds which the Ids are specified in the list.
        /// </summary>
        /// <param name="filter">L'objet filtre pour les opérations.</param>
        /// <param name="sheetBusinessKindIds">the Ids of the SheetBusinessKinds to delete.</param>
        /// <param name="connect">the connect to use.</param>
        /// <returns>The BusinessResult</returns>
        public static BusinessResult DeleteSheetBusinessKinds(FilterBase filter, List<Guid> sheetBusinessKindIds, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(sheetBusinessKindIds, "sheetBusinessKindIds");
            ParameterHelper.CheckNullParameter(filter, "filter");
            // Same SyncNew parameter check as the other write methods.
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.SyncNew);

            BusinessResult result = new BusinessResult();

            // An empty id list returns an empty successful result without opening a session.
            if (sheetBusinessKindIds.Count > 0)
            {
                using (DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>> connection = new DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>>(connect, result))
                {
                    // Stays null in SyncNew mode, which skips the in-use check. The merge at the
                    // end depends on that.
                    BusinessResult<List<Guid>> usedSheetBusinessKindIds = null;
                    if (filter.FilterInfoLevels != FilterInfoLevels.SyncNew)
                    {
                        // Step:00 Check if the context has sheets using the sheetBusinessKind
                        usedSheetBusinessKindIds = new SheetBusinessKindRuleService().CheckUsed(sheetBusinessKindIds, connection.Connection as Connect);
                        // Ids still used by sheets are dropped, and the remaining steps only touch
                        // the rest. For example, with ids A and B where B is in use, only A's
                        // sheets, object kinds, theme link and row are deleted. If all ids are in
                        // use, the list becomes empty and each step below finds nothing to remove.
                        sheetBusinessKindIds = sheetBusinessKindIds.Except(usedSheetBusinessKindIds.Value).ToList();
                    }

                    // Step:01 Get list of sheets which will become empty
                    BusinessResult<List<Guid>> sheetIdsInContext = GetSheetIdsToDelete(sheetBusinessKindIds, connection.Connection as Connect);

                    // Step:02 Delete SheetBusinessKinds' sheets
                    SheetFilter sheetFilter = new SheetFilter();
                    // The sheet delete runs with the caller's sync filter and info level, so it
                    // follows the same sync mode as this delete.
                    sheetFilter.SyncFilter = filter.SyncFilter;
                    sheetFilter.FilterInfoLevels = filter.FilterInfoLevels;
                    // Every sheet of the remaining kinds in the current domain is deleted.
                    // DeleteSheets reports into the shared result rather than returning one.
                    SheetDalService.DeleteSheets(sheetFilter, sheetIdsInContext.Value, result, connection.Connection as Connect);

                    // Step:03 Delete SheetBusinessKinds' objectBusinessKind
                    result.Merge(DeleteObjectBusinessKinds(sheetBusinessKindIds, connection.Connection as Connect));

                    // Step 04: Delete the SheetBusinessKind_LegendVariable of the SheetBusinessKinds
                    result.Merge(DeleteSheetBusinessKindsThemeVariable(sheetBusinessKindIds, connection.Connection as Connect));

                    // The sheet kind row goes last, after the sheets, object kinds and
                    // legend-variable links that carry its id. DeleteObjectBusinessKinds must run
                    // while the link rows still exist, because it finds object kinds through them.
                    var queryDelete =
                                                @"  DELETE FROM PV.SheetBusinessKind 
														WHERE PV.SheetBusinessKind.Id IN (SELECT Id FROM @sheetBusinessKindIds)
														AND DomainId = @DomainId;";

                    using (DataAccessCommand command = connection.CreateSqlCommand(queryDelete))
                    {
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.Parameters.Add(SqlQueryService.CreateTableParameter("@sheetBusinessKindIds", sheetBusinessKindIds));
                        // Applies the sync context to the delete, as on insert and update.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                        command.ExecuteNonQuery();
                    }

                    if (usedSheetBusinessKindIds != null)
                    {
                        // The in-use result is merged only after the deletes ran. Its violations
                        // still count toward the IsSuccess check that decides Complete.
                        result.Merge(usedSheetBusinessKindIds);
                    }

                    // we manage the connexion
                    if (result.IsSuccess)
                    {
                        connection.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Delete the SheetBusinessKind_LegendVariable of the specified SheetBusinessKinds
        /// </summary>
        /// <param name="sheetBusinessKindIds">The SheetBusinessKind ids</param>
        /// <param name="connect">The connect</param>
        /// <returns>the BusinessResult</returns>
        private static BusinessResult DeleteSheetBusinessKindsThemeVariable(List<Guid> sheetBusinessKindIds, Connect connect)
        {
            ParameterHelper.CheckNullParameter(sheetBusinessKindIds, "sheetBusinessKindIds");

            // Removes the legend-variable link rows of the given sheet kinds, only in the current
            // domain.
            var queryDelete =
                                @"  DELETE FROM PV.SheetBusinessKind_LegendVariable
															WHERE PV.SheetBusinessKind_LegendVariable.SheetBusinessKindId IN (SELECT Id FROM @sheetBusinessKindIds)
															AND DomainId = @DomainId;";
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>> connection = new DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>>(connect, result))
            {
                using (DataAccessCommand command = connection.CreateSqlCommand(queryDelete))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateTableParameter("@sheetBusinessKindIds", sheetBusinessKindIds));
                    // An empty id list deletes nothing and raises no error.
                    command.ExecuteNonQuery();
                }

                // we manage the connexion
                if (result.IsSuccess)
                {
                    connection.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Get the sheet ids from the sheetBusinessKind that will be emptied
        /// </summary>
        /// <param name="sheetBusinessKindIds">the id of the sheetBusinessKinds</param>
        /// <param name="connect">the connect</param>
        /// <returns>The sheets</returns>
        private static BusinessResult<List<Guid>> GetSheetIdsToDelete(List<Guid> sheetBusinessKindIds, Connect connect)
        {
            ParameterHelper.CheckNullParameter(sheetBusinessKindIds, "sheetBusinessKindIds");

            // Selects every sheet of the given kinds in the current domain, with no further
            // condition.
            var querySelect =
                                @"  SELECT PV.Sheet.Id 
                                                FROM PV.Sheet
                                                WHERE PV.Sheet.SheetBusinessKindId IN (SELECT Id FROM @sheetBusinessKindIds)
													AND DomainId = @DomainId;";

            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();
            // Starts empty, so a query with no matches returns an empty list rather than null.
            List<Guid> sheetIdsToDelete = new List<Guid>();

            using (DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>> connection = new DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>>(connect, result))
            {
                using (DataAccessCommand command = connection.CreateSqlCommand(querySelect))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateTableParameter("@sheetBusinessKindIds", sheetBusinessKindIds));

                    // On envoi au DataBase la requête
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        // On remplit le résultat
                        while (dataReader.Read())
                        {
                            sheetIdsToDelete.Add(dataReader.GetGuidValue("Id"));
                        }
                    }

                    // Set inside the command block, once the reader has been fully read.
                    result.Value = sheetIdsToDelete;
                }

                // we manage the connexion
                if (result.IsSuccess)
                {
                    connection.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Delete the ObjectBusinessKinds of the specified SheetBusinessKinds
        /// </summary>
        /// <param name="sheetBusinessKindIds">the sheet ids</param>
        /// <param name="connect">The connect</param>
        /// <returns>The BusinessResult</returns>
        private static BusinessResult DeleteObjectBusinessKinds(List<Guid> sheetBusinessKindIds, Connect connect)
        {
            ParameterHelper.CheckNullParameter(sheetBusinessKindIds, "sheetBusinessKindIds");

            BusinessResult result = new BusinessResult();

            // An empty list returns an empty successful result without querying.
            if (sheetBusinessKindIds.Count > 0)
            {
                // Load the ObjectBusinessKinds of the sheetBusinessKinds
                var objectBusinessKindResult = LoadObjectBusinessKinds(sheetBusinessKindIds, connect);

                // Get the ids of this ObjectBusinessKinds
                List<Guid> objectBusinessKindIds = objectBusinessKindResult.Value.Select(item => item.Id).ToList();

                // Merged after the ids were taken. A failed load returns here before any delete
                // runs.
                result.Merge(objectBusinessKindResult);
                if (!result.IsSuccess)
                {
                    return result;
                }

                // Deletes the object kinds themselves through ObjectBusinessKindDalService. The
                // list can hold the same id more than once when an object kind was linked to
                // several of the given sheet kinds.
                result.Merge(ObjectBusinessKindDalService.DeleteObjectBusinessKinds(objectBusinessKindIds, connect));
            }

            return result;
        }

        #endregion Public static methods
#pragma warning restore S1541
    }
}
