/*
 * Reads and writes fertilizer records and their per-harvest-year nutrient datasets in SQL Server,
 * on top of the shared supply service it derives from. LoadFertilizers builds a query from the
 * filter through BuildLoadQuery and its clause builders, with InitLoadParams binding the
 * parameters that text needs. It reads the PV.Fertilizer rows, then attaches component datasets
 * and supply-level descriptions in follow-up queries. Add, update and delete write the PV.Supply
 * side through the base class and the PV.Fertilizer, PV.FertilizerDataSet and, when the Lanlavik
 * domain's country code is "ES", PV.CuadernoFertilizerDataSet rows here, each inside a transaction
 * scope. After datasets are written, harvest years that lack one are filled by copying the nearest
 * later year, or else the nearest earlier one, and one cached unit-conversion table serves both
 * reads and writes of the nutrient values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using Microsoft.Data.SqlClient;
using System.Text;
using System.Globalization;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Core.Fertilizing.EffluentStock;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.List.HarvestYear;
using FertilizerDataKinds = Lanlavik.PV.Common.Supply.SupplyDataKinds;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>
    /// Service DAL
    /// </summary>
    public class FertilizerDalService : SupplyDalService
    {
        /// <summary>
        /// Constructeur
        /// </summary>
        public FertilizerDalService()
            : base(SyncConcept.Fertilizer)
        {
        }

        #region Load Fertilizer
        /// <summary>
        /// Charge la liste des fertilisants associée au service.
        /// </summary>
        /// <param name="fertilizerFilter">Critère de recherche des fertilisants.</param>
        /// <returns>Liste des fertilisants associée au service.</returns>
        public BusinessResult<FertilizerCollection> LoadFertilizers(FertilizerFilter fertilizerFilter)
        {
            //initialisation de la collection des fertilisants à charger 
            var result = new BusinessResult<FertilizerCollection> { Value = null };

            // Ids of fertilizers whose supply-level descriptions are fetched after the main read.
            // Rows read for UpdateLevelZero or OnlyLoadUsed are not queued, and the list is set to
            // null when the threshold is exceeded so that the supply step is skipped.
            List<Guid> supplyIdsToLoad = new List<Guid>();
            //Type de synchro à la volée à utiliser pour charger les éléments du count
            SyncAction syncActionToUse = SyncSqlQueryService.GetSyncAction();
            // Seuil des listes deroulantes
            int threshold = 0;

            // The connection stays open for the whole method: the threshold lookup, the main
            // reader and the per-fertilizer component reads all use it, while LoadSupplies at the
            // end is called without it.
            using (Connect connect = new Connect())
            {
                connect.Open();

                // The query text is built before the command exists, and InitLoadParams later
                // binds the parameters that text refers to. Any clause added to the builders needs
                // a matching parameter there, and the reverse.
                var commandText = BuildLoadQuery(fertilizerFilter, syncActionToUse);
                try
                {
                    using (SqlCommand cmd = connect.CreateSqlCommand(commandText))
                    {
                        //Si on est en level 8 ou que le filtre demande le respect du seuil on applique le seuil des listes deroulantes
                        if (fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync || (fertilizerFilter != null && fertilizerFilter.RespectThreshold))
                        {
                            // The threshold is read only for sync loads or when the filter asks
                            // for it; otherwise it stays 0, and that is the value CompleteQuery
                            // then receives. The lookup reports into its own result, which is
                            // merged so its violations reach the caller.
                            BusinessResult thresholdBr = new BusinessResult();
                            // Valeur du seuil
                            threshold = ThresholdService.GetThresholdValue(ThresholdConcept.GeneralThreshold, connect, thresholdBr);
                            result.Merge(thresholdBr);
                        }

                        // Initialize l'objet et l'ajout des parametres dans la requete sql
                        InitLoadParams(fertilizerFilter, syncActionToUse, cmd);

                        //icluding the management of paging and the threshold in the query if need
                        SqlQueryService.CompleteQuery(cmd, "PV.Fertilizer", "FertilizerId", threshold, fertilizerFilter);
                        // The collection is created only once the reader is open, so a
                        // SqlException raised before this point leaves Value null and skips the
                        // component step below.
                        using (SqlDataReader thisReader = cmd.ExecuteReader())
                        {
                            result.Value = new FertilizerCollection();
                            while (thisReader.Read())
                            {
                                // A row is kept for sync loads, and for other loads when the
                                // threshold is not requested or the collection holds no more than
                                // threshold items so far. Because the count is tested before the
                                // add, a threshold of 3 lets the collection reach 4 items, and a
                                // fifth row from the reader takes the error branch below.
                                if ((fertilizerFilter.FilterInfoLevels != FilterInfoLevels.LoadForSync && (fertilizerFilter == null || !fertilizerFilter.RespectThreshold || result.Value.Count <= threshold)) || fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync)
                                {
                                    // For UpdateLevelZero sync loads and OnlyLoadUsed loads only
                                    // the Id is filled; every other field keeps the value the new
                                    // object starts with.
                                    var tmpFertilizer = new Common.Supply.Fertilizer.Fertilizer();

                                    tmpFertilizer.Id = SyncSqlQueryService.GetEntityId<Guid>(thisReader, "FertilizerId");
                                    // Les seuls champs qui ont a faire remonter au synchro sont la FarmGroupId et le niveau national FertilizerId
                                    if (syncActionToUse != SyncAction.UpdateLevelZero && !fertilizerFilter.OnlyLoadUsed)
                                    {
                                        // The column names read here must match the SELECT list
                                        // built in BuildSelectLoadQuery.
                                        // FertilizingMaterialDetailsCode is the IsNull alias
                                        // there, which prefers the value of the national reference
                                        // row.
                                        tmpFertilizer.Description.FertiFertilizerId = SqlQueryService.GetNullableGuidFromDataReader(thisReader, "FertiFertilizerId");
                                        tmpFertilizer.Description.NitrogenFertilizerKindId = SqlQueryService.GetNullableIntFromDataReader(thisReader, "NitrogenFertilizerKindId");
                                        if (fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync || (fertilizerFilter.FertilizerInfoLevels & FertilizerInfoLevels.FarmGroupId) == FertilizerInfoLevels.FarmGroupId)
                                        {
                                            // FarmGroupId is in the SELECT list only under this
                                            // same condition (see BuildSelectLoadQuery), so the
                                            // two tests must change together.
                                            tmpFertilizer.Description.FarmGroupId = SqlQueryService.GetNullableGuidFromDataReader(thisReader, "FarmGroupId");
                                        }
                                        tmpFertilizer.CuadernoInfo = new FertilizerCuadernoInfo();
                                        tmpFertilizer.CuadernoInfo.SiexCode = SqlQueryService.GetStringFromDataReader(thisReader, "SiexCode");
                                        tmpFertilizer.CuadernoInfo.FertilizerMaterialId = SqlQueryService.GetNullableSmallIntFromDataReader(thisReader, "CuadernoFertilizerMaterialId");
                                        tmpFertilizer.CuadernoInfo.FertilizerMaterialSiexCode = SqlQueryService.GetStringFromDataReader(thisReader, "FertilizingMaterialDetailsCode");
                                        tmpFertilizer.Description.FertilizerTypeId = SqlQueryService.GetNullableSmallIntFromDataReader(thisReader, "FertilizerTypeId");
                                        tmpFertilizer.Description.IsStandardizedOrApproved = SqlQueryService.GetBoolFromDataReader(thisReader, "IsStandardizedOrApproved");
                                        tmpFertilizer.RecognitionId = SqlQueryService.GetNullableGuidFromDataReader(thisReader, "RecognitionId");
                                    }

                                    // Both branches add the fertilizer. They differ only in
                                    // whether its Id is queued for the supply-description step,
                                    // which OnlyLoadUsed and UpdateLevelZero loads skip.
                                    if (fertilizerFilter.OnlyLoadUsed)
                                    {
                                        result.Value.Add(tmpFertilizer);
                                    }
                                    else
                                    {
                                        result.Value.Add(tmpFertilizer);
                                        if (syncActionToUse != SyncAction.UpdateLevelZero)
                                        {
                                            supplyIdsToLoad.Add(tmpFertilizer.Id);
                                        }
                                    }
                                }
                                else if (fertilizerFilter.FilterInfoLevels != FilterInfoLevels.LoadForSync) // cas ou on ramene + d'enregistrements que le seuil on leve une erreur
                                {
                                    // On overflow the partial collection is dropped and
                                    // supplyIdsToLoad is nulled, so the component and supply steps
                                    // below are both skipped and the caller gets the
                                    // HasTooManyItems error. Sync loads never reach this branch,
                                    // because the test above always accepts their rows.
                                    result.Value = null;
                                    supplyIdsToLoad = null;
                                    result.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.Error); // lancement de l'erreur TooManyElement
                                    break;
                                }
                            }
                            if (fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync)
                            {
                                // For sync loads, the collection and the threshold are handed to
                                // SaveLastEntityId once every row has been read. Sync rows bypass
                                // the threshold test, so every row the reader returned is
                                // included.
                                SyncSqlQueryService.SaveLastEntityId(result.Value, item => item.Id, threshold);
                            }
                        }
                    }
                }
                catch (SqlException sqlEx)
                {
                    // SQL errors become business violations on the result instead of being
                    // rethrown. Value may then be null or partly filled, and the steps below still
                    // run on whatever was read.
                    new SqlDataExceptionHandlerFertilizer().Analyze(sqlEx, result);
                }
                if (result.Value != null)
                {
                    // ajout des composant
                    foreach (var fertilizer in result.Value)
                    {
                        // Component datasets are read with one query per fertilizer on the shared
                        // connection. Passing the filter lets LoadFertilizerComponentDataSets
                        // apply its unit-conversion rule.
                        if (fertilizerFilter.FertilizerInfoLevels.HasFlag(FertilizerInfoLevels.Components))
                        {
                            var result2 = this.LoadFertilizerComponentDataSets(fertilizer.Id, FertilizerComponentDataSetInfoLevels.FertilizerComponentDataSet, fertilizerFilter, connect);
                            result.Merge(result2);
                            if (result2.Value != null)
                            {
                                // Violations from the dataset read are merged into the result, but
                                // any datasets the read returned are still attached to the
                                // fertilizer.
                                fertilizer.ComponentDataSets.AddRange(result2.Value);
                            }
                        }
                    }
                }

                // Skipped when no Id was queued, or after a threshold overflow has nulled the
                // list.
                if (supplyIdsToLoad.IsNotNullOrEmpty())
                {
                    if (fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync || fertilizerFilter.FertilizerInfoLevels != FertilizerInfoLevels.None)
                    {
                        // Fertilizer info flags are mapped onto supply info flags, and a sync load
                        // requests all three groups. Example: SupplyDescription |
                        // RiskAndSafetyPhrasesDescription yields SupplyDescription |
                        // RiskAndSafetyPhrasesDescription | RiskAndSafetyPhrases, while
                        // ToxicityDescription stays off. RiskAndSafetyPhrasesDescription always
                        // brings RiskAndSafetyPhrases with it.
                        SupplyInfoLevels supplyInfoLevel = SupplyInfoLevels.None;
                        if ((fertilizerFilter.FertilizerInfoLevels & FertilizerInfoLevels.SupplyDescription) == FertilizerInfoLevels.SupplyDescription
                            || fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync)
                        {
                            supplyInfoLevel |= SupplyInfoLevels.SupplyDescription;
                        }
                        if ((fertilizerFilter.FertilizerInfoLevels & FertilizerInfoLevels.ToxicityDescription) == FertilizerInfoLevels.ToxicityDescription
                            || fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync)
                        {
                            supplyInfoLevel |= SupplyInfoLevels.ToxicityDescription;
                        }
                        if ((fertilizerFilter.FertilizerInfoLevels & FertilizerInfoLevels.RiskAndSafetyPhrasesDescription) == FertilizerInfoLevels.RiskAndSafetyPhrasesDescription
                            || fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync)
                        {
                            supplyInfoLevel |= SupplyInfoLevels.RiskAndSafetyPhrasesDescription;
                            supplyInfoLevel |= SupplyInfoLevels.RiskAndSafetyPhrases;
                        }

                        if (supplyInfoLevel != SupplyInfoLevels.None)
                        {
                            // One LoadSupplies call covers every queued Id, and the open
                            // connection is not passed to it.
                            var supplyResult = LoadSupplies(supplyIdsToLoad, supplyInfoLevel);
                            result.Merge(supplyResult);
                            var supplies = supplyResult.Value;
                            if (supplies != null)
                            {
                                // ToDictionary throws ArgumentException if LoadSupplies returns
                                // the same Id twice. Fertilizers without a matching supply keep
                                // their descriptions unset.
                                var suppliesDictionary = supplies.ToDictionary(item => item.Id);
                                foreach (var fertilizer in result.Value)
                                {
                                    if (syncActionToUse != SyncAction.UpdateLevelZero && suppliesDictionary.ContainsKey(fertilizer.Id))
                                    {
                                        var supply = suppliesDictionary[fertilizer.Id];
                                        if ((fertilizerFilter.FertilizerInfoLevels & FertilizerInfoLevels.SupplyDescription) == FertilizerInfoLevels.SupplyDescription
                                            || fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync)
                                        {
                                            // Only the groups requested by the flags are copied,
                                            // using the same tests that built supplyInfoLevel
                                            // above.
                                            fertilizer.SupplyDescription = supply.SupplyDescription;
                                        }
                                        if ((fertilizerFilter.FertilizerInfoLevels & FertilizerInfoLevels.ToxicityDescription) == FertilizerInfoLevels.ToxicityDescription
                                            || fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync)
                                        {
                                            fertilizer.ToxicityDescription = supply.ToxicityDescription;
                                        }
                                        if ((fertilizerFilter.FertilizerInfoLevels & FertilizerInfoLevels.RiskAndSafetyPhrasesDescription) == FertilizerInfoLevels.RiskAndSafetyPhrasesDescription
                                            || fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync)
                                        {
                                            // The risk and safety phrase lists are assigned into
                                            // the fertilizer's own RiskAndSafetyPhrasesDescription
                                            // object rather than replacing that object, so its
                                            // collections become the ones read from the supply.
                                            fertilizer.RiskAndSafetyPhrasesDescription.RiskPhrases = supply.RiskAndSafetyPhrasesDescription.RiskPhrases;
                                            fertilizer.RiskAndSafetyPhrasesDescription.SafetyPhrases = supply.RiskAndSafetyPhrasesDescription.SafetyPhrases;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Value is null when the main query failed before the reader opened or when the
            // threshold was exceeded; in both cases the violations are on the result.
            return result;
        }

        /// <summary>
        /// Initialize les paramètres liée à la requete de chargement
        /// </summary>
        /// <param name="fertilizerFilter">le filtre</param>
        /// <param name="syncAction">Le type de synchro à la volée à utiliser pour charger les éléments du count</param>
        /// <param name="cmd">commande sql</param>
        private static void InitLoadParams(
            FertilizerFilter fertilizerFilter,
            SyncAction syncAction,
            SqlCommand cmd)
        {
            // Parameters are cleared first, so the set bound below matches the text BuildLoadQuery
            // produced for the same filter and sync action.
            cmd.Parameters.Clear();

            // The DataKinds flag here chooses which factory provides the domain parameter.
            // BuildWhereNoSyncLoadQuery tests the separate FertilizerDataKinds property instead.
            if ((fertilizerFilter.DataKinds & DataKinds.Lanlavik) == DataKinds.Lanlavik)
            {
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
            }
            else
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            }

            // @LanlavikDomainId is always needed, by the RefFerti join in the FROM clause.
            cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

            // Non-sync loads mirror BuildWhereNoSyncLoadQuery: the by-Id levels bind
            // @FertilizerIds, and the other levels bind only the lists that clause can reference.
            if (fertilizerFilter.FilterInfoLevels != FilterInfoLevels.LoadForSync)
            {
                if (fertilizerFilter.LoadingLevel != LoadingLevel.LoadByFertilizerId && fertilizerFilter.LoadingLevel != LoadingLevel.LoadById)
                {
                    // @FarmGroupIds is bound for any non-empty list, while the where clause
                    // references it only for Farm data. An unused bound parameter does no harm,
                    // but a referenced one that is missing makes the command fail.
                    if (fertilizerFilter.DefaultFilterSettings?.FarmGroupIds != null && fertilizerFilter.DefaultFilterSettings.FarmGroupIds.Count != 0)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", fertilizerFilter.DefaultFilterSettings.FarmGroupIds));
                    }
                    // Kind ids and the name filter are only considered when FertilizerKinds is
                    // non-null, the same nesting the where clause uses. An empty kind list binds
                    // nothing and adds no kind condition.
                    if (fertilizerFilter.FertilizerFilterSettings.FertilizerKinds != null)
                    {
                        if (fertilizerFilter.FertilizerFilterSettings.FertilizerKinds.Any())
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SupplyKindIds", fertilizerFilter.FertilizerFilterSettings.FertilizerKinds));
                        }
                        if (fertilizerFilter.FertilizerFilterSettings.NameFiltering.IsNotNullOrEmpty())
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@NameFiltering", fertilizerFilter.FertilizerFilterSettings.NameFiltering));
                        }
                    }
                }
                else
                {
                    // filter.Ids is bound as it is; the matching clause restricts rows to these
                    // ids and ignores farm groups, kinds and name.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerIds", fertilizerFilter.Ids));
                }
            }
            else if (syncAction != SyncAction.UpdateLevelZero)
            {
                // In sync mode an explicit Id list takes precedence over farm groups.
                // BuildWhereSyncLoadQuery keeps the same precedence by returning right after it
                // writes the Id condition.
                if (fertilizerFilter.SyncFilter != null && fertilizerFilter.SyncFilter.IdsToLoad != null && fertilizerFilter.SyncFilter.IdsToLoad.Any())
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerIds", fertilizerFilter.SyncFilter.IdsToLoad));
                }
                else if (fertilizerFilter.SyncFilter != null && fertilizerFilter.SyncFilter.FarmGroupIds != null && fertilizerFilter.SyncFilter.FarmGroupIds.Any())
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", fertilizerFilter.SyncFilter.FarmGroupIds));
                }
                if (fertilizerFilter.OnlyLoadUsed)
                {
                    // For OnlyLoadUsed sync loads, @FarmGroupId takes the first default farm
                    // group, so DefaultFilterSettings must hold at least one farm group.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", fertilizerFilter.DefaultFilterSettings.FarmGroupIds[0]));
                }
            }
        }

        /// <summary>
        /// Construire la requete de chargement d'une listes de fertilisants en fonction du critère de recherche donné
        /// </summary>
        /// <param name="fertilizerFilter">Critère de recherche des fertilisants</param>
        /// <param name="syncAction">Le type de synchro à la volée à utiliser pour charger les éléments du count</param>
        /// <returns>la requete de chargement indiquée</returns>
        public static string BuildLoadQuery(FertilizerFilter fertilizerFilter, SyncAction syncAction)
        {
            // The clauses are appended in SELECT, FROM, WHERE order into one builder, and the
            // whole text ends with a single semicolon.
            StringBuilder sb = new StringBuilder();
            BuildSelectLoadQuery(fertilizerFilter, sb);
            BuildFromLoadQuery(sb);
            BuildWhereLoadQuery(fertilizerFilter, syncAction, sb);
            sb.Append(";");
            return sb.ToString();
        }

        /// <summary>
        /// Construire la clause Select de la requete de chargement d'une listes de fertilisants en fonction du critère de recherche donné
        /// </summary>
        /// <param name="fertilizerFilter"> Critère de recherche des fertilisants</param>
        /// <param name="sb">le string builder qui a la clause (created/verified)</param>
        private static void BuildSelectLoadQuery(FertilizerFilter fertilizerFilter, StringBuilder sb)
        {
            // The clause keywords in this query carry a leading @ (@SELECT, @FROM, @WHERE, @ORDER
            // BY), unlike the other queries in this class, and the text passes through
            // SqlQueryService.CompleteQuery before it runs. The FertilizingMaterialDetailsCode
            // column takes the national reference row's code, joined as RefFerti, and falls back
            // to this row's own code when that is null.
            sb.Append(@"@SELECT PV.Fertilizer.FertilizerId,
PV.Supply.Name,
PV.Fertilizer.FertiFertilizerId,
PV.Fertilizer.NitrogenFertilizerKindId,
PV.Fertilizer.SiexCode,
PV.Fertilizer.CuadernoFertilizerMaterialId,
PV.Fertilizer.FertilizerTypeId,
PV.Fertilizer.IsStandardizedOrApproved,
PV.Fertilizer.RecognitionId,
IsNull(RefFerti.FertilizingMaterialDetailsCode,PV.Fertilizer.FertilizingMaterialDetailsCode) as FertilizingMaterialDetailsCode ");

            // FarmGroupId is selected for sync loads or when the FarmGroupId info flag is set, the
            // same test LoadFertilizers applies before it reads the column.
            if (fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync || fertilizerFilter.FertilizerInfoLevels.HasFlag(FertilizerInfoLevels.FarmGroupId))
            {
                sb.Append(", PV.Fertilizer.FarmGroupId as FarmGroupId");
            }
        }

        /// <summary>
        /// Construire la clause FROM de la requete de chargement d'une listes de fertilisants en fonction du critère de recherche donné
        /// </summary>
        /// <param name="sb">la requete dont on va rajouter la clause (created/verified)</param>
        private static void BuildFromLoadQuery(StringBuilder sb)
        {
            // Supply rows are matched on Id, with either the fertilizer's domain or a null domain.
            // RefFerti is the PV.Fertilizer row of the Lanlavik domain whose id is the supply's
            // NationalSupplyId. Because this is a LEFT JOIN, fertilizers without a national
            // counterpart are kept, with null RefFerti columns.
            sb.Append(@"
                    @FROM PV.Fertilizer 
                        INNER JOIN PV.Supply ON (PV.Supply.Id = PV.Fertilizer.FertilizerId AND (PV.Supply.DomainId = PV.Fertilizer.DomainId OR PV.Supply.DomainId IS NULL))
                        LEFT JOIN PV.Fertilizer RefFerti ON RefFerti.FertilizerId = PV.Supply.NationalSupplyId AND RefFerti.DomainId = @LanlavikDomainId ");
        }

        /// <summary>
        /// Construire la clause WHERE de la requete de chargement d'une listes de fertilisants en fonction du critère de recherche donné
        /// </summary>
        /// <param name="fertilizerFilter">Critère de recherche des fertilisants</param>
        /// <param name="syncAction">Le type de synchro à la volée à utiliser pour charger les éléments du count</param>
        /// <param name="sb">la requete dont on va rajouter la clause (created/verified)</param>
        private static void BuildWhereLoadQuery(FertilizerFilter fertilizerFilter, SyncAction syncAction, StringBuilder sb)
        {
            // Only non-sync loads add the domain filter here. Sync loads get theirs from
            // BuildWhereSyncLoadQuery, and for UpdateLevelZero no domain filter is written at all.
            if (fertilizerFilter.FilterInfoLevels != FilterInfoLevels.LoadForSync)
            {
                sb.Append(" @WHERE   PV.Fertilizer.DomainId = @DomainId ");
            }
            // Only a by-kind load whose default settings ask for visible items filters on
            // IsVisible = 1; every other load takes the branch below.
            if (fertilizerFilter.FilterInfoLevels != FilterInfoLevels.LoadForSync && fertilizerFilter.LoadingLevel == LoadingLevel.LoadByFertilizerKind && fertilizerFilter.DefaultFilterSettings != null && fertilizerFilter.DefaultFilterSettings.DisplayOnlyVisibleInList)
            {
                sb.Append(" AND PV.Supply.IsVisible = 1 ");
            }

            else
            {
                // This condition accepts 1, 0 and null, so it lets rows through whatever IsVisible
                // holds. That includes supplies DeleteFertilizers has hidden because they were in
                // use.
                sb.Append(" AND (PV.Supply.IsVisible = 1 OR PV.Supply.IsVisible = 0 OR PV.Supply.IsVisible IS NULL) ");
            }

            if (fertilizerFilter.FilterInfoLevels != FilterInfoLevels.LoadForSync)
            {
                BuildWhereNoSyncLoadQuery(fertilizerFilter, sb);
            }
            else
            {
                BuildWhereSyncLoadQuery(fertilizerFilter, syncAction, sb);
            }

            // The used-supplies text comes from the shared supply service, given the OnlyLoadUsed
            // flag and the fertilizer category, and it is appended last.
            sb.Append(LoadSupplyBaseService.GetOnlyUsedSupplies(fertilizerFilter.OnlyLoadUsed, SupplyCategories.Fertilizer));
        }

        /// <summary>
        /// Appends the non-sync filters: the explicit id list for the by-Id levels, otherwise a
        /// farm-group scope plus kind and name filters, and then the name ordering. Scope examples
        /// with groups [g1]: Farm alone gives FarmGroupId IN (g1); Farm and Lanlavik gives IN (g1)
        /// OR FarmGroupId IS NULL; Lanlavik alone, or an empty group list, gives FarmGroupId IS
        /// NULL; neither kind with groups adds no scope condition.
        /// </summary>
        private static void BuildWhereNoSyncLoadQuery(FertilizerFilter fertilizerFilter, StringBuilder sb)
        {
            if (fertilizerFilter.LoadingLevel != LoadingLevel.LoadByFertilizerId && fertilizerFilter.LoadingLevel != LoadingLevel.LoadById)
            {
                //On ajoute la condition de filtering suivant le campagne national ou exploitation
                if ((fertilizerFilter.FertilizerDataKinds & FertilizerDataKinds.Farm) == FertilizerDataKinds.Farm
                    && fertilizerFilter.DefaultFilterSettings.FarmGroupIds.Any())
                {
                    // Farm data is restricted to the requested farm groups. When Lanlavik data is
                    // also requested, national rows (with a null FarmGroupId) are added.
                    sb.Append(" AND ((PV.Fertilizer.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)) ");
                    if ((fertilizerFilter.FertilizerDataKinds & FertilizerDataKinds.Lanlavik) == FertilizerDataKinds.Lanlavik)
                    {
                        sb.Append(" OR PV.Fertilizer.FarmGroupId IS NULL");
                    }
                    sb.Append(")");
                }
                else if ((fertilizerFilter.FertilizerDataKinds & FertilizerDataKinds.Lanlavik) == FertilizerDataKinds.Lanlavik || fertilizerFilter.DefaultFilterSettings.FarmGroupIds.Count == 0)
                {
                    sb.Append(" AND PV.Fertilizer.FarmGroupId IS NULL");
                }

                // Same nesting as InitLoadParams: with a null FertilizerKinds neither the kind
                // condition nor the name condition is written, even when NameFiltering is set.
                if (fertilizerFilter.FertilizerFilterSettings.FertilizerKinds != null)
                {
                    if (fertilizerFilter.FertilizerFilterSettings.FertilizerKinds.Count > 0)
                    {
                        sb.Append(" AND PV.Supply.SupplyKindId IN (SELECT id FROM @SupplyKindIds) ");
                    }
                    //On ajoute la condition de filtering
                    if (fertilizerFilter.FertilizerFilterSettings.NameFiltering.IsNotNullOrEmpty())
                    {
                        sb.Append(" AND PV.Supply.Name LIKE @NameFiltering ");
                    }
                }
            }
            else
            {
                // The by-Id levels ignore farm groups, kinds and name; @FertilizerIds is bound
                // from filter.Ids in InitLoadParams.
                sb.Append(" AND  PV.Fertilizer.FertilizerId IN (SELECT Id FROM @FertilizerIds) ");
            }
            // Every non-sync load is ordered by supply name.
            sb.Append(" @ORDER BY PV.Supply.Name");
        }

        /// <summary>
        /// Construire la clause WHERE de la requete de chargement d'une listes de fertilisants en fonction du critère de recherche donné
        /// </summary>
        /// <param name="fertilizerFilter">Critère de recherche des fertilisants</param>
        /// <param name="syncAction">Le type de synchro à la volée à utiliser pour charger les éléments du count</param>
        /// <param name="sb">la requete dont on va rajouter la clause (created/verified)</param>
        private static void BuildWhereSyncLoadQuery(FertilizerFilter fertilizerFilter, SyncAction syncAction, StringBuilder sb)
        {
            // For UpdateLevelZero this method writes nothing, so no domain, id or farm-group
            // condition is added. Otherwise the cases are: Ids present gives the domain plus the
            // id list; non-empty farm groups give the domain plus national rows or those groups;
            // an empty non-null group list gives national rows only; a null SyncFilter or null
            // groups gives the domain alone.
            if (syncAction != SyncAction.UpdateLevelZero)
            {
                sb.Append(" @WHERE PV.Fertilizer.DomainId = @DomainId ");
                if (fertilizerFilter.SyncFilter != null)
                {
                    if (fertilizerFilter.SyncFilter.IdsToLoad.IsNotNullOrEmpty())
                    {
                        sb.Append(" AND PV.Fertilizer.FertilizerId IN (SELECT Id FROM @FertilizerIds) ");
                        // Returning here keeps the farm-group condition off whenever ids are
                        // given, which matches InitLoadParams binding no @FarmGroupIds in that
                        // case.
                        return;
                    }

                    if (fertilizerFilter.SyncFilter.FarmGroupIds != null)
                    {
                        if (fertilizerFilter.SyncFilter.FarmGroupIds.Any())
                        {
                            // Sync loads restricted to farm groups always include the national
                            // rows, those with a null FarmGroupId, as well.
                            sb.Append(" AND (PV.Fertilizer.FarmGroupId IS NULL OR PV.Fertilizer.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)) ");
                            return;
                        }

                        sb.Append(" AND PV.Fertilizer.FarmGroupId IS NULL ");
                    }
                }
            }
        }

        #endregion

        #region Fertilizer Dataset

        /// <summary>
        /// Charger un listes de dataset de fertilisants d'un fertilisant
        /// </summary>
        public BusinessResult<FertilizerComponentDataSetCollection> LoadFertilizerComponentDataSets(
            Guid fertilizerId,
            FertilizerComponentDataSetInfoLevels fertilizerComponentDataSetInfoLevels,
            FertilizerFilter fertilizerFilter,
            Connect connect)
        {
            // Contrôle des parametres d'entrée
            ParameterHelper.CheckNullParameter(fertilizerId, "fertilizerId");
            ParameterHelper.CheckNullParameter(fertilizerComponentDataSetInfoLevels, "fertilizerComponentDataSetInfoLevels");

            // Value stays null when the unit-conversion lookup records a violation, because the
            // query is then not run.
            var result = new BusinessResult<FertilizerComponentDataSetCollection> { Value = null };

            // Rows are ordered by the harvest year's YearId through a LEFT JOIN. SQL Server puts
            // nulls first in ascending order, so a dataset without a harvest year comes before the
            // annual ones. ComponentDataUnitId comes from the supply kind and is the unit used for
            // conversion.
            const string commandTextConst =
                @"SELECT 
                                                            PV.FertilizerDataSet.Id,
                                                            PV.FertilizerDataSet.HarvestYearId,
                                                            PV.FertilizerDataSet.N,
                                                            PV.FertilizerDataSet.P2O5,
                                                            PV.FertilizerDataSet.K2O,
                                                            PV.FertilizerDataSet.CaO,
                                                            PV.FertilizerDataSet.MgO,
                                                            PV.FertilizerDataSet.SO3,
                                                            PV.FertilizerDataSet.Na2O,
                                                            PV.FertilizerDataSet.B,
                                                            PV.FertilizerDataSet.Cu,
                                                            PV.FertilizerDataSet.Zn,
                                                            PV.FertilizerDataSet.Mn,
                                                            PV.FertilizerDataSet.Fe,
                                                            PV.FertilizerDataSet.Mo,
                                                            PV.FertilizerDataSet.Co,
                                                            PV.FertilizerDataSet.OrganicMatter,
                                                            PV.FertilizerDataSet.DryMatter,
                                                            PV.FertilizerDataSet.C_N,
                                                            PV.FertilizerDataSet.NH4,
                                                            PV.FertilizerDataSet.LivestockOrigin,
                                                            PV_System.SupplyKind.ComponentDataUnitId
                                                        FROM PV.FertilizerDataSet 
                                                        INNER JOIN PV.Supply ON PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id
                                                        INNER JOIN PV_System.SupplyKind ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
                                                        LEFT OUTER JOIN PV.HarvestYear ON PV.HarvestYear.Id = PV.FertilizerDataSet.HarvestYearId
                                                        WHERE
                                                            PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND
                                                            PV.FertilizerDataSet.FertilizerSupplyId = @FertilizerSupplyId
                                                        ORDER BY PV.HarvestYear.YearId asc";

            // A connection supplied by the caller is used as it is and left open; otherwise one is
            // opened here and closed at the end of the transaction block.
            Connect cn = null;
            Guid unitComponentDataSetId = Guid.Empty;
            Dictionary<Guid, decimal> unitConversions = null;

            if (connect != null)
            {
                cn = connect;
            }
            else
            {
                cn = new Connect();
                cn.Open();
            }

            // With a null filter or UnitConversionMode.Never, the nutrient values are converted
            // from the reference unit using the conversion table; any other mode returns the
            // stored values unchanged. The table is fetched once per service instance through
            // GetUnitConversions.
            if (fertilizerFilter == null || fertilizerFilter.UnitConversionMode == UnitConversionMode.Never)
            {
                unitConversions = this.GetUnitConversions(cn, result);
            }

            if (!result.HasViolations())
            {
                // The read runs in a scope from TransactionScopeHelper, which is completed only
                // when no violation was recorded, including violations from the Cuaderno read
                // below.
                using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope())
                {
                    string commandText = commandTextConst;

                    try
                    {
                        using (SqlCommand cmd = cn.CreateSqlCommand(commandText))
                        {
                            cmd.Parameters.Clear();

                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerSupplyId", fertilizerId));

                            using (SqlDataReader thisReader = cmd.ExecuteReader())
                            {
                                result.Value = new FertilizerComponentDataSetCollection();
                                while (thisReader.Read())
                                {
                                    FertilizerComponentDataSet fertilizerComponentDataSet = new FertilizerComponentDataSet();
                                    fertilizerComponentDataSet.Id = SqlQueryService.GetGuidFromDataReader(thisReader, "Id");
                                    // An empty Guid read from HarvestYearId is turned into null,
                                    // the form yearless datasets take elsewhere in this class
                                    // (CheckAndUpdateFertilizerComponentDataSet,
                                    // AddMissingComponentDataSets).
                                    fertilizerComponentDataSet.HarvestYearId = SqlQueryService.GetGuidFromDataReader(thisReader, "HarvestYearId");
                                    if (fertilizerComponentDataSet.HarvestYearId == Guid.Empty)
                                    {
                                        fertilizerComponentDataSet.HarvestYearId = null;
                                    }
                                    // Every row belongs to one supply, so each row yields the same
                                    // unit id. The last value read is what LoadCuadernoContentSets
                                    // receives, and it keeps its initial value when there are no
                                    // rows.
                                    unitComponentDataSetId = SqlQueryService.GetGuidFromDataReader(thisReader, "ComponentDataUnitId");

                                    if (fertilizerFilter == null || fertilizerFilter.UnitConversionMode == UnitConversionMode.Never)
                                    {
                                        // Each of the fifteen nutrient columns is read with null
                                        // treated as zero and then converted from the reference
                                        // unit of ComponentDataUnitId. OrganicMatter, DryMatter,
                                        // C_N and LivestockOrigin below are never converted.
                                        fertilizerComponentDataSet.Description.N = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitComponentDataSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "N", decimal.Zero), unitConversions).Value;
                                        fertilizerComponentDataSet.Description.P2O5 = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitComponentDataSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "P2O5", decimal.Zero), unitConversions).Value;
                                        fertilizerComponentDataSet.Description.K2O = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitComponentDataSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "K2O", decimal.Zero), unitConversions).Value;
                                        fertilizerComponentDataSet.Description.CaO = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitComponentDataSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "CaO", decimal.Zero), unitConversions).Value;
                                        fertilizerComponentDataSet.Description.MgO = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitComponentDataSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "MgO", decimal.Zero), unitConversions).Value;
                                        fertilizerComponentDataSet.Description.SO3 = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitComponentDataSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "SO3", decimal.Zero), unitConversions).Value;
                                        fertilizerComponentDataSet.Description.Na2O = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitComponentDataSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "Na2O", decimal.Zero), unitConversions).Value;
                                        fertilizerComponentDataSet.Description.B = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitComponentDataSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "B", decimal.Zero), unitConversions).Value;
                                        fertilizerComponentDataSet.Description.Cu = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitComponentDataSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "Cu", decimal.Zero), unitConversions).Value;
                                        fertilizerComponentDataSet.Description.Zn = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitComponentDataSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "Zn", decimal.Zero), unitConversions).Value;
                                        fertilizerComponentDataSet.Description.Mn = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitComponentDataSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "Mn", decimal.Zero), unitConversions).Value;
                                        fertilizerComponentDataSet.Description.Fe = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitComponentDataSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "Fe", decimal.Zero), unitConversions).Value;
                                        fertilizerComponentDataSet.Description.Mo = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitComponentDataSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "Mo", decimal.Zero), unitConversions).Value;
                                        fertilizerComponentDataSet.Description.Co = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitComponentDataSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "Co", decimal.Zero), unitConversions).Value;
                                        fertilizerComponentDataSet.Description.NH4 = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitComponentDataSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "NH4", decimal.Zero), unitConversions).Value;
                                    }
                                    else
                                    {
                                        // Without conversion, the stored values are copied as they
                                        // were read, with nulls becoming zero.
                                        fertilizerComponentDataSet.Description.N = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "N", decimal.Zero);
                                        fertilizerComponentDataSet.Description.P2O5 = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "P2O5", decimal.Zero);
                                        fertilizerComponentDataSet.Description.K2O = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "K2O", decimal.Zero);
                                        fertilizerComponentDataSet.Description.CaO = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "CaO", decimal.Zero);
                                        fertilizerComponentDataSet.Description.MgO = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "MgO", decimal.Zero);
                                        fertilizerComponentDataSet.Description.SO3 = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "SO3", decimal.Zero);
                                        fertilizerComponentDataSet.Description.Na2O = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "Na2O", decimal.Zero);
                                        fertilizerComponentDataSet.Description.B = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "B", decimal.Zero);
                                        fertilizerComponentDataSet.Description.Cu = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "Cu", decimal.Zero);
                                        fertilizerComponentDataSet.Description.Zn = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "Zn", decimal.Zero);
                                        fertilizerComponentDataSet.Description.Mn = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "Mn", decimal.Zero);
                                        fertilizerComponentDataSet.Description.Fe = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "Fe", decimal.Zero);
                                        fertilizerComponentDataSet.Description.Mo = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "Mo", decimal.Zero);
                                        fertilizerComponentDataSet.Description.Co = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "Co", decimal.Zero);
                                        fertilizerComponentDataSet.Description.NH4 = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "NH4", decimal.Zero);
                                    }
                                    // OrganicMatter and DryMatter are stored multiplied by 10000
                                    // (see SetParametersForAddFertilizerDataSetCommand); for
                                    // example, a stored 2500 reads back as 0.25.
                                    fertilizerComponentDataSet.Description.OrganicMatter = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "OrganicMatter", decimal.Zero) / 10000;
                                    fertilizerComponentDataSet.Description.DryMatter = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "DryMatter", decimal.Zero) / 10000;
                                    // LivestockOrigin is the only value kept nullable; a missing
                                    // C_N becomes zero.
                                    fertilizerComponentDataSet.Description.LivestockOrigin = SqlQueryService.GetNullableDecimalFromDataReader(thisReader, "LivestockOrigin");
                                    fertilizerComponentDataSet.Description.C_N = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "C_N", decimal.Zero);

                                    result.Value.Add(fertilizerComponentDataSet);
                                }
                            }
                        }
                    }
                    catch (SqlException sqlEx)
                    {
                        new SqlDataExceptionHandlerFertilizer().Analyze(sqlEx, result);
                    }

                    if (IsCountrySpain())
                    {
                        // For a Spanish Lanlavik domain, the Cuaderno values are written onto
                        // these same dataset objects, matched by the Id they share with the
                        // PV.FertilizerDataSet rows. The conversion decision passed along uses the
                        // same rule as above.
                        var res = LoadCuadernoContentSets(fertilizerId, result.Value, cn, unitComponentDataSetId, unitConversions, fertilizerFilter == null || fertilizerFilter.UnitConversionMode == UnitConversionMode.Never);
                        result.Merge(res);
                    }

                    // A violation from either read keeps the scope from completing.
                    if (!result.HasViolations())
                    {
                        transaction.Complete();
                    }

                    // Only a connection opened by this method is closed here.
                    if (connect == null)
                    {
                        cn.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up the country code of the Lanlavik domain on every call and compares it with
        /// "ES". Callers use the result to decide whether the Cuaderno tables are read or written.
        /// </summary>
        private static bool IsCountrySpain()
        {
            PVDomainHelper.GetCountryFromLanlavikDomainId(SqlQueryService.GetLanlavikDomainId(), out string countryCode);
            return countryCode == "ES";
        }

        /// <summary>
        /// Rows are filtered by the current domain and the fertilizer's supply id. Each row's Id is
        /// matched against a PV.FertilizerDataSet Id; AddCuadernoContentSets and
        /// AddCuadernoFertilizerDataSet write Cuaderno rows with the Id of the matching dataset
        /// row.
        /// </summary>
        private const string LoadCuadernoContentSetsQuery =
            @"SELECT Id
      ,DomainId
      ,HarvestYearId
      ,OrganicN
      ,NitricN
      ,UreaN
      ,SolubleP2O5
      ,COT
        ,Cd
        ,Pb
        ,Ni
        ,Hg
        ,Cr
    FROM PV.CuadernoFertilizerDataSet
    WHERE DomainId = @DomainId
    AND FertilizerSupplyId = @FertilizerId;";

        /// <summary>
        /// Reads the Cuaderno rows of one fertilizer and writes their values onto the matching
        /// entries of contentSets, returning that same collection. Rows whose Id matches no entry
        /// are skipped. When needConversion is set, COT, NitricN, OrganicN, SolubleP2O5 and UreaN
        /// are converted from the reference unit of unitContentSetId, while Cd, Pb, Ni, Hg and Cr
        /// are always copied as stored.
        /// </summary>
        private static BusinessResult<FertilizerComponentDataSetCollection> LoadCuadernoContentSets(
            Guid fertilizerId,
            FertilizerComponentDataSetCollection contentSets,
            Connect connect,
            Guid unitContentSetId,
            Dictionary<Guid, decimal> unitConversions,
            bool needConversion)
        {
            BusinessResult<FertilizerComponentDataSetCollection> result = new BusinessResult<FertilizerComponentDataSetCollection>();
            // The session wraps the caller's connection together with result, and Complete is
            // called only while the result is still successful.
            using (DataAccessSession<SqlDataExceptionHandler<object>> cnSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand cmd = cnSession.CreateSqlCommand(LoadCuadernoContentSetsQuery))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", fertilizerId));
                    using (DataAccessReaderResult thisReader = cmd.ExecuteReader())
                    {
                        while (thisReader.Read())
                        {
                            Guid id = SqlQueryService.GetGuidFromDataReader(thisReader, "Id");
                            // This is a linear search per row using GuidHelper.IsEqual, so n
                            // datasets and m Cuaderno rows take up to n times m comparisons.
                            var contentSet = contentSets.FirstOrDefault(x => GuidHelper.IsEqual(id, x.Id));
                            if (contentSet != null)
                            {
                                if (needConversion)
                                {
                                    contentSet.CuadernoDescription.COT = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitContentSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "COT", decimal.Zero), unitConversions).Value;
                                    contentSet.CuadernoDescription.NitricN = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitContentSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "NitricN", decimal.Zero), unitConversions).Value;
                                    contentSet.CuadernoDescription.OrganicN = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitContentSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "OrganicN", decimal.Zero), unitConversions).Value;
                                    contentSet.CuadernoDescription.SolubleP2O5 = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitContentSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "SolubleP2O5", decimal.Zero), unitConversions).Value;
                                    contentSet.CuadernoDescription.UreaN = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitContentSetId, SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "UreaN", decimal.Zero), unitConversions).Value;
                                }
                                else
                                {
                                    contentSet.CuadernoDescription.COT = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "COT", decimal.Zero);
                                    contentSet.CuadernoDescription.NitricN = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "NitricN", decimal.Zero);
                                    contentSet.CuadernoDescription.OrganicN = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "OrganicN", decimal.Zero);
                                    contentSet.CuadernoDescription.SolubleP2O5 = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "SolubleP2O5", decimal.Zero);
                                    contentSet.CuadernoDescription.UreaN = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "UreaN", decimal.Zero);
                                }

                                contentSet.CuadernoDescription.Cd = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "Cd", decimal.Zero);
                                contentSet.CuadernoDescription.Pb = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "Pb", decimal.Zero);
                                contentSet.CuadernoDescription.Ni = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "Ni", decimal.Zero);
                                contentSet.CuadernoDescription.Hg = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "Hg", decimal.Zero);
                                contentSet.CuadernoDescription.Cr = SqlQueryService.GetDecimalFromDataReaderOrDefault(thisReader, "Cr", decimal.Zero);
                            }
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    cnSession.Complete();
                }
            }

            // contentSets is returned as Value even when the read failed, so callers keep the
            // datasets loaded before this step.
            result.Value = contentSets;
            return result;
        }

        /// <summary>
        /// Récupère les campagnes pour lesquelles aucun dataset de fertilisant n'existe
        /// </summary>
        private static BusinessResult<List<Guid>> GetMissingHarvestYear(FertilizerComponentDataSetCollection fertilizerComponentDataSets, Connect connect)
        {
            // Contrôle des parametres d'entrée
            ParameterHelper.CheckNullParameter(fertilizerComponentDataSets, "fertilizerComponentDataSets");
            ParameterHelper.CheckNullParameter(connect, "connect");

            // Value starts as an empty list, so a caller gets an empty list rather than null when
            // every year is covered.
            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>> { Value = new List<Guid>() };

            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope())
            {
                // Every harvest year of the current domain is read in YearId order and kept when
                // no dataset in the collection has that Id. Example: years A, B and C with
                // datasets for A and C return [B]. A yearless dataset matches no year, so it
                // covers none.
                const string commandText = @"SELECT PV.HarvestYear.Id 
                                                FROM PV.HarvestYear
                                                WHERE PV.HarvestYear.DomainId = @DomainId 
                                                ORDER BY PV.HarvestYear.YearId";
                try
                {
                    using (SqlCommand cmd = connect.CreateSqlCommand(commandText))
                    {
                        cmd.Parameters.Clear();

                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        using (SqlDataReader thisReader = cmd.ExecuteReader())
                        {
                            while (thisReader.Read())
                            {
                                Guid harvestYearId = SqlQueryService.GetGuidFromDataReader(thisReader, "Id");
                                bool exists = false;
                                foreach (var fertilizerComponentDataSet in fertilizerComponentDataSets)
                                {
                                    if (harvestYearId == fertilizerComponentDataSet.HarvestYearId)
                                    {
                                        exists = true;
                                    }
                                }
                                if (!exists)
                                {
                                    result.Value.Add(harvestYearId);
                                }
                            }
                        }
                    }
                }
                catch (SqlException sqlEx)
                {
                    new SqlDataExceptionHandlerFertilizer().Analyze(sqlEx, result);
                }

                if (!result.HasViolations())
                {
                    transaction.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// ajouter un listes de content set dans le cas d'un component fertilisant
        /// </summary>
        public BusinessResult CreateHarvestYearComponentDataSets(
            List<Guid> missingHarvestYearIds,
            Common.Supply.Fertilizer.Fertilizer fertilizer,
            Connect connect)
        {
            ParameterHelper.CheckNullParameter(missingHarvestYearIds, "missingHarvestYearIds");

            BusinessResult result = new BusinessResult();

            // harvestYearIds limits the neighbour search to years this fertilizer already has data
            // for, and HarvestYearId.Value is read for each dataset. With a null fertilizer the
            // list stays empty and is not bound, so any year of the domain can serve as the
            // source.
            List<Guid> harvestYearIds = new List<Guid>();

            if (fertilizer != null)
            {
                harvestYearIds.AddRange(fertilizer.ComponentDataSets.Select(item => item.HarvestYearId.Value));
            }

            // One session spans all the missing years. An SQL error for one year is recorded and
            // the loop moves on to the next, and the session completes only if no error was
            // recorded for any year.
            using (DataAccessSession<SqlDataExceptionHandlerFertilizer> cnSession = new DataAccessSession<SqlDataExceptionHandlerFertilizer>(connect, result))
            {
                foreach (Guid missingHarvestYearId in missingHarvestYearIds)
                {
                    try
                    {
                        //on récupère soit l'id de l'année suivante :
                        Guid destHarvestYearId = GetPreviousOrNextHarvestYearId(missingHarvestYearId, fertilizer, harvestYearIds, HarvsetYearPosition.After, cnSession.Connection, result);
                        // soit l'id de lannée précédente si l'année suivante n'existe pas
                        if (GuidHelper.IsNullOrEmpty(destHarvestYearId))
                        {
                            // Example: the fertilizer has data for 2020 and 2022, and 2021 is
                            // missing. The After search finds 2022, which becomes the source. Had
                            // the fertilizer data only for 2020, the After search would find
                            // nothing and this Before search would return 2020.
                            destHarvestYearId = GetPreviousOrNextHarvestYearId(missingHarvestYearId, fertilizer, harvestYearIds, HarvsetYearPosition.Before, cnSession.Connection, result);
                        }

                        if (fertilizer != null)
                        {
                            // With a fertilizer, the PV.Fertilizer row is locked through the sync
                            // context once per missing year, on the caller's connection.
                            SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.Fertilizer", new List<TableKeyColumn> { new TableKeyColumn { Name = "FertilizerId", Value = fertilizer.Id.ToString() } }, connect, result);
                        }
                        //on ajoute
                        AddFertilizerDataSet(fertilizer, destHarvestYearId, missingHarvestYearId, cnSession.Connection, result);
                        // The year found above is the copy source and the missing year is the
                        // target; AddFertilizerDataSet receives them as sourceHarvestYearId and
                        // destHarvestYearId in that order. The Cuaderno copy must come after it,
                        // because it takes its Ids from the PV.FertilizerDataSet rows just
                        // inserted for the target year.
                        if (IsCountrySpain())
                        {
                            AddCuadernoFertilizerDataSet(fertilizer, destHarvestYearId, missingHarvestYearId, cnSession.Connection, result);
                        }
                    }
                    catch (SqlException sqlEx)
                    {
                        new SqlDataExceptionHandlerFertilizer().Analyze(sqlEx, result);
                    }
                }

                if (result.IsSuccess)
                {
                    cnSession.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Permet de récupérer l'id de l'année dont on veut l'année précédente ou suivante
        /// </summary>
        private static Guid GetPreviousOrNextHarvestYearId(Guid harvestYearId, Common.Supply.Fertilizer.Fertilizer fertilizer, List<Guid> fertilizerYearIds, HarvsetYearPosition harvestYearPosition, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(harvestYearId, "harvestYearId");

            // Builds a TOP 1 query over the domain's harvest years, optionally limited to
            // @FertilizerYearIds, that compares YearId with the YearId of @HarvestYearId. After
            // uses > with ascending order and so finds the nearest later year; Before uses < with
            // descending order and so finds the nearest earlier one.
            string commandText =
                @"
SELECT TOP 1 Id
FROM PV.HarvestYear
WHERE PV.HarvestYear.DomainId = @DomainId ";
            if (fertilizer != null)
            {
                commandText +=
                    @"
AND PV.HarvestYear.Id IN (SELECT Id FROM @FertilizerYearIds)";
            }
            // Only the comparison operator and the sort direction are formatted into the text; the
            // ids stay parameters.
            commandText +=
                string.Format(CultureInfo.InvariantCulture,
                    @" 
AND PV.HarvestYear.YearId {0} (SELECT YearId FROM PV.HarvestYear
                            WHERE PV.HarvestYear.DomainId = @DomainId
                            AND PV.HarvestYear.Id = @HarvestYearId)
ORDER BY YearId {1};",
                    harvestYearPosition == HarvsetYearPosition.After ? ">" : "<",
                    harvestYearPosition == HarvsetYearPosition.After ? "ASC" : "DESC");

            // Keeps its initial value when no row matches. The caller tests it with
            // GuidHelper.IsNullOrEmpty to fall back to the other direction.
            Guid contiguousHarvestYears = Guid.Empty;

            // The session wraps the connection passed in and completes only while businessResult
            // is still successful, which also reflects errors the caller recorded earlier.
            using (DataAccessSession<SqlDataExceptionHandlerFertilizer> cnSession = new DataAccessSession<SqlDataExceptionHandlerFertilizer>(connect, businessResult))
            {
                using (SqlCommand cmd = connect.CreateSqlCommand(commandText))
                {
                    cmd.Parameters.Clear();

                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    if (fertilizer != null)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerYearIds", fertilizerYearIds));
                    }

                    using (SqlDataReader thisReader = cmd.ExecuteReader())
                    {
                        if (thisReader.HasRows)
                        {
                            thisReader.Read();
                            contiguousHarvestYears = SqlQueryService.GetGuidFromDataReader(thisReader, "Id");
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    cnSession.Complete();
                }
            }

            return contiguousHarvestYears;
        }

        /// <summary>
        /// Permet d'ajouter un nouveau fertilizerDataSet pour une année donnée à partir de l'année précédente ou suivante
        /// </summary>
        private static void AddFertilizerDataSet(
            Common.Supply.Fertilizer.Fertilizer fertilizer,
            Guid sourceHarvestYearId,
            Guid destHarvestYearId,
            ConnectBase connect,
            BusinessResult businessResult)
        {
            // The INSERT ... SELECT copies every PV.FertilizerDataSet row of the source year in
            // this domain whose supply kind is in GetOrganicSupplyKinds, giving each copy a new Id
            // and the target year. With a fertilizer only its rows are copied; with none, the rows
            // of every matching fertilizer are copied.
            const string commandTextConst =
                @"
INSERT INTO PV.FertilizerDataSet (
    Id,
    FertilizerSupplyId,
    DomainId,
    HarvestYearId,
    N,
    NH4,
    P2O5,
    K2O,
    CaO,
    MgO,
    SO3,
    Na2O,
    B,
    Cu,
    Zn,
    Mn,
    Fe,
    Mo,
    Co,
    OrganicMatter,
    DryMatter,
    C_N,
    LivestockOrigin
)
SELECT
    NEWID(), 
    FertilizerSupplyId,                                                                                   
    @DomainId,
    @HarvestYearId,
    N,
    NH4,
    P2O5,
    K2O,
    CaO,
    MgO,
    SO3,
    Na2O,
    B,
    Cu,
    Zn,
    Mn,
    Fe,
    Mo,
    Co,
    OrganicMatter,
    DryMatter,
    C_N,
    LivestockOrigin
FROM PV.FertilizerDataSet
INNER JOIN PV.Supply ON(PV.Supply.Id = PV.FertilizerDataSet.FertilizerSupplyId AND PV.Supply.DomainId = PV.FertilizerDataSet.DomainId)
WHERE PV.FertilizerDataSet.HarvestYearId = @ContiguousHarvestYearId
AND PV.Supply.SupplyKindId IN(SELECT id FROM @SupplyKindIds)
AND PV.FertilizerDataSet.DomainId = @DomainId";

            string commandText = commandTextConst;
            if (fertilizer != null)
            {
                commandText += @"
AND PV.FertilizerDataSet.FertilizerSupplyId = @FertilizerId";
            }

            using (DataAccessSession<SqlDataExceptionHandlerFertilizer> cnSession = new DataAccessSession<SqlDataExceptionHandlerFertilizer>(connect, businessResult))
            {
                using (SqlCommand cmd = connect.CreateSqlCommand(commandText))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // @HarvestYearId receives the target year and @ContiguousHarvestYearId the
                    // source year.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", destHarvestYearId));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ContiguousHarvestYearId", sourceHarvestYearId));
                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SupplyKindIds", GetOrganicSupplyKinds()));
                    if (fertilizer != null)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", fertilizer.Id));
                    }

                    // The row count is not checked, so a source year without matching rows inserts
                    // nothing and records no violation.
                    cmd.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    cnSession.Complete();
                }
            }
        }

        /// <summary>
        /// Permet d'ajouter un nouveau dataset Cuaderno pour une année donnée à partir de l'année précédente ou suivante
        /// </summary>
        private static void AddCuadernoFertilizerDataSet(
            Common.Supply.Fertilizer.Fertilizer fertilizer,
            Guid sourceHarvestYearId,
            Guid destHarvestYearId,
            ConnectBase connect,
            BusinessResult businessResult)
        {
            // Copies the Cuaderno rows of the source year into the target year. Each new row takes
            // the Id of the same fertilizer's PV.FertilizerDataSet row in the target year, so
            // AddFertilizerDataSet must already have run for that year. Without such a row, the
            // inner join drops the Cuaderno row. This keeps the shared Id that
            // LoadCuadernoContentSets matches on.
            const string commandTextConst =
                @"
INSERT INTO PV.CuadernoFertilizerDataSet (
    PV.CuadernoFertilizerDataSet.Id,
    PV.CuadernoFertilizerDataSet.DomainId,
    PV.CuadernoFertilizerDataSet.HarvestYearId,
    PV.CuadernoFertilizerDataSet.FertilizerSupplyId,
    PV.CuadernoFertilizerDataSet.OrganicN,
    PV.CuadernoFertilizerDataSet.NitricN,
    PV.CuadernoFertilizerDataSet.UreaN,
    PV.CuadernoFertilizerDataSet.SolubleP2O5,
    PV.CuadernoFertilizerDataSet.COT,
    PV.CuadernoFertilizerDataSet.Cd,
    PV.CuadernoFertilizerDataSet.Pb,
    PV.CuadernoFertilizerDataSet.Ni,
    PV.CuadernoFertilizerDataSet.Hg,
    PV.CuadernoFertilizerDataSet.Cr
)
SELECT
    PV.FertilizerDataSet.Id,                                                                                   
    @DomainId,
    @HarvestYearId,
    PV.CuadernoFertilizerDataSet.FertilizerSupplyId, 
    PV.CuadernoFertilizerDataSet.OrganicN,
    PV.CuadernoFertilizerDataSet.NitricN,
    PV.CuadernoFertilizerDataSet.UreaN,
    PV.CuadernoFertilizerDataSet.SolubleP2O5,
    PV.CuadernoFertilizerDataSet.COT,
    PV.CuadernoFertilizerDataSet.Cd,
    PV.CuadernoFertilizerDataSet.Pb,
    PV.CuadernoFertilizerDataSet.Ni,
    PV.CuadernoFertilizerDataSet.Hg,
    PV.CuadernoFertilizerDataSet.Cr
FROM PV.CuadernoFertilizerDataSet
INNER JOIN PV.Supply ON(PV.Supply.Id = PV.CuadernoFertilizerDataSet.FertilizerSupplyId AND PV.Supply.DomainId = PV.CuadernoFertilizerDataSet.DomainId)
INNER JOIN PV.FertilizerDataSet ON (PV.FertilizerDataSet.DomainId = PV.CuadernoFertilizerDataSet.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND PV.FertilizerDataSet.HarvestYearId = @HarvestYearId)
WHERE PV.CuadernoFertilizerDataSet.HarvestYearId = @ContiguousHarvestYearId
AND PV.Supply.SupplyKindId IN(SELECT id FROM @SupplyKindIds)
AND PV.CuadernoFertilizerDataSet.DomainId = @DomainId";

            string commandText = commandTextConst;
            if (fertilizer != null)
            {
                commandText += @"
AND PV.CuadernoFertilizerDataSet.FertilizerSupplyId = @FertilizerId";
            }

            using (DataAccessSession<SqlDataExceptionHandlerFertilizer> cnSession = new DataAccessSession<SqlDataExceptionHandlerFertilizer>(connect, businessResult))
            {
                using (SqlCommand cmd = connect.CreateSqlCommand(commandText))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", destHarvestYearId));
                    // As in AddFertilizerDataSet, @HarvestYearId is the target year and
                    // @ContiguousHarvestYearId the source year.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ContiguousHarvestYearId", sourceHarvestYearId));
                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SupplyKindIds", GetOrganicSupplyKinds()));
                    if (fertilizer != null)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", fertilizer.Id));
                    }

                    cmd.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    cnSession.Complete();
                }
            }
        }

        private static List<int> GetOrganicSupplyKinds()
        {
            List<int> organicSupplyKinds = new List<int>
                                               {
                                                   Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyKinds.MineralNitrogen), CultureInfo.CurrentCulture),
                                                   Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyKinds.AdvancedWorkOrganicFertilizer), CultureInfo.CurrentCulture),
                                                   Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyKinds.OrganicCommercial), CultureInfo.CurrentCulture)
                                               };
            return organicSupplyKinds;
        }

        #endregion

        #region Create Fertilizer
        /// <summary>
        /// Ajoute une liste de fertilisants.
        /// </summary>
        /// <param name="fertilizers">Liste des fertilisants.</param>
        /// <param name="fertilizerFilter">Critère de recherche des fertilisant.</param>
        public BusinessResult AddFertilizers(FertilizerCollection fertilizers, FertilizerFilter fertilizerFilter)
        {
            BusinessResult result = new BusinessResult();
            BusinessResult tmpResult;

            // Contrôle des parametres d'entrée
            ParameterHelper.CheckNullParameter(fertilizers, "fertilizers");
            ParameterHelper.CheckNullParameter(fertilizerFilter, "fertilizerFilter");
            SyncSqlQueryService.CheckSyncNullParameter(fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync);

            // RequiresNew gives this method its own transaction, independent of any ambient one.
            // When UpdateFertilizers calls it, its work therefore commits or rolls back separately
            // from the outer update.
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    //Specifique Fertilizer
                    const string commandText =
                        @"INSERT INTO PV.Fertilizer
                                                   (FertilizerId,                                                                                          
                                                    FarmGroupId,
                                                    FertiFertilizerId,
                                                    NitrogenFertilizerKindId,
                                                    SiexCode,
                                                    CuadernoFertilizerMaterialId,
                                                    FertilizerTypeId,
                                                    IsStandardizedOrApproved,
                                                    RecognitionId,
                                                    DomainId,
                                                    FertilizingMaterialDetailsCode)
                                            VALUES (@FertilizerId, 
                                                    @FarmGroupId,
                                                    @FertiFertilizerId, 
                                                    @NitrogenFertilizerKindId,  
                                                    @SiexCode,
                                                    @CuadernoFertilizerMaterialId,
                                                    @FertilizerTypeId,
                                                    @IsStandardizedOrApproved,
                                                    @RecognitionId,
                                                    @DomainId,
                                                    @FertilizingMaterialDetailsCode);";

                    // Each fertilizer is also added as a supply: the PV.Supply rows are written
                    // first through the base AddSupplies, and the PV.Fertilizer rows then reuse
                    // the same Id.
                    var supplies = new SupplyCollection();
                    supplies.Clear();
                    foreach (var tmpFertilizer in fertilizers)
                    {
                        supplies.Add(tmpFertilizer);
                    }

                    //Création de la collection fertilisant
                    tmpResult = AddSupplies(supplies, connect);
                    result.Merge(tmpResult);
                    // Returning before the scope is completed rolls back the supply inserts when
                    // any of them reported a violation.
                    if (result.HasViolations())
                    {
                        return result;
                    }

                    foreach (var fertilizer in fertilizers)
                    {
                        // Null entries are skipped here, although they were still added to the
                        // collection passed to AddSupplies above.
                        if (fertilizer != null)
                        {
                            try
                            {
                                using (SqlCommand cmd = connect.CreateSqlCommand(commandText))
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", fertilizer.Id));
                                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", fertilizer.Description.FarmGroupId));
                                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FertiFertilizerId", fertilizer.Description.FertiFertilizerId));
                                    cmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@NitrogenFertilizerKindId", fertilizer.Description.NitrogenFertilizerKindId));
                                    // SiexCode and FertilizingMaterialDetailsCode come from
                                    // CuadernoInfo, so every fertilizer added needs one.
                                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@SiexCode", fertilizer.CuadernoInfo.SiexCode, false));
                                    cmd.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@CuadernoFertilizerMaterialId", fertilizer.CuadernoInfo.FertilizerMaterialId));
                                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@FertilizingMaterialDetailsCode", fertilizer.CuadernoInfo.FertilizerMaterialSiexCode, false));
                                    cmd.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@FertilizerTypeId", fertilizer.Description.FertilizerTypeId));
                                    cmd.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsStandardizedOrApproved", fertilizer.Description.IsStandardizedOrApproved));
                                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@RecognitionId", fertilizer.RecognitionId));
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                    SyncSqlQueryService.UseContextInQuery(this.SyncConcept, cmd);
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException sqlEx)
                            {
                                // A failed insert ends the loop, leaving later fertilizers and
                                // this one's datasets unwritten. The violation keeps the scope
                                // from completing, so the earlier inserts roll back as well.
                                new SqlDataExceptionHandlerFertilizer().Analyze(sqlEx, fertilizer, result);
                                break;
                            }

                            // Datasets are normalised first, which leaves a mineral fertilizer
                            // with one yearless dataset, and then inserted. After that, any domain
                            // year they do not cover is filled by copying a neighbouring year.
                            if (fertilizer.ComponentDataSets.IsNotNullOrEmpty())
                            {
                                CheckAndUpdateFertilizerComponentDataSet(fertilizer);
                                tmpResult = AddFertilizerComponentDataSets(fertilizer.Id, fertilizer.ComponentDataSets, fertilizerFilter, connect);
                                result.Merge(tmpResult);
                                result.Merge(AddMissingComponentDataSets(fertilizer, connect));
                            }
                        }
                    }

                    if (!result.HasViolations())
                    {
                        transaction.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the fertilizer conversion table on first use and reuses it for the life of this
        /// instance. A table given to SetUnitConversions is returned instead of querying, and if
        /// the load leaves the field null, the next call queries again.
        /// </summary>
        private Dictionary<Guid, decimal> GetUnitConversions(ConnectBase connect, BusinessResult br)
        {
            if (this._unitConversions == null)
            {
                this._unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Fertilizer, connect, br);
            }

            return this._unitConversions;
        }

        /// <summary>
        /// Conversion table shared by every read and write in this instance; null means it has not
        /// been loaded yet.
        /// </summary>
        private Dictionary<Guid, decimal> _unitConversions = null;

        /// <summary>
        /// Replaces the cached table; passing null makes the next GetUnitConversions call query
        /// again.
        /// </summary>
        public void SetUnitConversions(Dictionary<Guid, decimal> value)
        {
            this._unitConversions = value;
        }

        /// <summary>
        /// Ajouter une liste de FertilizerComponentDataSet
        /// </summary>
        private BusinessResult AddFertilizerComponentDataSets(
            Guid fertilizerId,
            FertilizerComponentDataSetCollection fertilizerComponentDataSets,
            FertilizerFilter fertilizerFilter,
            Connect connect)
        {
            // Contrôle des parametres d'entrée
            ParameterHelper.CheckNullParameter(fertilizerId, "fertilizerId");
            ParameterHelper.CheckNullParameter(fertilizerComponentDataSets, "fertilizerComponentDataSets");
            ParameterHelper.CheckNullParameter(connect, "connect");

            var result = new BusinessResult();
            Guid unitComponentDataSetId = Guid.Empty;
            Dictionary<Guid, decimal> unitConversions = null;

            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope())
            {
                // Values are converted to the reference unit only when a filter is given with
                // UnitConversionMode.Never. Unlike LoadFertilizerComponentDataSets, a null filter
                // here means values are written as given.
                if (fertilizerFilter != null && fertilizerFilter.UnitConversionMode == UnitConversionMode.Never)
                {
                    unitConversions = this.GetUnitConversions(connect, result);
                }

                if (!result.HasViolations())
                {
                    // The unit comes from the supply kind of the fertilizer's PV.Supply row, which
                    // must already exist, as AddSupplies ensures for a new fertilizer.
                    unitComponentDataSetId = GetUnitComponentDataSetId(connect, fertilizerId, result);

                    const string commandText = @"INSERT INTO PV.FertilizerDataSet
                                                (Id,
                                                 FertilizerSupplyId,
                                                 DomainId,
                                                 HarvestYearId,
                                                 N,
                                                 P2O5,
                                                 K2O,
                                                 CaO,
                                                 MgO,
                                                 SO3,
                                                 Na2O,
                                                 B,
                                                 Cu,
                                                 Zn,
                                                 Mn,
                                                 Fe,
                                                 Mo,
                                                 Co,
                                                 OrganicMatter,
                                                 DryMatter,
                                                 C_N,
                                                 NH4,
                                                 LivestockOrigin
                                                 )
                                                VALUES 
                                                (@Id,
                                                 @FertilizerSupplyId,                                                 
                                                 @DomainId,
                                                 @HarvestYearId,
                                                 @N,
                                                 @P2O5,
                                                 @K2O,
                                                 @CaO,
                                                 @MgO,
                                                 @SO3,
                                                 @Na2O,
                                                 @B,
                                                 @Cu,
                                                 @Zn,
                                                 @Mn,
                                                 @Fe,
                                                 @Mo,
                                                 @Co,
                                                 @OrganicMatter,
                                                 @DryMatter,
                                                 @C_N,
                                                 @NH4,
                                                 @LivestockOrigin
                                                 )";

                    // Insertion stops at the first violation, including one recorded in an earlier
                    // iteration, and an SQL error also ends the loop; null entries are skipped.
                    foreach (FertilizerComponentDataSet fertilizerComponentDataSet in fertilizerComponentDataSets)
                    {
                        if (fertilizerComponentDataSet != null)
                        {
                            if (result.HasViolations())
                            {
                                break;
                            }

                            // A dataset without an Id gets a new Guid here, written back onto the
                            // object, so the Cuaderno insert below uses the same Id.
                            if (GuidHelper.IsNullOrEmpty(fertilizerComponentDataSet.Id))
                            {
                                fertilizerComponentDataSet.Id = Guid.NewGuid();
                            }

                            try
                            {
                                using (SqlCommand cmd = connect.CreateSqlCommand(commandText))
                                {
                                    SetParametersForAddFertilizerDataSetCommand(cmd, fertilizerComponentDataSet, fertilizerId, fertilizerFilter, unitComponentDataSetId, unitConversions);

                                    cmd.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException sqlEx)
                            {
                                new SqlDataExceptionHandlerFertilizer().Analyze(sqlEx, result);
                                break;
                            }
                        }
                    }

                    if (IsCountrySpain())
                    {
                        // The Cuaderno rows reuse each dataset's Id, which is what
                        // LoadCuadernoContentSets matches on; the same conversion rule as above is
                        // passed as needConversion.
                        result.Merge(AddCuadernoContentSets(fertilizerId, fertilizerComponentDataSets, fertilizerFilter != null && fertilizerFilter.UnitConversionMode == UnitConversionMode.Never, unitComponentDataSetId, unitConversions, connect));
                    }
                }

                if (!result.HasViolations())
                {
                    transaction.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Binds the insert parameters for one dataset. The fifteen nutrients are converted to the
        /// reference unit only when a filter is given with UnitConversionMode.Never. OrganicMatter
        /// and DryMatter are scaled by 10000, so 0.25 is stored as 2500 and
        /// LoadFertilizerComponentDataSets divides it back; C_N and LivestockOrigin are stored as
        /// given.
        /// </summary>
        private static void SetParametersForAddFertilizerDataSetCommand(SqlCommand addFertilizerDataSetCommand, FertilizerComponentDataSet fertilizerComponentDataSet, Guid fertilizerId,
            FertilizerFilter fertilizerFilter, Guid unitComponentDataSetId, Dictionary<Guid, decimal> unitConversions)
        {
            addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", fertilizerComponentDataSet.Id));
            addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FertilizerSupplyId", fertilizerId));
            // A null HarvestYearId is bound as a null year, the form a mineral fertilizer's single
            // dataset takes.
            addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", fertilizerComponentDataSet.HarvestYearId));
            addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            if (fertilizerFilter != null && fertilizerFilter.UnitConversionMode == UnitConversionMode.Never)
            {
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@N", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, fertilizerComponentDataSet.Description.N, unitConversions)));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@P2O5", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, fertilizerComponentDataSet.Description.P2O5, unitConversions)));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@K2O", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, fertilizerComponentDataSet.Description.K2O, unitConversions)));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CaO", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, fertilizerComponentDataSet.Description.CaO, unitConversions)));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MgO", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, fertilizerComponentDataSet.Description.MgO, unitConversions)));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SO3", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, fertilizerComponentDataSet.Description.SO3, unitConversions)));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Na2O", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, fertilizerComponentDataSet.Description.Na2O, unitConversions)));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@B", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, fertilizerComponentDataSet.Description.B, unitConversions)));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Cu", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, fertilizerComponentDataSet.Description.Cu, unitConversions)));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Zn", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, fertilizerComponentDataSet.Description.Zn, unitConversions)));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Mn", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, fertilizerComponentDataSet.Description.Mn, unitConversions)));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Fe", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, fertilizerComponentDataSet.Description.Fe, unitConversions)));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Mo", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, fertilizerComponentDataSet.Description.Mo, unitConversions)));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Co", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, fertilizerComponentDataSet.Description.Co, unitConversions)));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NH4", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, fertilizerComponentDataSet.Description.NH4, unitConversions)));
            }
            else
            {
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@N", fertilizerComponentDataSet.Description.N));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@P2O5", fertilizerComponentDataSet.Description.P2O5));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@K2O", fertilizerComponentDataSet.Description.K2O));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CaO", fertilizerComponentDataSet.Description.CaO));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MgO", fertilizerComponentDataSet.Description.MgO));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SO3", fertilizerComponentDataSet.Description.SO3));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Na2O", fertilizerComponentDataSet.Description.Na2O));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@B", fertilizerComponentDataSet.Description.B));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Cu", fertilizerComponentDataSet.Description.Cu));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Zn", fertilizerComponentDataSet.Description.Zn));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Mn", fertilizerComponentDataSet.Description.Mn));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Fe", fertilizerComponentDataSet.Description.Fe));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Mo", fertilizerComponentDataSet.Description.Mo));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Co", fertilizerComponentDataSet.Description.Co));
                addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NH4", fertilizerComponentDataSet.Description.NH4));
            }
            addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@OrganicMatter", fertilizerComponentDataSet.Description.OrganicMatter * 10000));
            addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DryMatter", fertilizerComponentDataSet.Description.DryMatter * 10000));
            addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@LivestockOrigin", fertilizerComponentDataSet.Description.LivestockOrigin));
            addFertilizerDataSetCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@C_N", fertilizerComponentDataSet.Description.C_N));
        }

        /// <summary>
        /// Reads the ComponentDataUnitId of the supply kind of the given supply, with no domain
        /// condition. The result keeps its initial value when the supply is missing, and an SQL
        /// error is recorded on businessResult instead of being thrown.
        /// </summary>
        private static Guid GetUnitComponentDataSetId(Connect connect, Guid fertilizerId, BusinessResult businessResult)
        {
            const string commandText =
                @"Select PV_System.SupplyKind.ComponentDataUnitId
                                                FROM PV_System.SupplyKind inner join PV.Supply on PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
                                                WHERE PV.Supply.Id = @fertilizerId";

            Guid unitComponentDataSetId = Guid.Empty;

            try
            {
                using (SqlCommand cmd = connect.CreateSqlCommand(commandText))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@fertilizerId", fertilizerId));

                    using (SqlDataReader thisReader = cmd.ExecuteReader())
                    {
                        if (thisReader.HasRows)
                        {
                            thisReader.Read();

                            unitComponentDataSetId = SqlQueryService.GetGuidFromDataReader(thisReader, "ComponentDataUnitId");
                        }
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                new SqlDataExceptionHandlerFertilizer().Analyze(sqlEx, businessResult);
            }

            return unitComponentDataSetId;
        }

        /// <summary>
        /// Fills the domain years a fertilizer has no dataset for, but only when at least one of
        /// its datasets has a harvest year. A fertilizer whose datasets are all yearless, such as a
        /// mineral one after CheckAndUpdateFertilizerComponentDataSet, is left alone. The datasets
        /// held in memory, not the stored rows, decide which years count as covered.
        /// </summary>
        private BusinessResult AddMissingComponentDataSets(Common.Supply.Fertilizer.Fertilizer fertilizer, Connect connect)
        {
            BusinessResult result = new BusinessResult();

            if (fertilizer.ComponentDataSets != null)
            {
                if (fertilizer.ComponentDataSets.Any(componentDataSet => componentDataSet.HarvestYearId.HasValue))
                {
                    BusinessResult<List<Guid>> tmpResult = GetMissingHarvestYear(fertilizer.ComponentDataSets, connect);
                    result.Merge(tmpResult);
                    if (tmpResult.Value.IsNotNullOrEmpty())
                    {
                        var result2 = CreateHarvestYearComponentDataSets(tmpResult.Value, fertilizer, connect);
                        result.Merge(result2);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Ajouter une liste de contentSet
        /// </summary>
        private static BusinessResult AddCuadernoContentSets(
            Guid fertilizerId,
            FertilizerComponentDataSetCollection contentSets,
            bool needConversion,
            Guid unitContentSetId,
            Dictionary<Guid, decimal> unitConversions,
            Connect connect)
        {
            // One command is reused for every dataset, with its parameters cleared and rebound
            // each time, and the dataset Id becomes the Cuaderno row Id. When needConversion is
            // set, OrganicN, NitricN, UreaN, SolubleP2O5 and COT are converted to the reference
            // unit, while Cd, Pb, Ni, Hg and Cr are stored as given.
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> cnSession =
                new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand cmd = cnSession.CreateSqlCommand(AddCuadernoDataSetQuery))
                {
                    foreach (FertilizerComponentDataSet contentSet in contentSets)
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", contentSet.Id));
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", contentSet.HarvestYearId));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerSupplyId", fertilizerId));
                        if (needConversion)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@OrganicN", CommonUnitRuleDalService.ConvertToReferenceUnit(unitContentSetId, contentSet.CuadernoDescription.OrganicN, unitConversions)));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NitricN", CommonUnitRuleDalService.ConvertToReferenceUnit(unitContentSetId, contentSet.CuadernoDescription.NitricN, unitConversions)));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@UreaN", CommonUnitRuleDalService.ConvertToReferenceUnit(unitContentSetId, contentSet.CuadernoDescription.UreaN, unitConversions)));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SolubleP2O5", CommonUnitRuleDalService.ConvertToReferenceUnit(unitContentSetId, contentSet.CuadernoDescription.SolubleP2O5, unitConversions)));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@COT", CommonUnitRuleDalService.ConvertToReferenceUnit(unitContentSetId, contentSet.CuadernoDescription.COT, unitConversions)));
                        }
                        else
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@OrganicN", contentSet.CuadernoDescription.OrganicN));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NitricN", contentSet.CuadernoDescription.NitricN));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@UreaN", contentSet.CuadernoDescription.UreaN));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SolubleP2O5", contentSet.CuadernoDescription.SolubleP2O5));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@COT", contentSet.CuadernoDescription.COT));
                        }

                        cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Cd", contentSet.CuadernoDescription.Cd));
                        cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Pb", contentSet.CuadernoDescription.Pb));
                        cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Ni", contentSet.CuadernoDescription.Ni));
                        cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Hg", contentSet.CuadernoDescription.Hg));
                        cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Cr", contentSet.CuadernoDescription.Cr));

                        cmd.ExecuteNonQuery();
                    }
                }

                if (result.IsSuccess)
                {
                    cnSession.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// The column list and parameter names must match those bound in AddCuadernoContentSets.
        /// </summary>
        private const string AddCuadernoDataSetQuery =
            @"INSERT INTO [PV].[CuadernoFertilizerDataSet]
           ([Id]
           ,[DomainId]
           ,[HarvestYearId]
           ,[FertilizerSupplyId]
           ,[OrganicN]
           ,[NitricN]
           ,[UreaN]
           ,[SolubleP2O5]
           ,[COT]
           ,[Cd]
           ,[Pb]
           ,[Ni]
           ,[Hg]
           ,[Cr])
     VALUES
           (@Id
           ,@DomainId
           ,@HarvestYearId
           ,@FertilizerSupplyId
           ,@OrganicN
           ,@NitricN
           ,@UreaN
           ,@SolubleP2O5
           ,@COT
           ,@Cd
           ,@Pb
           ,@Ni
           ,@Hg
           ,@Cr);";

        #endregion

        #region update Fertilizer
        /// <summary>
        /// Construit la requete de mise a jour d'un fertilisant
        /// </summary>
        /// <param name="isRNMode">Indique si le mode référentiel est actif</param>
        private static string GetUpdateQuery(bool isRNMode)
        {
            // The first statement rewrites this fertilizer's own row in the current domain.
            // RecognitionId is not in the SET list, so an update leaves it as stored, and
            // FertilizingMaterialDetailsCode is set only in RN mode.
            string commandText = @"UPDATE PV.Fertilizer
SET FarmGroupId = @FarmGroupId,
FertiFertilizerId = @FertiFertilizerId,
NitrogenFertilizerKindId = @NitrogenFertilizerKindId,
SiexCode = @SiexCode,
CuadernoFertilizerMaterialId = @CuadernoFertilizerMaterialId,
FertilizerTypeId = @FertilizerTypeId,
IsStandardizedOrApproved = @IsStandardizedOrApproved ";
            if (isRNMode)
            {
                commandText += " ,FertilizingMaterialDetailsCode = @FertilizingMaterialDetailsCode ";
            }
            commandText += "WHERE (FertilizerId = @FertilizerId) AND (DomainId = @DomainId);";
            // For a Spanish Lanlavik domain, a second statement copies SiexCode and
            // CuadernoFertilizerMaterialId to every PV.Fertilizer row whose supply names this
            // fertilizer as its NationalSupplyId. That statement has no domain condition, so it
            // reaches such rows in any domain.
            if (IsCountrySpain())
            {
                commandText += @" UPDATE PV.Fertilizer
                            SET SiexCode = @SiexCode
                                ,CuadernoFertilizerMaterialId = @CuadernoFertilizerMaterialId
                                
                            FROM PV.Fertilizer F
                            INNER JOIN PV.Supply S ON S.Id = F.FertilizerId
                            WHERE S.NationalSupplyId = @FertilizerId;";
            }
            return commandText;
        }

        /// <summary>
        /// Mise a jour d'une liste de fertilisants
        /// </summary>
        /// <param name="fertilizers">Liste de fertilisants</param>
        /// <param name="fertilizerFilter">Critère de recherche des fertilisants.</param>
        public BusinessResult UpdateFertilizers(FertilizerCollection fertilizers, FertilizerFilter fertilizerFilter)
        {
            // Contrôle des parametres d'entrée
            ParameterHelper.CheckNullParameter(fertilizers, "fertilizers");
            ParameterHelper.CheckNullParameter(fertilizerFilter, "fertilizerFilter");
            SyncSqlQueryService.CheckSyncNullParameter(fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync);

            // Outside sync, FertilizerInfoLevels is checked as a required parameter, since most
            // branches below test its flags.
            if (fertilizerFilter.FilterInfoLevels != FilterInfoLevels.LoadForSync)
            {
                ParameterHelper.CheckNullParameter(fertilizerFilter.FertilizerInfoLevels, "fertilizerFilter.FertilizerInfoLevels");
            }

            BusinessResult result = new BusinessResult();
            BusinessResult tmpResult;

            // RequiresNew makes the whole update a transaction of its own, separate from any
            // ambient one. It completes only when the result is still successful after every
            // fertilizer.
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    BusinessResult checkRNModeResult = new BusinessResult();
                    bool isRNMode = false;
                    // RN mode comes from the current rights unless a referential synchronisation
                    // is running, in which case it stays false and FertilizingMaterialDetailsCode
                    // is not updated. It is true when function "13" has any right other than None.
                    if (!SupplyDalService.InReferentialSynchronization)
                    {
                        isRNMode = ComputeRightDalService.GetFunctions(connect, checkRNModeResult, false).GetFunction("13").RightType != RightType.None;
                        result.Merge(checkRNModeResult);
                    }

                    // The text is built once and reused for every fertilizer.
                    string commandText = GetUpdateQuery(isRNMode);

                    foreach (var fertilizer in fertilizers)
                    {
                        try
                        {
                            if (fertilizer == null)
                            {
                                continue;
                            }

                            // The PV.Fertilizer row is rewritten only for sync calls or when the
                            // FarmGroupId flag is set. Otherwise the row is only locked through
                            // the sync context, which also confirms that it exists.
                            if (fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync || (fertilizerFilter.FertilizerInfoLevels & FertilizerInfoLevels.FarmGroupId) == FertilizerInfoLevels.FarmGroupId)
                            {
                                using (SqlCommand cmd = connect.CreateSqlCommand(commandText))
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", fertilizer.Id));
                                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", fertilizer.Description.FarmGroupId));
                                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FertiFertilizerId", fertilizer.Description.FertiFertilizerId));
                                    cmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@NitrogenFertilizerKindId", fertilizer.Description.NitrogenFertilizerKindId));
                                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@SiexCode", fertilizer.CuadernoInfo.SiexCode, false));
                                    cmd.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@CuadernoFertilizerMaterialId", fertilizer.CuadernoInfo.FertilizerMaterialId));
                                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@FertilizingMaterialDetailsCode", fertilizer.CuadernoInfo.FertilizerMaterialSiexCode, false));
                                    cmd.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@FertilizerTypeId", fertilizer.Description.FertilizerTypeId));
                                    cmd.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsStandardizedOrApproved", fertilizer.Description.IsStandardizedOrApproved));
                                    SyncSqlQueryService.UseContextInQuery(this.SyncConcept, cmd);
                                    // ExecuteNonQuery returns the rows changed by every statement
                                    // in the text, so with the Spanish second statement, 0 means
                                    // neither this row nor any derived row changed. Outside sync a
                                    // missing row is an error; in sync the fertilizer is inserted
                                    // through AddFertilizers, which uses its own transaction and
                                    // connection. Either way, the rest of this fertilizer's
                                    // processing is skipped.
                                    if (cmd.ExecuteNonQuery() == 0)
                                    {
                                        if (fertilizerFilter.FilterInfoLevels != FilterInfoLevels.LoadForSync)
                                        {
                                            result.EntitiesRef[fertilizer].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error, "Common.Message.ErrorEntityNotExist");
                                        }
                                        else
                                        {
                                            var fertilizers2Add = new FertilizerCollection();
                                            fertilizers2Add.Add(fertilizer);
                                            tmpResult = this.AddFertilizers(fertilizers2Add, fertilizerFilter);
                                            result.Merge(tmpResult);
                                        }

                                        continue;
                                    }
                                }
                            }
                            else if (
                                SyncSqlQueryService.LockRecordWithSyncContext(
                                    SyncConcept,
                                    "PV.Fertilizer",
                                    new List<TableKeyColumn>
                                        {
                                            new TableKeyColumn
                                                {
                                                    Name = "FertilizerId",
                                                    Value = fertilizer.Id.ToString()
                                                }
                                        },
                                    connect,
                                    result) == 0 // SI l'enregistrement existe pas => update impossible
                            )
                            {
                                // A lock count of 0 is treated as a missing row. Outside sync that
                                // is an error; in sync nothing is recorded and the steps below
                                // still run.
                                if (fertilizerFilter.FilterInfoLevels != FilterInfoLevels.LoadForSync)
                                {
                                    result.AddError(() => fertilizer, BusinessErrorKindsPV.EntityRef.NotExistError, "Common.Message.ErrorEntityNotExist");
                                }
                            }

                            // Each later step tests the accumulated result, so after one
                            // fertilizer fails, the remaining ones still get their PV.Fertilizer
                            // update or lock but skip the supply and dataset work.
                            if (!result.HasViolations())
                            {
                                if (fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync || (fertilizerFilter.FertilizerInfoLevels & FertilizerInfoLevels.SupplyDescription) == FertilizerInfoLevels.SupplyDescription)
                                {
                                    // User-data supplies are unlocked before the supply update
                                    // whenever supply descriptions are part of that update.
                                    tmpResult = this.UnlockUserDataSupplies(fertilizer, SupplyCategories.Fertilizer, connect);
                                    result.Merge(tmpResult);
                                }

                                if (!result.HasViolations())
                                {
                                    // Same flag mapping as in LoadFertilizers: a sync call
                                    // requests all three groups, and
                                    // RiskAndSafetyPhrasesDescription adds RiskAndSafetyPhrases.
                                    // Each fertilizer is passed to UpdateSupplies on its own, with
                                    // the filter's merge level.
                                    SupplyInfoLevels supplyInfoLevel = SupplyInfoLevels.None;
                                    if (fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync || fertilizerFilter.FertilizerInfoLevels != FertilizerInfoLevels.None)
                                    {
                                        if (fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync || (fertilizerFilter.FertilizerInfoLevels & FertilizerInfoLevels.SupplyDescription) == FertilizerInfoLevels.SupplyDescription)
                                        {
                                            supplyInfoLevel |= SupplyInfoLevels.SupplyDescription;
                                        }

                                        if (fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync || (fertilizerFilter.FertilizerInfoLevels & FertilizerInfoLevels.ToxicityDescription) == FertilizerInfoLevels.ToxicityDescription)
                                        {
                                            supplyInfoLevel |= SupplyInfoLevels.ToxicityDescription;
                                        }

                                        if (fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync || (fertilizerFilter.FertilizerInfoLevels & FertilizerInfoLevels.RiskAndSafetyPhrasesDescription) == FertilizerInfoLevels.RiskAndSafetyPhrasesDescription)
                                        {
                                            supplyInfoLevel |= SupplyInfoLevels.RiskAndSafetyPhrasesDescription;
                                            supplyInfoLevel |= SupplyInfoLevels.RiskAndSafetyPhrases;
                                        }
                                    }

                                    if (supplyInfoLevel != SupplyInfoLevels.None)
                                    {
                                        var fertilizers2Update = new SupplyCollection();
                                        fertilizers2Update.Add(fertilizer);
                                        tmpResult = this.UpdateSupplies(fertilizers2Update, supplyInfoLevel, fertilizerFilter.MergeLevel, connect);
                                        result.Merge(tmpResult);
                                    }
                                }
                            }

                            // Datasets are replaced only when the Components flag is set, and that
                            // holds for sync calls too, because this test does not look at
                            // FilterInfoLevels.
                            if (!result.HasViolations() && (fertilizerFilter.FertilizerInfoLevels & FertilizerInfoLevels.Components) == FertilizerInfoLevels.Components)
                            {
                                tmpResult = this.UpdateFertilizerComponentDataSet(fertilizer, fertilizerFilter, connect);
                                result.Merge(tmpResult);
                            }

                            if (!result.HasViolations())
                            {
                                // Missing years are filled after each successful fertilizer, even
                                // without the Components flag, from the datasets held in memory on
                                // the fertilizer.
                                result.Merge(this.AddMissingComponentDataSets(fertilizer, connect));
                            }
                        }
                        catch (SqlException sqlEx)
                        {
                            // An SQL error stops the loop, and the failed result keeps the
                            // transaction from completing.
                            new SqlDataExceptionHandlerFertilizer().Analyze(sqlEx, result);
                            break;
                        }
                    }

                    if (result.IsSuccess)
                    {
                        transaction.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces every dataset of one fertilizer and keeps the effluent stocks that use it in
        /// step. The stocks are read first, and each one's calculated and estimated productions are
        /// compared while the old datasets still exist. All datasets of the fertilizer are then
        /// deleted and the in-memory ones inserted, and stocks whose comparison returned true get
        /// UpdateEstimatedProduction.
        /// </summary>
        private BusinessResult UpdateFertilizerComponentDataSet(Common.Supply.Fertilizer.Fertilizer fertilizer, FertilizerFilter fertilizerFilter, Connect connect)
        {
            ParameterHelper.CheckNullParameter(fertilizer, "fertilizer");

            var result = new BusinessResult();
            BusinessResult tmpResult;

            SqlCommand cmd;
            SqlDataReader reader;
            List<Guid> effluentStockIds = new List<Guid>();
            Dictionary<Guid, bool?> effEstiProdToBeUpated = new Dictionary<Guid, bool?>();
            EffluentStockDalService effluentStockDalService = new EffluentStockDalService();

            const string commandTextGetEffluent =
               @"  SELECT PV.EffluentStock.Id AS EffluentStockId
                                                    FROM PV.EffluentStock
                                                    WHERE PV.EffluentStock.FertilizerId = @FertilizerId
                                                    AND PV.EffluentStock.DomainId = @DomainId;";

            using (cmd = connect.CreateSqlCommand(commandTextGetEffluent))
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", fertilizer.Id));

                using (reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        effluentStockIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "EffluentStockId"));
                    }
                }
            }
            // Comparison stops at the first failure; stocks that were not compared are absent from
            // the dictionary and are not updated later.
            foreach (Guid effluentStockId in effluentStockIds)
            {
                //Si on est pas dans une situation erreur on compare la production calculée à la production estimée
                if (!result.IsSuccess)
                {
                    break;
                }
                else
                {
                    effEstiProdToBeUpated[effluentStockId] = effluentStockDalService.CompareCalculatedProductionToEstimatedProduction(effluentStockId, connect, result);
                }
            }

            // The delete passes no harvest-year list, so the datasets of every year of this
            // fertilizer, and their Cuaderno rows, are removed.
            tmpResult = this.DeleteFertilizerComponentDataSets(new List<Guid> { fertilizer.Id }, null, connect);
            result.Merge(tmpResult);

            if (!result.HasViolations())
            {
                // With no datasets in memory, the fertilizer ends up with none stored.
                if (fertilizer.ComponentDataSets != null && fertilizer.ComponentDataSets.Count > 0)
                {
                    CheckAndUpdateFertilizerComponentDataSet(fertilizer);
                    tmpResult = this.AddFertilizerComponentDataSets(fertilizer.Id, fertilizer.ComponentDataSets, fertilizerFilter, connect);
                    result.Merge(tmpResult);
                }

                foreach (var element in effEstiProdToBeUpated)
                {
                    //Si on est pas dans une situation erreur on met a jour la production estimée
                    if (!result.IsSuccess)
                    {
                        break;
                    }
                    // A null comparison result and false both leave the stock's estimated
                    // production unchanged.
                    if (element.Value.HasValue)
                    {
                        if (element.Value.Value)
                        {
                            effluentStockDalService.UpdateEstimatedProduction(element.Key, connect, result);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// For a mineral supply kind, cuts the datasets down to the first one and clears its
        /// harvest year, so a mineral fertilizer stores a single yearless composition. Example:
        /// three annual datasets become one with HarvestYearId null, and a trace event is raised
        /// because there was more than one dataset or it was annual. The list needs at least one
        /// item, which both callers in this class check first; other kinds are left unchanged.
        /// </summary>
        public static void CheckAndUpdateFertilizerComponentDataSet(Common.Supply.Fertilizer.Fertilizer fertilizer)
        {
            if (FertilizerRule.IsMineralSupply(fertilizer.SupplyDescription.SupplyKindId))
            {
                if (fertilizer.ComponentDataSets.Count > 1 || fertilizer.ComponentDataSets[0].HarvestYearId != null)
                {
                    AddTraceToAnnualComponentDataSetOnMineralFertilizer(fertilizer, "PV.FertilizerDalService.CheckAndUpdateFertilizerComponentDataSet - fertilizer");
                }
                fertilizer.ComponentDataSets.RemoveRange(1, fertilizer.ComponentDataSets.Count - 1);
                fertilizer.ComponentDataSets[0].HarvestYearId = null;
            }
        }

        /// <summary>
        /// Records a trace event, under the given name, that carries the fertilizer's name and the
        /// current call stack; it is raised when CheckAndUpdateFertilizerComponentDataSet discards
        /// annual data.
        /// </summary>
        private static void AddTraceToAnnualComponentDataSetOnMineralFertilizer(Common.Supply.Fertilizer.Fertilizer fertilizer, string traceEventName)
        {
            TraceEventParameters parameters = new TraceEventParameters();
            parameters.SetProperty("Teneurs annualisées sur le fertilisant ", fertilizer.SupplyDescription.Name);
            parameters.SetProperty("CallStack", CommonRule.GetPVCallStack());
            Lanlavik.Diagnostics.Trace.TrackEvent(traceEventName, parameters);
        }

        #endregion

        #region Delete Fertilizer
        /// <summary>
        /// Permet de supprimer un listes de fertilisants
        /// </summary>
        /// <param name="fertilizerIds">liste supprimer fertilisants</param>
        /// <param name="fertilizerFilter">Critère de recherche des fertilisants</param>
        public BusinessResult DeleteFertilizers(List<Guid> fertilizerIds, FertilizerFilter fertilizerFilter)
        {
            ParameterHelper.CheckNullParameter(fertilizerIds, "fertilizerIds");
            ParameterHelper.CheckNullParameter(fertilizerFilter, "fertilizerFilter");
            SyncSqlQueryService.CheckSyncNullParameter(fertilizerFilter.FilterInfoLevels == FilterInfoLevels.LoadForSync);

            BusinessResult result = new BusinessResult();
            BusinessResult tmpResult;

            //Executions des requetes
            if (fertilizerIds.Count > 0)
            {
                List<Guid> usedFertilizerIds;
                List<Guid> unusedFertilizerIds;
                string commandTextUsed = string.Empty;
                string commandTextUnused = string.Empty;
                SqlCommand cmd;

                // An empty id list returns an empty result without opening a connection. Otherwise
                // each id is wrapped in a bare Fertilizer so FertilizerRuleService can report
                // which ones are in use.
                FertilizerCollection supplies = new FertilizerCollection();
                using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using (Connect connect = new Connect())
                    {
                        try
                        {
                            connect.Open();
                            //On récupere la liste des fertilisants deja utilisés
                            foreach (Guid fertilizerId in fertilizerIds)
                            {
                                supplies.Add(new Common.Supply.Fertilizer.Fertilizer { Id = fertilizerId });
                            }
                            // Fertilizers still in use are kept: each gets a UsingError warning,
                            // and its supply is hidden instead of deleted. Example: ids [a, b, c]
                            // with b in use hides b with a warning and deletes a and c.
                            usedFertilizerIds = new FertilizerRuleService().CheckFertilizerUsed(supplies, connect).Value;

                            foreach (Guid usedFertilizerId in usedFertilizerIds)
                            {
                                result.EntitiesRef[new Common.Supply.Fertilizer.Fertilizer { Id = usedFertilizerId }].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Warning);
                            }

                            //Liste des fertilisants non utilisés
                            unusedFertilizerIds = fertilizerIds.Except(usedFertilizerIds).ToList();
                            if (usedFertilizerIds.Any())
                            {
                                tmpResult = new BusinessResult();

                                //Lock des enregistrements pour la synchro et s'il on arrive pas a lock on envoie l'erreur
                                foreach (Guid usedFertilizerId in usedFertilizerIds)
                                {
                                    // Every used row is locked through the sync context first. A
                                    // failed lock returns at once, and leaving the scope
                                    // uncompleted rolls back everything done so far.
                                    SyncSqlQueryService.LockRecordWithSyncContext(
                                        SyncConcept,
                                        "PV.Fertilizer",
                                        new List<TableKeyColumn>
                                        {
                                            new TableKeyColumn
                                                {
                                                    Name = "FertilizerId",
                                                    Value = usedFertilizerId.ToString()
                                                }
                                        },
                                        connect,
                                        tmpResult);

                                    if (tmpResult.HasViolations())
                                    {
                                        result.Merge(tmpResult);
                                        return result;
                                    }
                                }

                                //Specifique Fertilizer
                                commandTextUsed =
                                    @"UPDATE PV.Supply
                                                                SET PV.Supply.IsVisible = 0
                                                                WHERE PV.Supply.Id IN (SELECT id FROM @usedFertilizerIds) AND
                                                                      PV.Supply.DomainId = @DomainId;";

                                // Hidden supplies are still returned by LoadFertilizers unless a
                                // by-kind load asks for visible items only.
                                using (cmd = connect.CreateSqlCommand(commandTextUsed))
                                {
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@usedFertilizerIds", usedFertilizerIds));
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            if (unusedFertilizerIds.Count > 0)
                            {
                                // Dependent rows go first: the datasets of every harvest year with
                                // their Cuaderno rows, then the IE concept settings that reference
                                // these fertilizers, then the PV.Fertilizer rows, and finally the
                                // supplies through the base DeleteSupplies.
                                tmpResult = DeleteFertilizerComponentDataSets(unusedFertilizerIds, null, connect);
                                result.Merge(tmpResult);

                                // DeleteIEConceptSettings runs in its own RequiresNew transaction
                                // and so commits independently of this one.
                                result.Merge(DeleteIEConceptSettings(unusedFertilizerIds, connect));

                                //Specifique fertilizer
                                commandTextUnused =
                                    @"DELETE FROM PV.Fertilizer
                                                                WHERE PV.Fertilizer.FertilizerId IN (SELECT Id FROM @unusedFertilizerIds)
                                                                  AND PV.Fertilizer.DomainId = @DomainId;";
                                using (cmd = connect.CreateSqlCommand(commandTextUnused))
                                {
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedFertilizerIds", unusedFertilizerIds));

                                    SyncSqlQueryService.UseContextInQuery(this.SyncConcept, cmd);
                                    cmd.ExecuteNonQuery();
                                }

                                tmpResult = DeleteSupplies(unusedFertilizerIds, connect);

                                result.Merge(tmpResult);
                            }

                            // UsingError warnings do not block the commit: the scope completes
                            // when no other violation is present, so used fertilizers end up
                            // hidden and unused ones deleted in the same call.
                            if (result.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) == null
                                || !result.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Any())
                            {
                                transaction.Complete();
                            }
                        }
                        catch (SqlException sqlEx)
                        {
                            // An SQL error is recorded and the scope is left uncompleted, which
                            // rolls back every step.
                            new SqlDataExceptionHandlerFertilizer().Analyze(sqlEx, result);
                        }
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Deletes the IE concept settings linked to the given fertilizers through
        /// PV.IEConceptSettingsDataSource. The settings ids are first collected into a table
        /// variable, so both deletes use the same set even after the data-source rows are gone. The
        /// collecting step has no domain condition, while both deletes keep to the current domain,
        /// and the method uses its own RequiresNew transaction.
        /// </summary>
        private static BusinessResult DeleteIEConceptSettings(List<Guid> unusedFertilizerIds, Connect connect)
        {
            var result = new BusinessResult();
            const string commandText = @"DECLARE @IEConceptSettingsIds TABLE (Id UNIQUEIDENTIFIER);
                             INSERT INTO @IEConceptSettingsIds SELECT IEConceptSettingsId FROM PV.IEConceptSettingsDataSource WHERE FertilizersupplyId IN (SELECT Id FROM @UnusedFertilizerIds)

                             DELETE FROM PV.IEConceptSettingsDataSource 
                                WHERE IEConceptSettingsId IN (SELECT Id FROM @IEConceptSettingsIds)
                                   AND DomainId = @DomainId
                             DELETE FROM PV.IEConceptSettings
                                WHERE Id IN (SELECT Id FROM @IEConceptSettingsIds)
                                    AND DomainId = @DomainId;";
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                try
                {
                    using (SqlCommand cmd = connect.CreateSqlCommand(commandText))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@UnusedFertilizerIds", unusedFertilizerIds));
                        cmd.ExecuteNonQuery();
                    }

                    if (result.IsSuccess)
                    {
                        transaction.Complete();
                    }
                }
                catch (SqlException sqlEx)
                {
                    new SqlDataExceptionHandlerFertilizer().Analyze(sqlEx, result);
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes the current domain's datasets filtered by fertilizer ids, harvest-year ids, or
        /// both combined with AND, then the Cuaderno rows under the same filters. A null list
        /// leaves that column unfiltered, an empty list matches no row, and two null lists raise an
        /// exception before any query. Example: [f1] with null years removes every year of f1;
        /// years [y1] alone removes y1 for all fertilizers.
        /// </summary>
        public BusinessResult DeleteFertilizerComponentDataSets(List<Guid> fertilizerIds, List<Guid> harvestYearIds, Connect connect)
        {
            ParameterHelper.CheckNullParameter(connect, "connect");

            if (fertilizerIds == null && harvestYearIds == null)
            {
                if (fertilizerIds == null)
                    throw new Exception(string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Common.Message.NullParameterError"), "fertilizerIds"));
                else
                    throw new Exception(string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Common.Message.NullParameterError"), "harvestYearIds"));
            }
            var result = new BusinessResult();

            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope())
            {
                try
                {
                    string commandText = @"DELETE
                                                        FROM PV.FertilizerDataSet
                                                        WHERE PV.FertilizerDataSet.DomainId = @DomainId";
                    if (fertilizerIds != null)
                    {
                        commandText += @" AND PV.FertilizerDataSet.FertilizerSupplyId IN (SELECT Id FROM @FertilizerIds)";
                    }

                    if (harvestYearIds != null)
                    {
                        commandText += @" AND PV.FertilizerDataSet.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)";
                    }
                    commandText += @";";

                    using (SqlCommand cmd = connect.CreateSqlCommand(commandText))
                    {
                        cmd.Parameters.Clear();

                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        if (fertilizerIds != null)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerIds", fertilizerIds));
                        }
                        if (harvestYearIds != null)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
                        }

                        cmd.ExecuteNonQuery();
                    }

                    // The Cuaderno delete runs inside this scope on the same connection, whatever
                    // the country, and its violations keep the scope from completing.
                    result.Merge(DeleteCuadernoContentSets(fertilizerIds, harvestYearIds, connect));

                    if (!result.HasViolations())
                    {
                        transaction.Complete();
                    }
                }
                catch (SqlException sqlEx)
                {
                    new SqlDataExceptionHandlerFertilizer().Analyze(sqlEx, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes the Cuaderno rows with the same filters as the PV.FertilizerDataSet delete. The
        /// text comes from GetDeleteCuadernoContentSetsQuery, and the parameters bound here must
        /// follow the same null tests it applies.
        /// </summary>
        private static BusinessResult DeleteCuadernoContentSets(List<Guid> fertilizerIds, List<Guid> harvestYearIds, Connect connect)
        {
            var result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> cnSession =
                new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                string commandText = GetDeleteCuadernoContentSetsQuery(fertilizerIds, harvestYearIds);
                using (DataAccessCommand cmd = cnSession.CreateSqlCommand(commandText))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    if (fertilizerIds != null)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerIds", fertilizerIds));
                    }

                    if (harvestYearIds != null)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
                    }

                    cmd.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    cnSession.Complete();
                }
            }

            return result;
        }

        private static string GetDeleteCuadernoContentSetsQuery(List<Guid> fertilizerIds, List<Guid> harvestYearIds)
        {
            string commandText = @"DELETE CF
FROM PV.CuadernoFertilizerDataSet CF
WHERE CF.DomainId = @DomainId";

            if (fertilizerIds != null)
            {
                commandText += @" AND CF.FertilizerSupplyId IN (SELECT Id FROM @FertilizerIds)";
            }

            if (harvestYearIds != null)
            {
                commandText += @" AND CF.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)";
            }
            commandText += @";";
            return commandText;
        }
        #endregion
    }
}
