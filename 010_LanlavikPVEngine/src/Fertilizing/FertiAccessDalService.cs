using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.Crop;
using FertiCeiling = Lanlavik.PV.Common.Fertilizing.FertiCeiling;

namespace Lanlavik.PV.Engine.Fertilizing
{
    /// <summary>
    /// Service permettant de charger une bareme de fertilisation
    /// </summary>
    public static class FertiAccessDalService
    {
        #region IntakeDoses METHODS

        /// <summary>
        /// Obtient le nom de la colonne des apports (en minéral/organique peut être avec ou sans le total) de fertilisant à utiliser pour la requête SQL.
        /// </summary>
        /// <param name="intakeDoseKind">La nature de l&#39;apport (Minéral ou Organique).</param>
        /// <param name="fertilizerKind">La nature de l&#39;engrais (Azote, Potassium ou Phosphore).</param>
        /// <returns>Le nom de la colonne.</returns>
        private static string GetLoadIntakeDoseColumn(IntakeDoseKinds intakeDoseKind, FertilizerKinds fertilizerKind)
        {
            // Suffix placed between the fertilizer kind and "IntakeDose"; any intake kind other
            // than Organic or Mineral leaves it null, and string.Format renders null as nothing,
            // which gives the same name as Organic.
            string intakeDoseKindString = null;
            if (intakeDoseKind == IntakeDoseKinds.Organic)
            {
                // Organic reads the plain column; with FertilizerKinds.Organic this gives
                // "OrganicIntakeDose".
                intakeDoseKindString = string.Empty;
            }
            else if (intakeDoseKind == IntakeDoseKinds.Mineral)
            {
                // Mineral reads the total column; with FertilizerKinds.Mineral this gives
                // "MineralTotalIntakeDose".
                intakeDoseKindString = "Total";
            }

            // The enum is formatted by its member name, and InvariantCulture keeps the column name
            // the same whatever the thread culture; the text is spliced straight into the SELECT
            // list of LoadIntakeDoses and must match a real column.
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}IntakeDose", fertilizerKind, intakeDoseKindString);
        }

        /// <summary>
        /// Iterator method: the body, including the null checks below, only runs when the sequence
        /// is enumerated, which LoadIntakeDoses does at once by copying it into a List.
        /// </summary>
        private static IEnumerable<string> GetLoadIntakeDoseColumns(List<IntakeDoseKinds> intakeDoseKinds, List<FertilizerKinds> fertilizerKinds)
        {
            ParameterHelper.CheckNullParameter(intakeDoseKinds, "intakeDoseKinds");
            ParameterHelper.CheckNullParameter(fertilizerKinds, "fertilizerKinds");

            // Fertilizer kind is the outer loop and intake kind the inner one, so {Mineral,
            // Organic} × {Mineral, Organic} yields MineralTotalIntakeDose, MineralIntakeDose,
            // OrganicTotalIntakeDose, OrganicIntakeDose in that order; the count is always the
            // product of the two list sizes.
            foreach (FertilizerKinds fertilizerKind in fertilizerKinds)
            {
                foreach (IntakeDoseKinds intakeDoseKind in intakeDoseKinds)
                {
                    yield return GetLoadIntakeDoseColumn(intakeDoseKind, fertilizerKind);
                }
            }

            yield break;
        }

        #endregion

        #region FertiCeiling METHODS

