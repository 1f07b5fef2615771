/*
 * Matches imported items (targets, operations, supplies and burying delays) against records
 * already in the database and writes the outcome back into each item of the list it was given.
 * Targets and operations are matched one name at a time through SearchValuesInAssociation, and all
 * lookups share one DataAccessSession. Supplies get a SQL query built from the allowed keys for
 * each item; it is tried first within the item's farm group and then among supplies with no group.
 * Burying delays are resolved either through their national reference id, which can create a local
 * copy, or by name. Each public method returns a BusinessResult whose Value is the input list,
 * updated in place, and whose errors are recorded in that result.
 */
using Lanlavik.PV.Common.List.Burrying;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Burrying;
using Microsoft.Data.SqlClient;
using System.Text;
using System.Transactions;

namespace Lanlavik.PV.Core.Import
{
    public partial class RecognitionDalService
    {
        #region TargetsRecognition

        /// <summary>
        /// Reconnaissance des interventions périphériques importées par rapport aux intervention déclarée (si l'association SearchRule le permet)
        /// </summary>
        /// <param name="datas">Liste des interventions périphériques à reconnaître</param>
        /// <param name="importId">identifiant de la transaction d'import en cours</param>
        /// <returns></returns>
        public BusinessResult<List<TargetRecognition>> TargetsRecognitionAsso(List<TargetRecognition> datas, Guid importId)
        {
            // Checked before any connection is obtained; an empty list still opens and completes a
            // session.
            ParameterHelper.CheckNullParameter(datas, "datas");

            // The connection comes from DalHelper and is handed to the session, which opens the
            // transaction that all lookups below share.
            Connect connect = DalHelper.GetConnectLocal(null);
            // bResult goes into the session and into every SearchValuesInAssociation call, so
            // errors from any item gather in one result and IsSuccess below reflects all of them.
            BusinessResult<List<TargetRecognition>> bResult = new BusinessResult<List<TargetRecognition>>();
            //  ouverture de transaction
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, bResult))
            {

                // Each item is updated in place, so the list returned in Value is the same
                // instance that was passed in.
                foreach (TargetRecognition targetReco in datas)
                {
                    // A new dictionary for each item, holding only the label under
                    // VAR_TARGET_NAME; the search uses this value with Concept.Target.
                    Dictionary<string, string> values = new Dictionary<string, string>();
                    //Reconnaissance fonctionnement distant ou fichier pour la cible -> reco par le nom
                    values.Add("VAR_TARGET_NAME", targetReco.AssociationLabel);
                    // The search runs on the session's own connection, cast to Connect, so every
                    // lookup stays inside the one transaction.
                    FindedAssociation findedAssociation = SearchValuesInAssociation(values, Concept.Target, importId, (Connect)dataAccessSession.Connection, bResult);
                    // A null result means no association matched this label.
                    if (findedAssociation != null)
                    {
                        targetReco.AssociationId = findedAssociation.AssociationId;
                        // BusinessId arrives as a string and is parsed with new Guid; a value not
                        // in GUID format throws FormatException here.
                        targetReco.BusinessId = new Guid(findedAssociation.BusinessId);
                        // The stored state is an integer cast directly to RecognitionState.
                        targetReco.State = (RecognitionState)findedAssociation.State;
                    }
                    else
                    {
                        // An unmatched item gets a fresh AssociationId, so two identical unmatched
                        // labels still get distinct ids; BusinessId is left as it was.
                        targetReco.AssociationId = Guid.NewGuid();
                        targetReco.State = RecognitionState.NotFounded;
                    }
                }

                // Complete is called only when no failure was recorded in bResult; otherwise the
                // session is disposed without it.
                if (bResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            // Value is set after the session is disposed and whatever the outcome, so callers get
            // the updated list together with any errors.
            bResult.Value = datas;

            return bResult;
        }

        #endregion TargetsRecognition

        #region OperationsRecognition

        /// <summary>
        /// Reconnaissance des interventions techniques importées par rapport aux intervention déclarée (si l'association SearchRule le permet)
        /// </summary>
        /// <param name="datas">Liste des interventions périphériques à reconnaître</param>
        /// <param name="importId">identifiant de la transaction d'import en cours</param>
        /// <returns></returns>
        public BusinessResult<List<OperationRecognition>> OperationsRecognitionAsso(List<OperationRecognition> datas, Guid importId)
        {
            // Same flow as the target recognition, but it matches on operation names.
            ParameterHelper.CheckNullParameter(datas, "datas");

            // The connection is obtained once and shared by every lookup through the session.
            Connect connect = DalHelper.GetConnectLocal(null);
            BusinessResult<List<OperationRecognition>> bResult = new BusinessResult<List<OperationRecognition>>();
            //  ouverture de transaction
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, bResult))
            {
                // Items are updated in place; the returned Value is the input list.
                foreach (OperationRecognition operationReco in datas)
                {
                    // A new dictionary for each item, holding the label under VAR_OPERATION_NAME
                    // for a search with Concept.Operation.
                    Dictionary<string, string> values = new Dictionary<string, string>();
                    //Reconnaissance fonctionnement distant ou fichier pour la cible -> reco par le nom
                    values.Add("VAR_OPERATION_NAME", operationReco.AssociationLabel);
                    // The lookup uses the session connection, so it takes part in the session's
                    // transaction.
                    FindedAssociation findedAssociation = SearchValuesInAssociation(values, Concept.Operation, importId, (Connect)dataAccessSession.Connection, bResult);

                    if (findedAssociation != null)
                    {
                        operationReco.AssociationId = findedAssociation.AssociationId;
                        // BusinessId is parsed from the string stored on the association.
                        operationReco.BusinessId = new Guid(findedAssociation.BusinessId);
                        operationReco.State = (RecognitionState)findedAssociation.State;
                    }
                    else
                    {
                        // No match: a new AssociationId is generated and the state becomes
                        // NotFounded, while BusinessId keeps its previous value.
                        operationReco.AssociationId = Guid.NewGuid();
                        operationReco.State = RecognitionState.NotFounded;
                    }
                }

                // The session is completed only if no lookup recorded an error.
                if (bResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            // The list is returned even on failure, so partially processed items are visible to
            // the caller.
            bResult.Value = datas;

            return bResult;
        }

        #endregion OperationsRecognition

        #region SuppliesRecognition

        /// <summary>
        /// Reconnaissance des intrants importés par rapport aux intrants des Fonctionnements importés  (si l'association SearchRule le permet)
        /// </summary>
        /// <param name="datas">Liste des intrants à reconnaître</param>
        /// <returns></returns>
        /// <param name="keys">Liste des clefs autorisées pour l'import des intants.</param>
        public BusinessResult<List<SupplyRecognition>> SuppliesRecognitionOrtho(List<SupplyRecognition> datas, List<string> keys)
        {
            // datas and keys are both checked before the transaction scope is created.
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            //  Données résultats
            BusinessResult<List<SupplyRecognition>> br = new BusinessResult<List<SupplyRecognition>>();

            // RequiresNew gives these reads a transaction of their own, separate from any ambient
            // one.
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                // The connection is opened inside the try, so an SqlException raised while opening
                // is also recorded in br.
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        // Items already Conclusive are skipped, so an earlier recognition result
                        // is kept.
                        foreach (SupplyRecognition currentReco in datas)
                        {
                            if (currentReco.State != RecognitionState.Conclusive)
                            {
                                // Le filtre EDI applique un recherche dans les ferties ayant un fgid identique a celui de la classification
                                SupplyRecognition res = SuppliesRecognitionOrthoGroup(currentReco.FarmGroupId, currentReco, keys, connect);
                                // On cherche dans les intrants s'il n'y a pas de recon
                                if (res.State == RecognitionState.NotFounded || res.State == RecognitionState.None)
                                {
                                    // The fallback uses Guid.Empty, which makes the query join on
                                    // FarmGroupId IS NULL, meaning supplies shared outside any
                                    // group. The helper returns the same object it was given, so
                                    // this call overwrites the state set by the first call.
                                    // Example: the group has no match, giving NotFounded; the
                                    // retry finds two supplies with no group, giving
                                    // NotConclusive. When FarmGroupId is itself empty, both calls
                                    // build the same query.
                                    res = SuppliesRecognitionOrthoGroup(Guid.Empty, currentReco, keys, connect);
                                }
                                // res refers to currentReco itself, so these assignments copy
                                // values onto the same object.
                                currentReco.State = res.State;
                                // Only a Conclusive result carries a BusinessId and UnitId;
                                // NotConclusive and NotFounded items keep their previous ids.
                                if (currentReco.State == RecognitionState.Conclusive)
                                {
                                    currentReco.BusinessId = res.BusinessId;
                                    currentReco.UnitId = res.UnitId;
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // Because the loop is inside the try, an SqlException ends processing:
                        // items after the failing one keep their incoming states, and the handler
                        // records the error in br.
                        SqlDataExceptionHandler<object> handler = new SqlDataExceptionHandler<object>();
                        handler.Analyze(ex, br);
                    }
                }
                transaction.Complete();
            }

            // The caller gets the input list back, updated in place.
            br.Value = datas;

            return br;
        }

        /// <summary>
        /// Compute the query with the key specified in parameter.
        /// </summary>
        /// <param name="farmGroup">fgId of the element.</param>
        /// <param name="currentReco">The current reco.</param>
        /// <param name="keys">The keys.</param>
        /// <returns>Query with the keys.</returns>
        private static string ComputeQuerySupplyWithKey(Guid farmGroup, SupplyRecognition currentReco, List<string> keys)
        {
            // queryKey gathers extra WHERE conditions and queryInner gathers JOIN clauses; both
            // are concatenated into the final statement.
            StringBuilder queryKey = new StringBuilder();
            StringBuilder queryInner = new StringBuilder();

            // A non-empty group restricts the category table to rows with that FarmGroupId, which
            // the caller binds as @FarmGroupId only in this case; an empty group restricts to rows
            // with no group.
            if (!Lanlavik.GuidHelper.IsNullOrEmpty(farmGroup))
            {
                #region Add filer from the fgId

                // Only the Fertilizer, OtherSupply and Seed categories add a join; for any other
                // category value no category table is joined, so the group filter has no effect.
                if (currentReco.SupplyCategory == (int)SupplyCategories.Fertilizer)
                {
                    queryInner.Append(" INNER JOIN [PV].Fertilizer On ([PV].Fertilizer.FertilizerId = Supply.Id AND [PV].Fertilizer.FarmGroupId = @FarmGroupId )");
                }
                else if (currentReco.SupplyCategory == (int)SupplyCategories.OtherSupply)
                {
                    queryInner.Append(" INNER JOIN [PV].OtherSupply On ([PV].OtherSupply.SupplyId = Supply.Id AND [PV].OtherSupply.FarmGroupId = @FarmGroupId )");
                }
                else if (currentReco.SupplyCategory == (int)SupplyCategories.Seed)
                {
                    queryInner.Append(" INNER JOIN [PV].Seed On ([PV].Seed.SeedId = Supply.Id AND [PV].Seed.FarmGroupId = @FarmGroupId ) ");
                }
                #endregion Add filer from the fgId
            }
            else
            {
                #region Add filter where fgId is null

                // These joins mirror the ones above, but with FarmGroupId IS NULL instead of a
                // parameter.
                if (currentReco.SupplyCategory == (int)SupplyCategories.Fertilizer)
                {
                    queryInner.Append(" INNER JOIN [PV].Fertilizer On ([PV].Fertilizer.FertilizerId = Supply.Id AND [PV].Fertilizer.FarmGroupId IS NULL )");
                }
                else if (currentReco.SupplyCategory == (int)SupplyCategories.OtherSupply)
                {
                    queryInner.Append(" INNER JOIN [PV].OtherSupply On ([PV].OtherSupply.SupplyId = Supply.Id AND [PV].OtherSupply.FarmGroupId IS NULL )");
                }
                else if (currentReco.SupplyCategory == (int)SupplyCategories.Seed)
                {
                    queryInner.Append(" INNER JOIN [PV].Seed On ([PV].Seed.SeedId = Supply.Id AND [PV].Seed.FarmGroupId IS NULL ) ");
                }
                #endregion Add filter where fgId is null
            }

            // Keys are applied in list order, so JOIN clauses appear in that order; keys the
            // switch does not handle add nothing.
            foreach (string key in keys)
            {
                //Selon la clef uitiliser un where différent dans la requette
                ComputeQuerySupplyKeys(currentReco, keys, queryKey, queryInner, key);
            }

            // Example: a Fertilizer item with group G, keys [VAR_SUPPLY_NAME] and a non-empty name
            // gives SELECT … FROM PV.Supply INNER JOIN [PV].Fertilizer On (… FarmGroupId =
            // @FarmGroupId ) WHERE (PV.Supply.DomainId = @DomainId) AND PV.Supply.Name = @Name
            // followed by the collate clause. Values are always passed as parameters; only fixed
            // fragments and GetCollate's text go into the statement.
            string queryKeySupply = "SELECT PV.Supply.Id, PV.Supply.UnitId, PV.Supply.SupplyKindId FROM PV.Supply " + queryInner + " WHERE (PV.Supply.DomainId = @DomainId) " + queryKey + ";";
            return queryKeySupply;
        }

        /// <summary>
        /// Computes the query supply keys.
        /// </summary>
        /// <param name="currentReco">The current reco.</param>
        /// <param name="keys">The keys.</param>
        /// <param name="queryKey">The query key.</param>
        /// <param name="queryInner">The query inner.</param>
        /// <param name="varKey">The var key.</param>
        private static void ComputeQuerySupplyKeys(SupplyRecognition currentReco, List<string> keys, StringBuilder queryKey, StringBuilder queryInner, string varKey)
        {
            // Each key adds a JOIN to queryInner, a condition to queryKey, or both; the keys
            // parameter is not read here.
            switch (varKey)
            {
                // An empty code matches supplies whose code is NULL or empty, whatever the
                // category; a non-empty code filters seeds only, through their variety code, and
                // adds no condition for other categories.
                case "VAR_SUPPLY_CODE":
                    // Gestion des semences qui n'ont pas le code variété
                    if (string.IsNullOrEmpty(currentReco.Code))
                    {
                        queryKey.Append(" AND (PV.Supply.Code IS NULL OR PV.Supply.Code='') ");
                    }
                    else
                    {
                        if (currentReco.SupplyCategory == (int)SupplyCategories.Seed)
                        {
                            // Relies on Seed being joined already; ComputeQuerySupplyWithKey adds
                            // that join for seeds whether or not a group is given.
                            queryInner.Append(" INNER JOIN PV.Variety ON (PV.Variety.VarietyId = Seed.VarietyId) ");
                            queryKey.Append(" AND PV.Variety.Code = @EDICode");
                        }
                    }
                    break;

                // A non-empty name must match exactly under the collation returned by GetCollate.
                case "VAR_SUPPLY_NAME":
                    if (!string.IsNullOrEmpty(currentReco.Name))
                        queryKey.Append(" AND PV.Supply.Name = @Name " + SqlQueryService.GetCollate());
                    else
                    {
                        if (currentReco.SupplyCategory == (int)SupplyCategories.Seed)
                        {
                            // A seed without a name is matched by prefix: @EDICodeLike is bound to
                            // Code + "%", so code "AB12" matches names such as "AB12" and "AB12
                            // xyz".
                            queryKey.Append(" AND PV.Supply.Name Like @EDICodeLike");
                        }
                        else
                        {
                            // For other categories without a name, only supplies whose name is
                            // NULL match.
                            queryKey.Append(" AND PV.Supply.Name Is NULL");
                        }
                    }
                    break;

                case "VAR_UNITKIND_UNITNAME":
                case "VAR_UNITKIND_UNITCODE":
                    // Both unit keys add the same join, which requires the supply's unit to have
                    // the kind code bound as @UnitKindCode by the caller.
                    queryInner.Append(" INNER JOIN PV.Unit ON (PV.Supply.UnitId = PV.Unit.Id AND PV.Unit.UnitKindCode = @UnitKindCode) ");
                    break;

                case "VAR_SUPPLYCATEGORY_ID":
                case "VAR_SUPPLYCATEGORY_KIND":
                case "VAR_SUPPLYKIND_NAME":
                    // All three category or kind keys add one join that compares the supply kind's
                    // category with @KindId, which the caller binds to SupplyCategory.
                    queryInner.Append(@" INNER JOIN PV_System.SupplyKind ON (PV.Supply.SupplyKindId = PV_System.SupplyKind.Id 
                                        AND PV_System.SupplyKind.SupplyCategoryId = @KindId)");
                    break;

                case "VAR_BOTANICALSPECIES_ID":
                case "VAR_BOTANICALSPECIES_NAME":
                    // Only seeds are filtered by botanical species; for other categories these
                    // keys add nothing.
                    if (currentReco.SupplyCategory == (int)SupplyCategories.Seed)
                    {
                        // The Harvest join is added once, whichever other keys are present, since
                        // the condition below refers to PV.Harvest.
                        if (!queryInner.ToString().Contains("INNER JOIN PV.Harvest "))
                        {
                            // The Harvest row is reached through the seed's VarietyId.
                            queryInner.Append(" INNER JOIN PV.Harvest ON (PV.Harvest.Id = PV.Seed.VarietyId) ");
                        }
                        // on recherche que des semences qui sont de l'espèce botanique spécifiée
                        queryKey.Append(" AND PV.Harvest.BotanicalSpeciesId = @BotanicalSpeciesId ");
                    }
                    break;
            }
        }

        /// <summary>
        /// Supplies reconnaissance process applying one group.
        /// </summary>
        /// <param name="farmGroup">Group of classifications under test.</param>
        /// <param name="currentReco">The current reco.</param>
        /// <param name="keys">The keys.</param>
        /// <param name="connect">Database connection.</param>
        /// <returns>The result of the recognition.</returns>
        private static SupplyRecognition SuppliesRecognitionOrthoGroup(Guid farmGroup, SupplyRecognition currentReco, List<string> keys, Connect connect)
        {
            // selectedReco holds the first row read; its values are copied onto currentReco only
            // when exactly one row is returned.
            SupplyRecognition selectedReco = null;
            // Counts the rows the query returns.
            int currentRcurrentRecoount = 0;
            // The query text is rebuilt on each call because it depends on the item's category,
            // name and code, and on the group.
            string queryKeySupply = ComputeQuerySupplyWithKey(farmGroup, currentReco, keys);

            using (SqlCommand command = connect.CreateSqlCommand(queryKeySupply))
            {
                // Every parameter any key might refer to is bound, whether or not this query's
                // text uses it; SQL Server ignores parameters the statement does not reference.
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@EDICode", currentReco.Code));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", currentReco.BotanicalSpeciesId));
                // @FarmGroupId is bound only when a group is given, matching the IS NULL branch
                // used for an empty group.
                if (!Lanlavik.GuidHelper.IsNullOrEmpty(farmGroup))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroup));
                }

                // Ce paramètre n'est utilisé que pour du libre-service
                if (currentReco.UnitKindId > 0 && currentReco.UnitKindId < 1000)
                {
                    // Only unit kind ids from 1 to 999 are cast to UnitKinds and turned into their
                    // string value.
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@UnitKindCode", Lanlavik.PV.Common.EnumHelperPV.StringValueOf((UnitKinds)currentReco.UnitKindId)));
                }
                else
                {
                    // Providing a meaningless value is better for not matching any unit.
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@UnitKindCode", "NOTFIND"));
                }
                // This is the same test the key builder uses, so the parameter bound here
                // (@EDICodeLike or @Name) is the one VAR_SUPPLY_NAME placed in the text.
                if (string.IsNullOrEmpty(currentReco.Name) && (currentReco.SupplyCategory == (int)SupplyCategories.Seed))
                {
                    // Cas particulier des semences qui sont identifiées uniquement à l'aide du code variété (plus d'info sur les TDM)
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@EDICodeLike", currentReco.Code + "%"));
                }
                else
                {
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", currentReco.Name));
                }
                // @KindId is the item's category, used by the supply kind join.
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@KindId", currentReco.SupplyCategory));
                // The state is reset before the query runs, so it never keeps an outcome from a
                // previous call.
                currentReco.State = RecognitionState.NotFounded;

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    currentRcurrentRecoount = 0;
                    selectedReco = new SupplyRecognition();
                    // Every row is read so that they can be counted, but only the first row's
                    // values are kept.
                    while (reader.Read())
                    {
                        //plusieurs orthographie d'intrants trouvée!!
                        currentRcurrentRecoount++;
                        if (currentRcurrentRecoount == 1)
                        {
                            selectedReco.BusinessId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                            selectedReco.UnitId = SqlQueryService.GetGuidFromDataReader(reader, "UnitId");
                            selectedReco.SupplyKind = SqlQueryService.GetInt32FromDataReader(reader, "SupplyKindId");
                            selectedReco.State = RecognitionState.Conclusive; //1 occurence trouvée
                        }
                    }
                    // Outcome by row count: 0 gives NotFounded; 1 gives Conclusive, with Id,
                    // UnitId and SupplyKind copied; 2 or more give NotConclusive and leave the ids
                    // untouched.
                    if (currentRcurrentRecoount == 0)
                        currentReco.State = RecognitionState.NotFounded; //aucune ortho trouvée
                    else if (currentRcurrentRecoount == 1)
                    {
                        currentReco.BusinessId = selectedReco.BusinessId; // 1 ortho trouvé
                        currentReco.UnitId = selectedReco.UnitId;
                        currentReco.SupplyKind = selectedReco.SupplyKind;
                        currentReco.State = selectedReco.State;
                    }
                    else
                        currentReco.State = RecognitionState.NotConclusive; //plusieurs ortho trouvées
                }
            }
            // Returns the same instance it received, now updated.
            return currentReco;
        }

        #endregion SuppliesRecognition

        #region BurryingDelaysRecognition

        /// <summary>
        /// Reconnaissance des délais d'enfouissement importés par rapport au référentiel national
        /// </summary>
        /// <param name="datas">Liste des délais d'enfouissement à reconnaître</param>
        /// <param name="keys">Liste des clefs autorisées pour l'import</param>
        /// <param name="functionManager">Gestionnaire des droits</param>
        /// <returns></returns>
        public static BusinessResult<List<BurryingDelayRecognition>> BurryingDelaysRecognitionRef(List<BurryingDelayRecognition> datas, List<string> keys, FunctionManagerBase functionManager)
        {
            // Both lists are checked before the session is opened.
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            // Errors from both the lookup and any creation of a local copy are recorded in this
            // one result.
            BusinessResult<List<BurryingDelayRecognition>> br = new BusinessResult<List<BurryingDelayRecognition>>();

            // The batch returns ResultCode 1 with the ids of local delays (in @DomainId) linked to
            // the national id, which can be several rows; 2 with a new id when the national delay
            // exists but no local item links to it; 3 with a new id when @NationalId is not found
            // in the reference domain.
            string query =
                @" -- Est-ce qu'un Delay d'enfouissement du RN correspond à l'élément qu'on recherche
                            IF EXISTS ( SELECT Id
                                    FROM PV.BurryingDelay
                                    WHERE DomainId = @LanlavikDomainId 
                                        AND PV.BurryingDelay.Id = @NationalId)
                                
                                BEGIN 
                                      -- On recherche alors si un item dossier est associé a celui du RN
                                    IF EXISTS ( SELECT Id 
                                                FROM Pv.BurryingDelay
                                                WHERE DomainId = @DomainId AND NationalId in (
                                                                                                SELECT Id
                                                                                                FROM PV.BurryingDelay
                                                                                                WHERE DomainId = @LanlavikDomainId 
                                                                                                    AND PV.BurryingDelay.Id = @NationalId))
                                        BEGIN
                                                -- Un item dossier a été trouvé à partir du RN, on renvoi donc son identifiant
                                                SELECT 1 as ResultCode, Id as ItemId
                                                FROM PV.BurryingDelay
                                                WHERE DomainId = @DomainId AND NationalId in (   SELECT Id
                                                                                                FROM PV.BurryingDelay
                                                                                                WHERE DomainId = @LanlavikDomainId 
                                                                                                    AND PV.BurryingDelay.Id = @NationalId)
                                        END
                                    ELSE
                                        BEGIN
                                                -- aucun item dossier lié à un itemdu RN  n'a été trouvé, il faut le créer avec le NationalId de celui du référentiel!
                                                SELECT 2 as ResultCode, NEWID() as ItemId     
                                        END
                                END
                            ELSE
                                BEGIN
                                    SELECT 3 as ResultCode, NEWID() as ItemId 
                                END ";

            //  ouverture de transaction
            using (DataAccessSession<SqlDataExceptionHandler<BurryingDelayRecognition>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<BurryingDelayRecognition>>(br))
            {
                // Each item is updated in place.
                foreach (BurryingDelayRecognition burryingDelayEntityReco in datas)
                {
                    //on previent la mise à jour de la référence de l'entity si celle ci à été identifié par les clef du RN
                    if (keys.Contains("VAR_BURRYINGDELAY_CODE") && !Lanlavik.GuidHelper.IsNullOrEmpty(burryingDelayEntityReco.NationalId))
                    {
                        // A command is created for each item within the session.
                        using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(query))
                        {
                            cmd.Parameters.Clear();
                            // The reference domain is bound as @LanlavikDomainId; the local domain
                            // comes from CreateDomainIdParameter, and the batch refers to it as
                            // @DomainId.
                            cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NationalId", burryingDelayEntityReco.NationalId));

                            // Execution de la requete
                            using (DataAccessReaderResult result = cmd.ExecuteReader())
                            {
                                // on passe la structure uniquement si on a un résultat
                                if (result.Read())
                                {
                                    // on regade si la structure n'existe pas, si on à le droit de la créer sinon on essayera d'autres pistes de recon (nom)
                                    if (DataReaderHelper.GetValue<int>(result, "ResultCode") == 2 && (FunctionManagerServerHelper.IsRightTypeCreation(functionManager, "37") || FunctionManagerServerHelper.IsRightTypeAddFromReferential(functionManager, "37")))
                                    {
                                        // Passing null lets the helper manage its own session with
                                        // RequiresNew, so the creation commits apart from this
                                        // session; it runs while the reader is still open.
                                        CreateBurryingDelayFromRN(burryingDelayEntityReco, br, null);
                                    }
                                    else
                                    {
                                        // For codes 1 and 3, and for code 2 without the right,
                                        // BusinessId is the ItemId from the batch.
                                        burryingDelayEntityReco.BusinessId = DataReaderHelper.GetGuidValue(result, "ItemId");
                                        if (DataReaderHelper.GetValue<int>(result, "ResultCode") == 1)
                                        {
                                            burryingDelayEntityReco.State = RecognitionState.Conclusive; //1 occurence trouvée
                                        }
                                        else
                                        {
                                            burryingDelayEntityReco.State = RecognitionState.NotFounded;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // No national id, or the code key not allowed: a new id and NotFounded.
                        burryingDelayEntityReco.BusinessId = Guid.NewGuid();
                        burryingDelayEntityReco.State = RecognitionState.NotFounded;
                    }
                }
                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            br.Value = datas;

            return br;
        }

        /// <summary>
        /// Création de delai d'enfouissement par le référentiel national
        /// </summary>
        /// <param name="burryingDelayEntityReco">résultat de la reconciliation à mettre à jour</param>
        /// <param name="br">business result à renseigner avec les erreurs eventuelles</param>
        /// <param name="connect">Si connexion fournie cette méthode gerera pas les transactions en interne ni les connexions, si null transaction et connexions en interne</param>
        private static void CreateBurryingDelayFromRN(BurryingDelayRecognition burryingDelayEntityReco, BusinessResult br, Data.ConnectBase connect)
        {
            // RequiresNew makes the creation commit or roll back on its own, regardless of the
            // caller's transaction.
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, TransactionScopeOption.RequiresNew, br))
            {
                BurryingDelayFilter filters = new BurryingDelayFilter();

                // The filter loads local data at the shared level, limited below to visible items.
                filters.DataKinds = DataKinds.Local;
                filters.FilterInfoLevels = FilterInfoLevels.Shared;

                // on force le filtre à ne lire que les elements visible
                filters.DefaultFilterSettings = new DefaultFilterSettings { DisplayOnlyVisibleInList = true };

                var burryingDelayDal = new BurryingDelayDalService();
                // Loads the whole filtered list and then searches it in memory for the item whose
                // Id equals the national id.
                var burryingDelays = burryingDelayDal.LoadBurryingDelays(filters, br);
                // If nothing matches, the recognition item is left unchanged and nothing is
                // created.
                var entityRef = burryingDelays.FirstOrDefault(o => o.Id == burryingDelayEntityReco.NationalId);

                if (entityRef != null)
                { // on recupère l'element du référentiel, on crée l'element local avec le même nom et la même référence nationale
                    // The local copy takes the reference item's name and id as its NationalId, and
                    // is marked visible.
                    BurryingDelay burryingDelay = new BurryingDelay
                    {
                        Id = Guid.NewGuid(),
                        Name = entityRef.Name,
                        NationalId = entityRef.Id,
                        IsVisible = 1
                    };

                    // creation du burryingDelay
                    burryingDelayDal.AddBurryingDelays(filters, new BurryingDelayCollection { burryingDelay }, br);

                    // The recognition item now points to the new local delay and is marked
                    // Conclusive.
                    burryingDelayEntityReco.BusinessId = burryingDelay.Id;
                    burryingDelayEntityReco.Name = burryingDelay.Name;
                    burryingDelayEntityReco.NationalId = entityRef.Id;
                    burryingDelayEntityReco.State = RecognitionState.Conclusive;
                }

                // The session is completed only if br holds no error, including errors from
                // earlier work on the same result.
                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>
        /// Reconnaissance des délais d'enfouissement importés par leur orthographe
        /// </summary>
        /// <param name="datas">Liste des délais d'enfouissement à reconnaître</param>
        /// <param name="keys">Liste des clefs autorisées pour l'import</param>
        /// <returns></returns>
        public static BusinessResult<List<BurryingDelayRecognition>> BurryingDelaysRecognitionOrtho(List<BurryingDelayRecognition> datas, List<string> keys)
        {
            // Both lists are checked before the query is built.
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            // Counts rows for the current item; it is reset for each item that returns rows.
            Int32 currentReccount;

            BusinessResult<List<BurryingDelayRecognition>> br = new BusinessResult<List<BurryingDelayRecognition>>();

            //requete permettant de trouver le délai d'enfouissement correspondant aux clefs d'identification
            StringBuilder query = ComputeQueryBurryingDelaysReco(keys);

            // Holds the first row's id until the count shows whether it is the only match.
            BurryingDelayRecognition selectedReco;

            // RequiresNew gives these reads a transaction separate from any ambient one.
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (Connect connect = new Connect())
            {
                try
                {
                    connect.Open();
                    // One command serves every item; its parameters are cleared and bound again in
                    // each pass.
                    using (SqlCommand command = connect.CreateSqlCommand(query.ToString()))
                    {
                        for (int i = 0; i < datas.Count; i++)
                        {
                            // Items already Conclusive, for example from the reference lookup, are
                            // skipped.
                            if (datas[i].State != RecognitionState.Conclusive)
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                // @Name is bound only when VAR_BURRYINGDELAY_NAME is in keys, as
                                // the query builder does. Without that key the query filters on
                                // the domain alone, so a domain with two or more delays gives
                                // NotConclusive for every item.
                                foreach (string key in keys)
                                {
                                    if (key == "VAR_BURRYINGDELAY_NAME")
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", datas[i].Name));
                                    }
                                }

                                using (SqlDataReader reader = command.ExecuteReader())
                                {
                                    // An empty result goes to the else branch and gives
                                    // NotFounded.
                                    if (reader.HasRows)
                                    {
                                        currentReccount = 0;
                                        selectedReco = new BurryingDelayRecognition();
                                        while (reader.Read())
                                        {
                                            currentReccount++;
                                            // Reading stops at the second row, since that is
                                            // enough to show the match is ambiguous.
                                            if (currentReccount > 1)
                                            {
                                                break;
                                            }
                                            selectedReco.BusinessId = SqlQueryService.GetGuidFromDataReader(reader, "BurryingDelayId");
                                            selectedReco.State = RecognitionState.Conclusive; //1 occurence trouvée
                                        }
                                        // Exactly one row copies that row's id and Conclusive; a
                                        // second row gives NotConclusive, and the item's
                                        // BusinessId is left as it was.
                                        if (currentReccount == 1)
                                        {
                                            datas[i].BusinessId = selectedReco.BusinessId;
                                            datas[i].State = selectedReco.State;
                                        }
                                        else
                                        {
                                            datas[i].State = RecognitionState.NotConclusive; // plus d'1 produit trouvé
                                        }
                                        currentReccount = 0;
                                    }
                                    else
                                    {
                                        // No match sets BusinessId to Guid.Empty, while the
                                        // reference path assigns a new id.
                                        datas[i].BusinessId = Guid.Empty; // aucun produit trouvé
                                        datas[i].State = RecognitionState.NotFounded;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    SqlDataExceptionHandler<object> handler = new SqlDataExceptionHandler<object>();
                    handler.Analyze(ex, br);
                }
                transaction.Complete();
            }

            br.Value = datas;

            return br;
        }

        private static StringBuilder ComputeQueryBurryingDelaysReco(List<string> keys)
        {
            StringBuilder query = new StringBuilder("SELECT PV.BurryingDelay.Id AS BurryingDelayId FROM PV.BurryingDelay WHERE PV.BurryingDelay.DomainId = @DomainId ");
            foreach (string key in keys)
            {
                if (key == "VAR_BURRYINGDELAY_NAME")
                {
                    // The name comparison uses the collation returned by GetCollate, as the supply
                    // name match does.
                    query.Append(" AND PV.BurryingDelay.Name = @Name " + SqlQueryService.GetCollate());
                }
            }
            // The terminating semicolon is added after all key conditions.
            query.Append(";");
            return query;
        }

        #endregion BurryingDelaysRecognition
    }
}