        /// <summary>
        /// (Reprise code) - Charge les descriptions et les plafonds de fertilisation répondant aux critères de filtrage.
        /// </summary>
        /// <param name="loadingLevel">Le niveau du resultat retourn?.</param>
        /// <param name="filter">Le filtre de critères de chargement.</param>
        /// <param name="connect">La connexion à la base.</param>
        /// <param name="infoLevel">Le niveau d&#39;informations requis</param>
        /// <returns>Les plafonds de fertilisation correspondant aux critères de chargement.</returns>
        public static BusinessResult<FertiCeilingCollection> LoadFertiCeilings(LoadingLevel loadingLevel, FertiCeilingFilter filter, FertiCeilingInfoLevel infoLevel, ConnectBase connect)
        {
            // The three arguments are checked before any database work; connect is passed on
            // without a check here.
            ParameterHelper.CheckNullParameter(loadingLevel, "loadingLevel");
            ParameterHelper.CheckNullParameter(filter, "filter");
            ParameterHelper.CheckNullParameter(infoLevel, "infoLevel");
            // Both a Full load and a Details load read filter.FertiCeilingIds (to filter the
            // description query or to build placeholder ceilings), so the list must not be null in
            // those cases.
            if (loadingLevel == LoadingLevel.Full || infoLevel == FertiCeilingInfoLevel.Details)
            {
                ParameterHelper.CheckNullParameter(filter.FertiCeilingIds, "filter.FertiCeilingIds");
            }

            // Starts with an empty collection so that a Details-only call, which skips the
            // description query, still has a non-null collection to fill with placeholders.
            var businessResult = new BusinessResult<FertiCeilingCollection>
            {
                Value = new FertiCeilingCollection()
            };

            // This session is built on the businessResult object created above; the nested loaders
            // open their own sessions on the same connection.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeiling>(connect, businessResult))
            {
                #region Description

                // HasFlag lets one infoLevel value ask for description and details together, as
                // LoadFertiCeilingsFromPlotIds does with FertiCeilingInfoLevel.All.
                if (infoLevel.HasFlag(FertiCeilingInfoLevel.Description))
                {
                    // Reassigns businessResult to the object returned by the description load, so
                    // the checks, the merge and the return below work on that object and no longer
                    // on the one created at the top.
                    businessResult = LoadFertiCeilingDescriptions(loadingLevel, filter.FertiCeilingIds, session.Connection);
                }

                #endregion

                #region Sub data

                if (infoLevel.HasFlag(FertiCeilingInfoLevel.Details))
                {
                    // Cas particulier pour consulter le contenu des groupes de cultures
                    // Si aucun plafond retourné par la première requête
                    // on génère quand même une liste de plafond vide avec comme Id un Id de plafond pour retourner les groupes de cultures correspondants aux plafonds
                    // et indiquer lesquels d'entre eux n'ont pas de plafond associé
                    if (businessResult.Value != null && businessResult.Value.Count == 0 && filter.FertiCeilingIds != null)
                    {
                        foreach (Guid fcId in filter.FertiCeilingIds)
                        {
                            // Only Id is set; Name, SpecificationId and the other fields stay at
                            // their defaults on these placeholders.
                            var fc = new FertiCeiling.FertiCeiling { Id = fcId };
                            businessResult.Value.Add(fc);
                        }
                    }

                    // Crop groups are loaded only when there is at least one ceiling, real or
                    // placeholder, to attach them to.
                    if (businessResult.Value != null && businessResult.Value.Count > 0)
                    {
                        // LoadFertiCeilingCropGroups attaches each group to its ceiling's
                        // FertiCeilingCropGroups, so the groups reach the caller through the
                        // ceilings; only the status of the returned result is merged here.
                        BusinessResult<FertiCeilingCropGroupCollection> fcCropGroupBusinessResult = LoadFertiCeilingCropGroups(businessResult.Value, session.Connection);
                        businessResult.Merge(fcCropGroupBusinessResult);
                    }
                }

                #endregion

                // Complete is called only when the description and crop-group steps both left the
                // result successful.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// (Reprise code) - Charge les descriptions des plafonds de fertilisation répondant aux critères de filtrage.
        /// </summary>
        /// <param name="loadingLevel">Le niveau du resultat retourn?.</param>
        /// <param name="fertiCeilingIds">Les Ids des plafonds de fertilisation à charger.</param>
        /// <param name="connect">La connexion à la base.</param>
        /// <returns>Les descriptions des plafonds de fertilisation répondant aux critères de filtrage.</returns>
        private static BusinessResult<FertiCeilingCollection> LoadFertiCeilingDescriptions(LoadingLevel loadingLevel, IEnumerable<Guid> fertiCeilingIds, ConnectBase connect)
        {
            // Filters on ids only for a Full load with at least one id; any other case returns
            // every ceiling of the domain. Because && short-circuits, a null id list is never
            // enumerated unless loadingLevel is Full, and LoadFertiCeilings rejects null in that
            // case.
            var isCeilingIdsFiltered = loadingLevel == LoadingLevel.Full && fertiCeilingIds.Any();

            var businessResult = new BusinessResult<FertiCeilingCollection>();

            // The same flag drives both the query text and the parameters, so the @FertiCeilingIds
            // table parameter exists exactly when the SQL refers to it.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeiling>(connect, businessResult))
            using (var selectFertiCeilingCommand = session.CreateSqlCommand(LoadFertiCeilingsBuildQuery(isCeilingIdsFiltered)))
            {
                LoadFertiCeilingsAddParameters(fertiCeilingIds, isCeilingIdsFiltered, selectFertiCeilingCommand);

                using (DataAccessReaderResult dataReader = selectFertiCeilingCommand.ExecuteReader())
                {
                    // If the result is already failed after ExecuteReader, returns with Value
                    // never assigned; LoadFertiCeilings tests Value for null before building
                    // placeholders because of this.
                    if (!businessResult.IsSuccess)
                    {
                        return businessResult;
                    }

                    // Value is assigned only after a successful execution, so a successful query
                    // with no rows gives an empty collection and not null.
                    businessResult.Value = new FertiCeilingCollection();
                    while (dataReader.Read())
                    {
                        // One FertiCeiling per row; the SQL yields at most one row per ceiling
                        // since Specification is joined on its Id.
                        businessResult.Value.Add(ReadFertiCeiling(dataReader));
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// (Reprise code) - Reads the fertiCeiling with its data reader.
        /// </summary>
        /// <param name="dataReader">The data reader.</param>
        /// <returns>The fertilization ceiling initialized from the data reader</returns>
        private static FertiCeiling.FertiCeiling ReadFertiCeiling(DataAccessReaderResult dataReader) => new FertiCeiling.FertiCeiling
        {
            Id = dataReader.GetGuidValue("Id"),
            Name = dataReader.GetStringValue("Name"),
            FertiCeilingCalculModeId = dataReader.GetValue<int>("FertiCeilingCalculModeId"),
            IsPastureReturnIncluded = dataReader.GetValue<short>("IsPastureReturnIncluded"),
            IsCropCeiling = dataReader.GetValue<int>("HaveCrop"),
            SpecificationId = dataReader.GetValue<Guid>("SpecificationId")
        };

        /// <summary>
        /// Charge les plafonds de fertilisation répondant aux critères de filtrage.
        /// </summary>
        /// <param name="fertiCeilingIds">Les Ids des plafonds de fertilisation à charger.</param>
        /// <param name="isCeilingIdsFiltered">Si la requête est filtrée ou non sur FertiCeilingIds</param>
        /// <param name="selectFertiCeilingCommand">La commande de sélection des plafonds.</param>
        private static void LoadFertiCeilingsAddParameters(IEnumerable<Guid> fertiCeilingIds, bool isCeilingIdsFiltered, DataAccessCommand selectFertiCeilingCommand)
        {
            // @DomainId is always needed since the WHERE clause filters ceilings by domain.
            selectFertiCeilingCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

            // Must be called with the same flag as LoadFertiCeilingsBuildQuery; adding the table
            // parameter without the matching IN clause, or the reverse, would break the query.
            if (isCeilingIdsFiltered)
            {
                selectFertiCeilingCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiCeilingIds", fertiCeilingIds));
            }
        }

        private static string LoadFertiCeilingsBuildQuery(bool isCeilingIdsFiltered)
        {
            var stringBuilder = new System.Text.StringBuilder();

            // HaveCrop is 1 when at least one crop row exists in any crop group of the ceiling
            // (within the domain) and 0 otherwise, so a ceiling whose groups hold no crops reads
            // as 0; the Specification join also demands the same DomainId on both tables.
            stringBuilder.AppendLine(
                @"
                        SELECT 
                            PV.FertiCeiling.Id, 
                            PV.Specification.Name, 
                            PV.FertiCeiling.FertiCeilingCalculModeId,
                            PV.FertiCeiling.IsPastureReturnIncluded, 
                            PV.FertiCeiling.SpecificationId,
                            CASE
                                WHEN EXISTS(
                                    SELECT 1
                                    FROM PV.FertiCeilingCropGroup_Crop
                                    INNER JOIN PV.FertiCeilingCropGroup
                                    ON
                                        PV.FertiCeilingCropGroup.Id = PV.FertiCeilingCropGroup_Crop.FertiCeilingCropGroupId AND
                                        PV.FertiCeilingCropGroup.DomainId = @DomainId
                                    WHERE PV.FertiCeilingCropGroup.FertiCeilingId = PV.FertiCeiling.Id)
                                THEN 1
                                ELSE 0 END AS HaveCrop
                        FROM PV.FertiCeiling
                        INNER JOIN PV.Specification ON PV.Specification.Id = PV.FertiCeiling.SpecificationId AND PV.Specification.DomainId = PV.FertiCeiling.DomainId
                        WHERE PV.FertiCeiling.DomainId = @DomainId ");

            if (isCeilingIdsFiltered)
            {
                // Appended before the closing semicolon so it extends the existing WHERE clause.
                stringBuilder.AppendLine("AND PV.FertiCeiling.Id IN (SELECT Id FROM @FertiCeilingIds)");
            }

            stringBuilder.AppendLine(";");

            return stringBuilder.ToString();
        }

        #endregion

        #region FertiCeilingCropGroup METHOD

        /// <summary>
        /// Charge les groupes de cultures pour des plafonds de fertilisation
        /// </summary>
        /// <param name="fertiCeilings">Les plafonds de fertilisation cibles.</param>
        /// <param name="connect">La connexion à la base.</param>
        /// <returns>La liste des groupes de cultures des plafonds.</returns>
        public static BusinessResult<FertiCeilingCropGroupCollection> LoadFertiCeilingCropGroups(IEnumerable<FertiCeiling.FertiCeiling> fertiCeilings, ConnectBase connect)
        {
            // Only the sequence is checked; each element must be non-null because its Id is read
            // below.
            ParameterHelper.CheckNullParameter(fertiCeilings, "fertiCeilings");

            BusinessResult<FertiCeilingCropGroupCollection> fertiCeilingCropGroupBusinessResult = new BusinessResult<FertiCeilingCropGroupCollection>();

            // The domain id is read once and bound into both queries below, so groups and their
            // crops are filtered by the same domain.
            int domainId = SqlQueryService.GetCurrentDomainId();

            var result = new FertiCeilingCropGroupCollection();

            // Collects the ids of the groups read by the first query; the second query uses them
            // to fetch the crops.
            List<Guid> fertiCeilingCropGroupIds = new List<Guid>();

            // Groups come back sorted by Name, so each ceiling's FertiCeilingCropGroups and the
            // returned collection are in name order.
            const string selectFertiCeilingCropGroupsQuery =
                @"
                SELECT PV.FertiCeilingCropGroup.Id, PV.FertiCeilingCropGroup.FertiCeilingId, PV.FertiCeilingCropGroup.Name, PV.FertiCeilingCropGroup.MineralN, PV.FertiCeilingCropGroup.MineralP, PV.FertiCeilingCropGroup.MineralK, PV.FertiCeilingCropGroup.OrganicN, PV.FertiCeilingCropGroup.OrganicP, PV.FertiCeilingCropGroup.OrganicK, PV.FertiCeilingCropGroup.TotalN, PV.FertiCeilingCropGroup.TotalP, PV.FertiCeilingCropGroup.TotalK
                FROM PV.FertiCeilingCropGroup
                WHERE PV.FertiCeilingCropGroup.FertiCeilingId IN (SELECT Id FROM @FertiCeilingIds) AND PV.FertiCeilingCropGroup.DomainId = @DomainId
                ORDER BY PV.FertiCeilingCropGroup.Name ;";
            // First of two sessions run in sequence on the same connection, both bound to the same
            // result object.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeilingCropGroup>(connect, fertiCeilingCropGroupBusinessResult))
            using (var selectFertiCeilingCropGroupsCommand = session.CreateSqlCommand(selectFertiCeilingCropGroupsQuery))
            {
                // Materialized once so the table parameter receives a fixed list of ceiling ids.
                List<Guid> fertiCeilingIds = fertiCeilings.Select(fertiCeiling => fertiCeiling.Id).ToList();

                selectFertiCeilingCropGroupsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiCeilingIds", fertiCeilingIds));
                selectFertiCeilingCropGroupsCommand.SetParam("@DomainId", domainId);
                using (DataAccessReaderResult dataReader = selectFertiCeilingCropGroupsCommand.ExecuteReader())
                {
                    // Returns early with Value unset if the result is already failed after running
                    // the query.
                    if (!fertiCeilingCropGroupBusinessResult.IsSuccess)
                    {
                        return fertiCeilingCropGroupBusinessResult;
                    }

                    while (dataReader.Read())
                    {
                        var fertiCeilingCropGroup = new FertiCeilingCropGroup
                        {
                            Id = dataReader.GetGuidValue("Id"),
                            Name = dataReader.GetStringValue("Name"),
                            MineralN = dataReader.GetNullableValue<int>("MineralN"),
                            MineralP = dataReader.GetNullableValue<int>("MineralP"),
                            MineralK = dataReader.GetNullableValue<int>("MineralK"),
                            OrganicN = dataReader.GetNullableValue<int>("OrganicN"),
                            OrganicP = dataReader.GetNullableValue<int>("OrganicP"),
                            OrganicK = dataReader.GetNullableValue<int>("OrganicK"),
                            TotalN = dataReader.GetNullableValue<int>("TotalN"),
                            TotalP = dataReader.GetNullableValue<int>("TotalP"),
                            TotalK = dataReader.GetNullableValue<int>("TotalK")
                        };
                        result.Add(fertiCeilingCropGroup);
                        // Saved for the crop query; each group id appears once because the query
                        // reads one row per group.
                        fertiCeilingCropGroupIds.Add(fertiCeilingCropGroup.Id);

                        // FertiCeilingId is only used to find the owning ceiling; it isn't stored
                        // on the group object.
                        Guid fertiCeilingId = dataReader.GetGuidValue("FertiCeilingId");

                        // First finds the ceiling in the caller's sequence; the SQL filter on the
                        // same ids means a match exists. If the sequence holds the same Id twice,
                        // the group is attached to the first of them only.
                        FertiCeiling.FertiCeiling fertiCeiling = fertiCeilings.First(item => item.Id == fertiCeilingId);
                        // The collection is created on first use, so a ceiling with no groups
                        // keeps whatever FertiCeilingCropGroups it had before, which may be null.
                        if (fertiCeiling.FertiCeilingCropGroups == null)
                        {
                            fertiCeiling.FertiCeilingCropGroups = new FertiCeilingCropGroupCollection();
                        }

                        fertiCeiling.FertiCeilingCropGroups.Add(fertiCeilingCropGroup);
                    }
                }

                // Value is set only on success, after all groups are attached; on failure the
                // method returns before the crop query runs.
                if (fertiCeilingCropGroupBusinessResult.IsSuccess)
                {
                    session.Complete();
                    fertiCeilingCropGroupBusinessResult.Value = result;
                }
                else
                {
                    return fertiCeilingCropGroupBusinessResult;
                }
            }

            // Second query: crop links for the groups found above; if no groups were found it
            // still runs with an empty id table and returns no rows.
            const string selectCropsQuery =
                @"
                SELECT PV.FertiCeilingCropGroup_Crop.CropId, PV.FertiCeilingCropGroup_Crop.FertiCeilingCropGroupId
                FROM PV.FertiCeilingCropGroup_Crop
                WHERE PV.FertiCeilingCropGroup_Crop.FertiCeilingCropGroupId IN (SELECT Id FROM @FertiCeilingCropGroupIds)
                AND PV.FertiCeilingCropGroup_Crop.DomainId = @DomainId ;";
            // A new session on the same result; its success decides whether crops are added, but
            // the groups from the first pass are already in Value.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeilingCropGroup>(connect, fertiCeilingCropGroupBusinessResult))
            using (var selectFertiCeilingCropGroupCropCommand = session.CreateSqlCommand(selectCropsQuery))
            {
                selectFertiCeilingCropGroupCropCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiCeilingCropGroupIds", fertiCeilingCropGroupIds));

                selectFertiCeilingCropGroupCropCommand.SetParam("@DomainId", domainId);
                using (DataAccessReaderResult dataReader = selectFertiCeilingCropGroupCropCommand.ExecuteReader())
                {
                    if (!fertiCeilingCropGroupBusinessResult.IsSuccess)
                    {
                        return fertiCeilingCropGroupBusinessResult;
                    }

                    while (dataReader.Read())
                    {
                        // Looks up the group in result by the row's FertiCeilingCropGroupId (read
                        // again for each element compared); the SQL limits rows to groups
                        // collected above, so a match exists.
                        var fertiCeilingCropGroup = result.First(item => item.Id == dataReader.GetGuidValue("FertiCeilingCropGroupId"));
                        // CropIds is created lazily, so a group with no crop rows keeps CropIds
                        // null and not an empty list.
                        if (fertiCeilingCropGroup.CropIds == null)
                        {
                            fertiCeilingCropGroup.CropIds = new List<Guid>();
                        }

                        // The same group object is referenced from result and from its ceiling's
                        // FertiCeilingCropGroups, so the crop ids show up through both.
                        fertiCeilingCropGroup.CropIds.Add(dataReader.GetGuidValue("CropId"));
                    }
                }

                if (fertiCeilingCropGroupBusinessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return fertiCeilingCropGroupBusinessResult;
        }

        #endregion

        #region IntakeDose METHODS

        /// <summary>
        /// Charge les apports correspondants aux filtres.
        /// </summary>
        /// <param name="plotIds">Les ids des parcelles.</param>
        /// <param name="intakeDoseParameters">Les paramètres de l&#39;apport chargé.</param>
        /// <param name="connect">La connexion à la base.</param>
        /// <returns>
        /// La métrique des apports fertilisants.
        /// </returns>
        public static BusinessResult<Dictionary<Guid, IntakeDoseCollection>> LoadIntakeDoses(List<Guid> plotIds, IntakeDoseParameters intakeDoseParameters, ConnectBase connect)
        {
            #region Paramètres

            // All flag fields of the parameters and plotIds are checked before any of them is
            // expanded.
            ParameterHelper.CheckNullParameter(intakeDoseParameters, "intakeDoseParameters");
            ParameterHelper.CheckNullParameter(intakeDoseParameters.ActionStatus, "ActionStatus");
            ParameterHelper.CheckNullParameter(intakeDoseParameters.FertiElements, "FertiElements");
            ParameterHelper.CheckNullParameter(intakeDoseParameters.FertilizerKinds, "FertilizerKinds");
            ParameterHelper.CheckNullParameter(intakeDoseParameters.IntakeDoseKinds, "IntakeDoseKinds");
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");

            // Each flag field is split into its individual selected members; an empty selection in
            // elements, fertilizer kinds or intake kinds stops the method below.
            IEnumerable<FertiElements> fertiElementEnumeration = EnumHelperPV.GetAllSelectedItems<FertiElements>(intakeDoseParameters.FertiElements, false);
            // Turned into lists because they are iterated again for every row read.
            List<FertilizerKinds> fertilizerKindEnumeration = EnumHelperPV.GetAllSelectedItems<FertilizerKinds>(intakeDoseParameters.FertilizerKinds, false).ToList();
            List<IntakeDoseKinds> intakeDoseKindEnumeration = EnumHelperPV.GetAllSelectedItems<IntakeDoseKinds>(intakeDoseParameters.IntakeDoseKinds, false).ToList();
            IEnumerable<ActionStatuses> actionStatusEnumeration = EnumHelperPV.GetAllSelectedItems<ActionStatuses>(intakeDoseParameters.ActionStatus, false);

            var businessResult = new BusinessResult<Dictionary<Guid, IntakeDoseCollection>>();

            // Any empty input returns a result with Value never assigned, and no query is run; an
            // empty action-status selection instead gives the seeded dictionary with empty
            // collections, since the loop below then does nothing.
            if (!plotIds.Any() || !fertiElementEnumeration.Any() || !fertilizerKindEnumeration.Any() || !intakeDoseKindEnumeration.Any())
            {
                return businessResult;
            }

            // Each plot id gets an empty collection up front so plots without result rows still
            // appear; a duplicate id in plotIds makes Dictionary.Add throw ArgumentException.
            businessResult.Value = new Dictionary<Guid, IntakeDoseCollection>();
            foreach (Guid plotId in plotIds)
            {
                businessResult.Value.Add(plotId, new IntakeDoseCollection());
            }

            // The same column list goes into the SELECT of every query below and is read back in
            // the same order with GetLoadIntakeDoseColumn.
            var loadIntakeDoseColumns = new List<string>(GetLoadIntakeDoseColumns(intakeDoseKindEnumeration, fertilizerKindEnumeration));

            #endregion

            // One query per selected action status, and each row's doses are tagged with that
            // status, so a plot can hold doses for several statuses in its collection.
            foreach (ActionStatuses actionStatus in actionStatusEnumeration)
            {
                #region Requête

                string selectIntakeDoseCommandText;
                // Simulation values come from FertiPlotResult joined to FertiPlot to get the plot
                // id; every other status reads PlotResult filtered by its ActionStatusId.
                if (actionStatus == ActionStatuses.Simulation)
                {
                    selectIntakeDoseCommandText =
     string.Format(
                                     CultureInfo.InvariantCulture,
     @"SELECT      {0}, 
                                                            PV.FertiPlotResult.FertiElementId, 
                                                            PV.FertiPlot.PlotId
                                                FROM        PV.FertiPlotResult
                                                INNER JOIN  PV.FertiPlot ON (PV.FertiPlot.Id = PV.FertiPlotResult.FertiPlotId AND PV.FertiPlot.DomainId = PV.FertiPlotResult.DomainId)
                                                WHERE       PV.FertiPlotResult.DomainId = @DomainId
                                                AND         PV.FertiPlot.PlotId IN (SELECT Id FROM @PlotIds)
                                                AND         PV.FertiPlotResult.FertiElementId IN (SELECT Id FROM @FertiElementIds)
                                            ",
                                 string.Join(",", loadIntakeDoseColumns.ToArray()));
                }
                else
                {
                    selectIntakeDoseCommandText =
                        string.Format(
                            CultureInfo.InvariantCulture,
                            @"SELECT      {0}, 
                                                            PV.PlotResult.FertiElementId, 
                                                            PV.PlotResult.PlotId
                                                            FROM PV.PlotResult
                                                WHERE       PV.PlotResult.DomainId = @DomainId
                                                AND         PV.PlotResult.PlotId IN (SELECT Id FROM @PlotIds)
                                                AND         PV.PlotResult.ActionStatusId = @ActionStatusId
                                                AND         PV.PlotResult.FertiElementId IN (SELECT Id FROM @FertiElementIds)
                                            ", string.Join(",", loadIntakeDoseColumns.ToArray()));
                }

                #endregion

                // Each action status gets its own session, all sharing the single businessResult.
                using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiPlot>(connect, businessResult))
                {
                    using (DataAccessCommand selectCommand = session.CreateSqlCommand(selectIntakeDoseCommandText))
                    {
                        selectCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        selectCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                        // The status is bound as the integer given by EnumHelper.GetDataValue,
                        // parsed with InvariantCulture; this parse throws FormatException if that
                        // value isn't an integer string.
                        selectCommand.SetParam("@ActionStatusId", int.Parse(EnumHelper.GetDataValue(actionStatus), CultureInfo.InvariantCulture));
                        // Elements are turned into their integer data values the same way and
                        // passed as an int table parameter for the FertiElementId IN filter.
                        selectCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@FertiElementIds", fertiElementEnumeration.Select(item => int.Parse(EnumHelper.GetDataValue(item), CultureInfo.InvariantCulture)).ToList()));

                        using (DataAccessReaderResult dataReader = selectCommand.ExecuteReader())
                        {
                            // Rows are read only while the result is still successful, so a
                            // failure in one status leaves that status without doses while the
                            // loop goes on to the next status.
                            if (businessResult.IsSuccess)
                            {
                                while (dataReader.Read())
                                {
                                    int fertiElementId = dataReader.GetValue<int>("FertiElementId");
                                    // This plot id is always a key of Value since the SQL filters
                                    // on the same plotIds that were used to seed it.
                                    Guid plotId = dataReader.GetGuidValue("PlotId");

                                    // Each row is expanded into one IntakeDose per fertilizer kind
                                    // × intake kind pair; with two of each that makes four doses
                                    // per row.
                                    foreach (FertilizerKinds fertilizerKind in fertilizerKindEnumeration)
                                    {
                                        foreach (IntakeDoseKinds intakeDoseKind in intakeDoseKindEnumeration)
                                        {
                                            // A NULL column value turns into 0 through ??, so
                                            // intakeDoseValue is never null at the .Value read
                                            // below.
                                            decimal? intakeDoseValue = dataReader.GetNullableValue<decimal>(GetLoadIntakeDoseColumn(intakeDoseKind, fertilizerKind)) ?? 0;

                                            businessResult.Value[plotId].Add(new IntakeDose
                                            {
                                                FertiElements = EnumHelperPV.EnumValueOf<FertiElements>(fertiElementId.ToString(CultureInfo.InvariantCulture)),
                                                FertilizerKind = fertilizerKind,
                                                IntakeDoseKind = intakeDoseKind,
                                                ActionStatus = actionStatus,
                                                IntakeDoseValue = intakeDoseValue.Value
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return businessResult;
        }

        #endregion METHODS

        #region FertiCeiling METHODS

        #region FertiCeiling Plots METHODS

        /// <summary>
        /// Recherche les clés étrangères du plafond de fertilisation selon une liste de parcelles (Spécifications)
        /// </summary>
        /// <param name="plotIds">Les identifiants des parcelles.</param>
        /// <param name="connect">La connexion à la base.</param>
        /// <returns>Les identifiants des plafond de fertilisations liés d'un ensemble de parcelles.</returns>
        public static BusinessResult<Dictionary<Guid, List<Guid>>> LoadPlotFertiCeilingIds(HashSet<Guid> plotIds, ConnectBase connect)
        {
            // Ordered by plot and then by specification name, so each plot's ceiling ids come out
            // in specification name order.
            const string loadFertiCeilingPlotQuery =
@"  SELECT PV.Specification_Plot.PlotId, PV.FertiCeiling.Id
                                FROM PV.Specification_Plot
                                INNER JOIN PV.Specification on PV.Specification.Id = PV.Specification_Plot.SpecificationId AND PV.Specification_Plot.DomainId = PV.Specification.DomainId
                                INNER JOIN PV.FertiCeiling on PV.Specification.Id = PV.FertiCeiling.SpecificationId AND PV.Specification.DomainId = PV.FertiCeiling.DomainId
                                WHERE PV.Specification_Plot.DomainId = @DomainId
                                AND PV.Specification_Plot.PlotId IN (SELECT Id FROM @PlotIds)
                                ORDER BY PV.Specification_Plot.PlotId, PV.Specification.Name;";

            var businessResult = new BusinessResult<Dictionary<Guid, List<Guid>>>();

            Dictionary<Guid, List<Guid>> result = new Dictionary<Guid, List<Guid>>();

            // A null or empty set skips the query and still returns an empty dictionary as Value.
            if (plotIds != null && plotIds.Any())
            {
                foreach (Guid plotId in plotIds)
                {
                    // Seeds every plot with an empty list so plots without any ceiling show up
                    // with no ids.
                    result.Add(plotId, new List<Guid>());
                }

                using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeiling>(connect, businessResult))
                using (var command = session.CreateSqlCommand(loadFertiCeilingPlotQuery))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        // Rows are only read when the result is still successful after the query
                        // ran.
                        if (businessResult.IsSuccess)
                        {
                            while (dataReader.Read())
                            {
                                Guid fertiCeilingId;
                                Guid plotId;

                                plotId = dataReader.GetGuidValue("PlotId");
                                fertiCeilingId = dataReader.GetGuidValue("Id");
                                // The key exists because the query filters on the same plotIds
                                // used to seed the dictionary.
                                result[plotId].Add(fertiCeilingId);
                            }
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            // Value is set even on failure, so callers always get a dictionary, possibly partly
            // filled.
            businessResult.Value = result;
            return businessResult;
        }

        /// <summary>
        /// Recherche les plafonds de fertilisation selon une liste de parcelles (Spécifications)
        /// </summary>
        /// <param name="plotIds">Les ids des parcelles.</param>
        /// <param name="connect">La connexion à la base.</param>
        /// <returns>
        /// Les plafonds de fertilisation liés à un ensemble de parcelles.
        /// </returns>
        public static BusinessResult<Dictionary<Guid, FertiCeilingCollection>> LoadFertiCeilingsFromPlotIds(HashSet<Guid> plotIds, ConnectBase connect)
        {
            // Initialisation du résultat
            var businessResult = new BusinessResult<Dictionary<Guid, FertiCeilingCollection>>
            {
                Value = new Dictionary<Guid, FertiCeilingCollection>()
            };

            // First step: which ceilings each plot is linked to, through its specifications.
            BusinessResult<Dictionary<Guid, List<Guid>>> loadPlotFertiCeilingIdsBr = LoadPlotFertiCeilingIds(plotIds, connect);
            businessResult.Merge(loadPlotFertiCeilingIdsBr);

            // Value is never null when the call returns, so this mainly guards on success; failure
            // leaves the result dictionary empty.
            if (businessResult.IsSuccess && loadPlotFertiCeilingIdsBr.Value != null)
            {
                // Flattened across plots; a ceiling shared by two plots appears twice in this
                // list.
                List<Guid> fertiCeilingIds = loadPlotFertiCeilingIdsBr.Value.SelectMany(item => item.Value).ToList();

                // On initialise notre resultat avec toutes les parcelles en mettant des collections vides pour chaque parcelle
                foreach (Guid plotId in plotIds)
                {
                    businessResult.Value.Add(plotId, new FertiCeilingCollection());
                }

                // On charge les plafonds de fertilisations du resultat précèdent avec les sous données
                if (fertiCeilingIds.Any())
                {
                    // A Full load with All info filters the description query on these ids and
                    // also loads crop groups and crops for each ceiling.
                    BusinessResult<FertiCeilingCollection> loadFertiCeilingsBr = LoadFertiCeilings(LoadingLevel.Full, new FertiCeilingFilter { FertiCeilingIds = fertiCeilingIds }, FertiCeilingInfoLevel.All, connect);
                    businessResult.Merge(loadFertiCeilingsBr);

                    if (businessResult.IsSuccess && loadFertiCeilingsBr.Value != null)
                    {
                        foreach (KeyValuePair<Guid, List<Guid>> plotFertiCeilingItem in loadPlotFertiCeilingIdsBr.Value)
                        {
                            foreach (Guid id in plotFertiCeilingItem.Value)
                            {
                                // First returns the same FertiCeiling instance for each plot
                                // linked to that ceiling, so plots sharing a ceiling share one
                                // object and a change made through one plot is visible from the
                                // others.
                                FertiCeiling.FertiCeiling fertiCeiling = loadFertiCeilingsBr.Value.First(item => item.Id == id);
                                businessResult.Value[plotFertiCeilingItem.Key].Add(fertiCeiling);
                            }
                        }
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Recherche les identifiants de parcelles liées à une collection de plafonds de fertilisation.
        /// Liaison Plafond - Spécification - Culture de la parcelle (Fonctionne aussi pour pâtures)
        /// </summary>
        /// <param name="fertiCeilingIds">Les identifiants des plafonds de fertilisation.</param>
        /// <param name="isCeilingApplied">Est-ce que le plafond s'applique ou non?. Si false, la requête ne vérifie pas que le plafond s'applique sur la culture de la parcelle</param>
        /// <param name="harvestYearId">Id de la compagnes (optionnel).</param>
        /// <param name="farmId">Id de la ferme (optionnel).</param>
        /// <param name="connect">La connexion à la base.</param>
        /// <returns>
        /// Les parcelles liées à un ensemble de plafonds de fertilisation sous forme d&#39;un dictionnaire. La collection de résultat associe les Ids des plafonds et une collection des parcelles correspondantes.
        /// </returns>
        public static BusinessResult<Dictionary<Guid, List<Guid>>> LoadFertiCeilingPlotIds(List<Guid> fertiCeilingIds, bool isCeilingApplied, Guid harvestYearId, Guid farmId, ConnectBase connect)
        {
            // Links ceilings to plots through Specification_Plot and keeps only plots with a crop;
            // the optional campaign/farm filter and the crop-group filter are appended to this
            // text below.
            const string loadPlotFertiCeilingsQuery = @"  SELECT  
                                    PV.FertiCeiling.Id AS FerticeilingId,
	                                PV.Specification_Plot.PlotId AS PlotId
                                FROM 
                                    PV.Specification_Plot
                                INNER JOIN 
                                    PV.FertiCeiling ON (PV.Specification_Plot.SpecificationId = PV.FertiCeiling.SpecificationId AND PV.FertiCeiling.DomainId = PV.Specification_Plot.DomainId)
                                INNER JOIN
                                    PV.Plot ON (PV.Plot.Id = PV.Specification_Plot.PlotId AND PV.Plot.DomainId = PV.Specification_Plot.DomainId)
                                WHERE 
                                    PV.Specification_Plot.DomainId = @DomainId
                                AND 
                                    PV.FertiCeiling.Id IN (SELECT Id FROM @FertiCeilingIds)
                                AND 
                                    PV.Plot.CropId IS NOT NULL";
            var businessResult = new BusinessResult<Dictionary<Guid, List<Guid>>>();

            Dictionary<Guid, List<Guid>> result = new Dictionary<Guid, List<Guid>>();

            // A null or empty list skips the query and returns an empty dictionary as Value.
            if (fertiCeilingIds != null && fertiCeilingIds.Any())
            {
                foreach (Guid fertiCeilingId in fertiCeilingIds)
                {
                    // Each requested ceiling starts with an empty plot list, so ceilings with no
                    // linked plot still appear; a duplicate id makes Dictionary.Add throw.
                    result.Add(fertiCeilingId, new List<Guid>());
                }

                string loadPlotFertiCeilingsQueryCompleted = loadPlotFertiCeilingsQuery;
                // The campaign and farm filter is added only when both ids are set; the same
                // condition guards the parameters below, and the two checks must stay in step.
                if (!GuidHelper.IsNullOrEmpty(harvestYearId) && !GuidHelper.IsNullOrEmpty(farmId))
                {
                    loadPlotFertiCeilingsQueryCompleted +=
                    @" AND PV.Plot.HarvestYearId = @HarvestYearId 
                                    AND PV.Plot.FarmId = @FarmId";
                }

                // When the ceiling must apply, a plot is kept if no crop group of the ceiling
                // lists any crop at all, or if one of its groups lists the plot's crop; otherwise
                // the crop groups are ignored.
                if (isCeilingApplied)
                {
                    //Plafonds ou FertiCeilingCropGroup ne contient pas de culture de la parcellle
                    loadPlotFertiCeilingsQueryCompleted +=
                    @" AND (
                                        NOT EXISTS(
                                            SELECT 1
                                            FROM PV.FertiCeilingCropGroup_Crop
                                            INNER JOIN PV.FertiCeilingCropGroup
                                            ON
                                                PV.FertiCeilingCropGroup.Id = PV.FertiCeilingCropGroup_Crop.FertiCeilingCropGroupId AND PV.FertiCeilingCropGroup.DomainId = @DomainId
                                            WHERE PV.FertiCeilingCropGroup.FertiCeilingId = PV.FertiCeiling.Id)
                                        OR
                                            EXISTS(
                                                SELECT 1
                                                FROM PV.FertiCeilingCropGroup_Crop
                                                INNER JOIN PV.FertiCeilingCropGroup
                                                ON
                                                    PV.FertiCeilingCropGroup.Id = PV.FertiCeilingCropGroup_Crop.FertiCeilingCropGroupId AND PV.FertiCeilingCropGroup.DomainId = @DomainId
                                                WHERE PV.FertiCeilingCropGroup.FertiCeilingId = PV.FertiCeiling.Id
                                                AND PV.FertiCeilingCropGroup_Crop.CropId = PV.Plot.CropId)
                                        )";
                }

                // The semicolon comes after every optional clause so they all stay inside the
                // WHERE.
                loadPlotFertiCeilingsQueryCompleted += ";";

                using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeiling>(connect, businessResult))
                using (var command = session.CreateSqlCommand(loadPlotFertiCeilingsQueryCompleted))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiCeilingIds", fertiCeilingIds));

                    // Same condition as the one that appended @HarvestYearId and @FarmId to the
                    // text.
                    if (!GuidHelper.IsNullOrEmpty(harvestYearId) && !GuidHelper.IsNullOrEmpty(farmId))
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    }

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        if (businessResult.IsSuccess)
                        {
                            while (dataReader.Read())
                            {
                                Guid fertiCeilingId;
                                Guid plotId;

                                // The SELECT alias is spelled FerticeilingId while the reader asks
                                // for FertiCeilingId, so this depends on the reader matching
                                // column names without regard to case.
                                fertiCeilingId = dataReader.GetGuidValue("FertiCeilingId");
                                plotId = dataReader.GetGuidValue("PlotId");
                                // The key exists because the SQL filters on the same ceiling ids
                                // used to seed result.
                                result[fertiCeilingId].Add(plotId);
                            }
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            // Value is always assigned, as in LoadPlotFertiCeilingIds.
            businessResult.Value = result;
            return businessResult;
        }

        #endregion

        #endregion

        #region PLAN METHODS

        /// <summary>
        /// Récupère les informations des parcelles
        /// </summary>
        /// <param name="plotIds">Ids des parcelles.</param>
        /// <param name="connect">La connexion à la base.</param>
        /// <returns>
        /// Le resultat de la requête sous forme de listes de LookupPlot
        /// </returns>
        public static BusinessResult<LookupPlotCollection> LoadPlotInfos(List<Guid> plotIds, ConnectBase connect)
        {
            // Value starts as an empty collection, so null or empty plotIds return it without
            // running a query.
            var businessResult = new BusinessResult<LookupPlotCollection>
            {
                Value = new LookupPlotCollection()
            };

            if (plotIds != null && plotIds.Any())
            {
                const string loadPlotsQuery = @"      SELECT 
                                        PV.Plot.Id as PlotId, 
                                        PV.Plot.CropId,
                                        PV.Plot.Surface 
                                    FROM PV.Plot
                                    WHERE PV.Plot.Id IN (SELECT Id FROM @PlotIds)
                                    AND PV.Plot.DomainId = @DomainId;";

                using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeiling>(connect, businessResult))
                using (var command = session.CreateSqlCommand(loadPlotsQuery))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        if (businessResult.IsSuccess)
                        {
                            while (dataReader.Read())
                            {
                                Guid plotId = dataReader.GetGuidValue("PlotId");
                                // CropId is nullable in the table; a missing crop is stored as
                                // Guid.Empty in the LookupPlot.
                                Guid? cropId = dataReader.GetNullableValue<Guid>("CropId");
                                // Surface is read as a non-nullable decimal.
                                decimal surface = dataReader.GetValue<decimal>("Surface");

                                businessResult.Value.Add(new LookupPlot
                                {
                                    PlotId = plotId,
                                    CropId = cropId.HasValue ? cropId.Value : Guid.Empty,
                                    Surface = surface
                                });
                            }
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return businessResult;
        }

        #endregion PLAN METHODS

        #region PASTURES

        /// <summary>
        /// (Ref metier Pv_GetHarvestYearAndFarm)Récupère les informations des plots
        /// </summary>
        /// <param name="plotIds">Ids des parcelles.</param>
        /// <param name="connect">La connexion à la base.</param>
        /// <param name="harvestYearId">(OUT) L'id de la campagnes</param>
        /// <param name="farmId">(OUT) L'id de la ferme</param>
        /// <returns>
        /// Le resultat de la requête.
        /// </returns>
        public static BusinessResult GetHarvestYearAndFarm(HashSet<Guid> plotIds, ConnectBase connect, out Guid harvestYearId, out Guid farmId)
        {
            // Reads the campaign and farm of a single plot by id.
            const string loadPlotInfosQuery = @" SELECT   
                                PV.Plot.HarvestYearId, 
                                PV.Plot.FarmId 
                        FROM 
                                PV.Plot
                        WHERE 
                                PV.Plot.DomainId = @DomainId
                        AND 
                                PV.Plot.Id = @PlotId;";

            var businessResult = new BusinessResult();

            // Both out values start as Guid.Empty and stay so when the set is null, empty, or the
            // plot row isn't found.
            farmId = Guid.Empty;
            harvestYearId = Guid.Empty;

            if (plotIds != null && plotIds.Any())
            {
                using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeiling>(connect, businessResult))
                using (var command = session.CreateSqlCommand(loadPlotInfosQuery))
                {
                    // Clears any parameters first so the command carries exactly the domain id and
                    // the plot id.
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Only the plot returned first by the set's enumeration is looked up; the
                    // other ids have no effect on the out values.
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotIds.First()));

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        // At most one row is read; IsSuccess isn't checked before reading here.
                        if (dataReader.Read())
                        {
                            harvestYearId = dataReader.GetGuidValue("HarvestYearId");
                            farmId = dataReader.GetGuidValue("FarmId");
                        }
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// (Ref metier Pv_Pastures_LoadFertilizingCalculationElements)Charge les données particulières des parcelles à coté des plafonds dont la culture peut inclure les pâtures.
        /// Seules les parcelles correspondants aux critères sont retournées. La quantité d'engrais organiques provenant des animaux en pature est distribuée sur ces parcelles. 
        /// </summary>
        /// <param name="plotIds">Ids des parcelles</param>
        /// <param name="pasturePlotIds">(OUT) Id des parcelles des pâtures</param>
        /// <param name="connect">La connexion à la base.</param>
        /// <returns>
        /// Le resultat de la requête.
        /// </returns>
        public static BusinessResult<decimal> LoadIncludingPastures(HashSet<Guid> plotIds, out List<Guid> pasturePlotIds, ConnectBase connect)
        {
            // Sum of the surfaces of the selected plots, used as the divisor at the end.
            decimal surfaceTotale = 0;
            const string selectQuery = @"  SELECT 
                                PV.Plot.Id,
                                PV.Plot.Surface
                            FROM 
                                PV.Plot
                            WHERE 
                                PV.Plot.HarvestYearId = @HarvestYearId
                            AND 
                                PV.Plot.FarmId = @FarmId
                            AND 
                                PV.Plot.CropDestinationId IN (SELECT Id FROM @CropDestinationIds)
                            AND 
                                PV.Plot.DomainId = @DomainId;";
            var businessResult = new BusinessResult<decimal>();

            // Always a new list, so the out value is non-null even when nothing matches.
            pasturePlotIds = new List<Guid>();

            Guid farmId;
            Guid harvestYearId;
            // Campaign and farm come from one plot of plotIds; if none is found both stay
            // Guid.Empty and the query below runs with those empty ids.
            businessResult.Merge(GetHarvestYearAndFarm(plotIds, connect, out harvestYearId, out farmId));

            if (businessResult.IsSuccess)
            {
                using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeiling>(connect, businessResult))
                using (var selectCommand = session.CreateSqlCommand(selectQuery))
                {
                    selectCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    // Integer data values of the crop destinations whose plots are selected; three
                    // are added below.
                    var idList = new List<int>();

                    // Pâturage d''ilots en rotation spécifique ou champ temporaire : 
                    //localement intégré au calcul  -  *
                    //routines de traitement non modifiées  -  -
                    //calcul non fonctionnel  -   -
                    idList.Add(int.Parse(EnumHelper.GetDataValue(CropDestination.FieldInSpecificIlotRotation), CultureInfo.InvariantCulture));

                    // Fourrages  -  X
                    // pas de fonction en moyenne pluriannuelle  -  -
                    // hors plan de fumure  -   -
                    idList.Add(int.Parse(EnumHelper.GetDataValue(CropDestination.Forages), CultureInfo.InvariantCulture));

                    // Pâturages  -  X
                    // pas de fonction en moyenne pluriannuelle  -  -
                    // hors plan de fumure  -   -
                    idList.Add(int.Parse(EnumHelper.GetDataValue(CropDestination.Pastures), CultureInfo.InvariantCulture));

                    // The destination values are passed as an int table parameter for the
                    // CropDestinationId IN filter.
                    selectCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@CropDestinationIds", idList));

                    selectCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    selectCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));

                    using (DataAccessReaderResult dataReader = selectCommand.ExecuteReader())
                    {
                        // Every plot of the same campaign, farm and selected destinations is
                        // collected, including plots not in plotIds.
                        while (dataReader.Read())
                        {
                            pasturePlotIds.Add(dataReader.GetGuidValue("Id"));
                            surfaceTotale += dataReader.GetValue<decimal>("Surface");
                        }
                    }
                }
            }

            // With no matching plots, GetNTotalNotManageable is never called and Value is left
            // unassigned.
            if (pasturePlotIds.Any())
            {
                BusinessResult<decimal> nTotalNotManageableBr = GetNTotalNotManageable(harvestYearId, farmId, connect);
                businessResult.Merge(nTotalNotManageableBr);
                if (businessResult.IsSuccess)
                {
                    // Spreads the farm's non-manageable nitrogen over the plots' total surface
                    // scaled by 10000: a total surface of 50000 gives 5, and a total of 200 then
                    // gives 40; a total surface of 0 makes this decimal division throw
                    // DivideByZeroException.
                    businessResult.Value = nTotalNotManageableBr.Value / (surfaceTotale / 10000);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Ajoute un résumé de fertilisation pour une parcelle
        /// </summary>
        /// <param name="fertiCeilingSummaries">Previsions</param>
        /// <param name="plotId">id de la parcelle</param>
        /// <param name="fertiCeiling">Le plafond de fertilisation</param>
        /// <param name="intakeDoses">Les doses fertilisantes globales</param>
        internal static void AddFertiCeilingSummary(Dictionary<Guid, FertiCeilingSummaryCollection> fertiCeilingSummaries, Guid plotId, FertiCeiling.FertiCeiling fertiCeiling, IntakeDoseCollection intakeDoses)
        {
            // The summary collection of a plot is created on first use, so successive calls for
            // the same plot add to one collection.
            if (!fertiCeilingSummaries.ContainsKey(plotId))
            {
                fertiCeilingSummaries.Add(plotId, new FertiCeilingSummaryCollection());
            }

            fertiCeilingSummaries[plotId].Add(new FertiCeilingSummary
            {
                FertiCeiling = fertiCeiling,
                TotalIntakeDoses = intakeDoses
            });
        }

        /// <summary>
        /// (Ref metier Pv_Pastures_GetFertilizingElements) Récupère toutes les valeurs des components fertilisants de l'enumeration
        /// </summary>
        /// <returns>La liste de components fertilisants</returns>
        internal static List<FertiElements> GetFertiCeilingElements()
        {
            // Fixed list of six elements in this order; the method reads no database.
            return new List<FertiElements> { FertiElements.N, FertiElements.K, FertiElements.P, FertiElements.NG, FertiElements.KOrganic, FertiElements.POrganic };
        }

        /// <summary>
        /// (Ref metier Pv_Pastures_GetFertilizerKinds) Récupère toutes les valeurs de type d'engrais fertilisants de l'enumeration
        /// </summary>
        /// <returns>La liste de type d'engrais fertilisants</returns>
        internal static List<FertilizerKinds> GetFertiCeilingFertilizerKinds()
        {
            // Fixed list of the two fertilizer kinds, Mineral and Organic.
            return new List<FertilizerKinds> { FertilizerKinds.Mineral, FertilizerKinds.Organic };
        }

        /// <summary>
        /// (Ref metier Pv_Pastures_AddPastureIntakeDose)Ajoute uniquement sur certains plafonds s'ils répondent aux différentes conditions la matière organique provenant des pâtures fertilisant Azote.
        /// </summary>
        /// <param name="fertiElement">Element fertilisant</param>
        /// <param name="fertiCeiling">Plafond de fertilisation</param>
        /// <param name="fertiCeilingPlotIds">Liste d'Ids des parcelles</param>
        /// <param name="plotsIntakeDosesBr">Doses fertilisantes</param>
        /// <param name="pasturePlotIds">Ids des parcelles des pastures</param>
        /// <param name="actionStatus">Statue de l'action réelle ou simulée</param>
        /// <param name="fertilizerKind">Type de fertilisant</param>
        /// <param name="pastureBr">Tonnages Azote apportés par les animaux en pâture (Métromètre Pastures)</param>
        /// <param name="pastureCalculatedPlotIds">Ids des parcelle déjà utilisées pour les calculs des doses de pastures</param>
        /// <returns>Business result standard</returns>
        internal static BusinessResult AddPastureIntakeDose(FertiElements fertiElement, FertiCeiling.FertiCeiling fertiCeiling, List<Guid> fertiCeilingPlotIds,
            BusinessResult<Dictionary<Guid, IntakeDoseCollection>> plotsIntakeDosesBr, List<Guid> pasturePlotIds, ActionStatuses actionStatus, FertilizerKinds fertilizerKind, BusinessResult<decimal> pastureBr, List<Guid> pastureCalculatedPlotIds)
        {
            var businessResult = new BusinessResult();
            // The pasture value is added only for nitrogen (N) of organic kind, on a ceiling whose
            // IsPastureReturnIncluded is exactly 1, and only when pasture plots and a non-zero
            // pasture value exist.
            if (fertiElement == FertiElements.N && fertilizerKind == FertilizerKinds.Organic && fertiCeiling.IsPastureReturnIncluded == 1 && pasturePlotIds != null && pastureBr != null && pastureBr.Value != 0)
            {
                // Only plots that are both pasture plots and linked to this ceiling get the value.
                foreach (Guid fertiCeilingPlotId in pasturePlotIds.Intersect(fertiCeilingPlotIds))
                {
                    // pastureCalculatedPlotIds records plots that already got the value, so
                    // calling this for several ceilings adds it once per plot; passing null turns
                    // this check off and a plot can be raised once per call.
                    if (pastureCalculatedPlotIds == null || !pastureCalculatedPlotIds.Contains(fertiCeilingPlotId))
                    {
                        // The plot id must be a key of plotsIntakeDosesBr.Value, or the indexer
                        // throws KeyNotFoundException; HasFlag accepts a dose whose status is
                        // contained in actionStatus, and only the first matching dose is changed.
                        IntakeDose plotIntakeDose = plotsIntakeDosesBr.Value[fertiCeilingPlotId].FirstOrDefault(plotIntakeDose => actionStatus.HasFlag(plotIntakeDose.ActionStatus) && plotIntakeDose.FertiElements == fertiElement && plotIntakeDose.FertilizerKind == fertilizerKind);
                        if (plotIntakeDose != null)
                        {
                            // Changes the existing IntakeDose object in place, so the caller's
                            // dose collection sees the raised value.
                            plotIntakeDose.IntakeDoseValue += pastureBr.Value;

                            // A plot is recorded only when a dose was actually found and raised; a
                            // plot with no matching dose stays eligible for later calls.
                            if (pastureCalculatedPlotIds != null)
                            {
                                pastureCalculatedPlotIds.Add(fertiCeilingPlotId);
                            }
                        }
                    }
                }
            }

            // Nothing in this method writes to the returned result.
            return businessResult;
        }

        /// <summary>
        /// (Ref metier Pv_Pastures_GetNTotalNotManageable)Récupère la chargeNT(unités gros bétail pendant la période de presence sur la ferme/la surface) hors bâtiment et produit non géré
        /// </summary>
        /// <param name="harvestYearId">Id de la compagnes de stockage</param>
        /// <param name="farmId">Id de l'exploitation</param>
        /// <param name="connect">La connexion à la base.</param>
        /// <returns>La valeur de chargeNT</returns>
        public static BusinessResult<decimal> GetNTotalNotManageable(Guid harvestYearId, Guid farmId, ConnectBase connect)
        {
            // Value is only assigned when the SUM yields a number.
            var businessResult = new BusinessResult<decimal>();
            // ChargeNT gros animaux hors batiment
            string query = @"SELECT SUM(
(PV.AverageLivestock.Quantity * PV.AverageLivestock.N * PV.AverageLivestock.AttendanceTime/12) 
- (PV.AverageLivestock.Quantity * ISNULL(PV.AverageLivestock.NManageable, PV.AverageLivestock.N) * PV.AverageLivestock.BuildingPresence)/12
)
AS NTotalNotManageable
FROM PV.AverageLivestock
WHERE PV.AverageLivestock.FarmId = @FarmId
AND PV.AverageLivestock.HarvestYearId = @HarvestYearId
AND PV.AverageLivestock.DomainId = @DomainId;";
            using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeiling>(connect, businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // Clears parameters so the command carries exactly the domain, farm and
                    // campaign ids.
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        // SUM with no matching rows still returns one row, with NULL, which the
                        // HasValue check below leaves out.
                        if (dataReader.Read())
                        {
                            decimal? nvalue = dataReader.GetNullableValue<decimal>("NTotalNotManageable");
                            if (nvalue.HasValue)
                            {
                                businessResult.Value = nvalue.Value;
                            }
                        }
                    }
                }
            }

            return businessResult;
        }

        #endregion PASTURES

        #region CropComparison

        /// <summary>
        /// Charge d'une business result de liste de cultures conflictuels entre parcelle et plan de fumure
        /// </summary>
        /// <param name="ids">liste d'identifiants à contrôler</param>
        /// <param name="isPlotIds">si les ids correspond à des identifiants de parcelles ou des identifiants de FertiPlot</param>
        /// <param name="connect">connexion à la DB</param>
        /// <returns>Une BusinessResult d'une liste de cultures conflictuels</returns>
        public static BusinessResult<CropComparisonCollection> LoadCropComparaisons(List<Guid> ids, bool isPlotIds, ConnectBase connect)
        {
            // Value starts as an empty collection, so the early return below and a query with no
            // rows both return an empty list.
            BusinessResult<CropComparisonCollection> result = new BusinessResult<CropComparisonCollection>() {
                Value = new CropComparisonCollection()
            };
            // An empty id list returns at once without a query; a null list makes Any throw
            // ArgumentNullException.
            if (!ids.Any()) { return result; }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiPlot>(connect, result))
            {
                // LEFT JOINs on Harvest keep rows where either crop id is NULL, leaving the
                // matching crop name NULL in that case.
                string query = @"SELECT P.Id AS PlotId, FP.Id AS FertiPlotId, H_Plot.Name AS PlotCropName, H_FertiPlot.Name AS FertiPlotCropName
FROM PV.FertiPlot FP 
	INNER JOIN PV.Plot P ON FP.DomainId = P.DomainId AND FP.PlotId = P.Id
	LEFT JOIN PV.Harvest H_Plot ON H_Plot.DomainId = P.DomainId AND H_Plot.Id = P.CropId
	LEFT JOIN PV.Harvest H_FertiPlot ON H_FertiPlot.DomainId = FP.DomainId AND H_FertiPlot.Id = FP.CropId
WHERE ";
                // The same @Ids table filters either plot ids or FertiPlot ids, depending on
                // isPlotIds.
                if (isPlotIds) { query += "P.Id "; }
                else { query += "FP.Id "; }
                // FP.CropId <> P.CropId is never true when either side is NULL, so the two
                // explicit NULL cases are what catch a crop set on one side only; two NULLs aren't
                // a conflict.
                query += @"IN (SELECT Id FROM @Ids)
    AND (
            (FP.CropId IS NULL AND NOT P.CropId IS NULL)
            OR (NOT FP.CropId IS NULL AND P.CropId IS NULL)
            OR (FP.CropId <> P.CropId)
    )
    AND FP.DomainId = @DomainId";
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // One CropComparison per conflicting FertiPlot, carrying both ids and
                            // both crop names, either of which may be empty when its crop is
                            // missing.
                            CropComparison item = new CropComparison();
                            item.PlotId = SqlQueryService.GetGuidFromDataReader(dataReader, "PlotId");
                            item.FertiPlotId = SqlQueryService.GetGuidFromDataReader(dataReader, "FertiPlotId");
                            item.PlotCropName = SqlQueryService.GetStringFromDataReader(dataReader, "PlotCropName");
                            item.FertiPlotCropName = SqlQueryService.GetStringFromDataReader(dataReader, "FertiPlotCropName");
                            result.Value.Add(item);
                        }
                    }
                }
            }

            return result;
        }

        #endregion CropComparison
    }
}
