/*
 * Reads import and export definitions from the PV tables and decides which system variables a user
 * may see in them. CreateImportsParameters loads import rows for the current and Lanlavik domains.
 * Outside Computed mode it also applies the row threshold and the user's instance and functional
 * rights. CreateImportConcept, CreateExportConcept and CreateImportSecondaryConcept each run one
 * parameterised query on an open Connect and build a concept list in query order, returning null
 * when no row comes back. AuthorizeVariable and AuthorizeVariableByCountry turn the function
 * rights of a FunctionManagerBase into a yes/no answer per variable code, the latter through
 * per-concept helpers that return an (IsFound, Authorized) pair.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Right;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Import
{
    public partial class IEDalService
    {
        /// <summary>
        /// Loads the import definitions of the current domain and of the Lanlavik domain. Outside
        /// Computed mode the user's instance and functional rights filter the result, and the row
        /// threshold applies.
        /// </summary>
        private static BusinessResult<ImportParametersCollection> CreateImportsParameters(string userId, IEFilter ieFilter, ConnectBase connect)
        {
            //Controle pour etre synchro
            SyncSqlQueryService.CheckSyncNullParameter(ieFilter.FilterInfoLevels == FilterInfoLevels.Computed);

            // This one result is handed to the data access session and merged with the threshold
            // and rights results, so its IsSuccess at the end reflects all of them and gates the
            // functional-rights filtering.
            BusinessResult<ImportParametersCollection> result = new BusinessResult<ImportParametersCollection>();

            ImportParametersCollection importParametersCollection = new ImportParametersCollection();

            // The sync action is read once, before the query; the loop uses it to decide whether
            // ComputedRightId is read.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            //seuil de lignes
            var thresholdResult = new BusinessResult();
            // maxRows serves twice: it is passed to CompleteQuery and it bounds the count check
            // inside the loop. Threshold violations land in thresholdResult, and the merge carries
            // them to the caller.
            var maxRows = ThresholdService.GetThresholdValue(ThresholdConcept.ImportNbMax, (Connect)connect, thresholdResult);
            result.Merge(thresholdResult);

            // Rows with ImportCategoryId 1 get IsAuthorizedInstanceRight 1 without consulting any
            // instance right. Every other row gets the value of the subquery that RightRuleService
            // builds from the task's InstanceRightId and userId. Only IE rows of IEKindId 1 that
            // join a TaskPV with kind code 'IMP' are read.
            string query = $@"  @SELECT PV.IE.Id as Id, 
                            PV.IE.ComputedRightId,
                            PV.IE.ImportCategoryId,
                            (CASE   WHEN PV.IE.ImportCategoryId = 1 THEN 1 
                                    ELSE ({RightRuleService.GetQueryIsAuthorizedInstanceRight("PV.TaskPV.InstanceRightId", userId)}) END)
                                as IsAuthorizedInstanceRight " +
@" @FROM   PV.IE 
                            INNER JOIN PV.TaskPV ON PV.TaskPV.Id = PV.IE.Id                          
                    @WHERE  PV.IE.IEKindId = 1 
                                AND PV.TaskPV.TaskPVKindCode = 'IMP' 
                                AND (PV.IE.DomainId = @DomainId OR PV.IE.DomainId = @LanlavikDomainId) 
                               ;";

            using (DataAccessSession<SqlDataExceptionHandlerImportParameters> dataAccessSession = new(connect, result))
            using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
            {
                // The current domain id and the Lanlavik domain id fill the two placeholders of
                // the domain test, so definitions from either domain come back together.
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                // Called once both parameters are set and before ExecuteReader, with the same
                // maxRows that the loop compares against.
                SqlQueryService.CompleteQuery(command, "PV.IE", "Id", maxRows, ieFilter);

                using (DataAccessReaderResult reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // In Computed mode this test always passes. Otherwise, with
                        // RespectThreshold set and maxRows 2, rows are kept while the count is 0,
                        // 1 or 2, so up to three rows are added and the next row takes the else
                        // branch. Rows refused by the instance-right test below add nothing, so
                        // they never raise the count.
                        if (ieFilter.FilterInfoLevels == FilterInfoLevels.Computed || (ieFilter.FilterInfoLevels != FilterInfoLevels.Computed && (!ieFilter.RespectThreshold || importParametersCollection.Count <= maxRows)))
                        {
                            // Computed mode keeps every row. Other modes keep only rows whose
                            // IsAuthorizedInstanceRight column equals 1.
                            if (ieFilter.FilterInfoLevels == FilterInfoLevels.Computed || (ieFilter.FilterInfoLevels != FilterInfoLevels.Computed && reader.GetValue<int>("IsAuthorizedInstanceRight") == 1))
                            {
                                //Data
                                var importParameters = new ImportParameters();

                                importParameters.Id = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");
                                // Under SyncAction.Create the ComputedRightId column is not read,
                                // and the item keeps whatever ImportParameters starts with.
                                if (syncAction != SyncAction.Create)
                                {
                                    importParameters.ComputedRightId = reader.GetNullableValue<int>("ComputedRightId");
                                }
                                importParametersCollection.Add(importParameters);
                            }
                        }
                        else
                        {
                            if (ieFilter.FilterInfoLevels == FilterInfoLevels.Computed)
                            {
                                break;
                            }
                            // When the threshold is exceeded the whole list is dropped and a
                            // HasTooManyItems violation is added at Rule level. The null skips the
                            // rights filtering below and becomes result.Value, so the caller never
                            // gets a partial list.
                            importParametersCollection = null;
                            result.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.Rule);
                            break;
                        }
                    }
                    //Save Lastrequestdata if all query done
                    if (ieFilter.FilterInfoLevels == FilterInfoLevels.Computed)
                    {
                        SyncSqlQueryService.SaveLastEntityId(importParametersCollection, item => item.Id, maxRows);
                    }
                }
            }
            //On enleve les elements pour lesquels l'utilisateur n'a pas les droits
            if (ieFilter.FilterInfoLevels != FilterInfoLevels.Computed && importParametersCollection != null)
            {
                //Chargement des ComputedRightIds (droits fonctionnels) autorisés pour l'utilisateur courant
                var computedRightIds = importParametersCollection.Select(item => item.ComputedRightId).ToList();
                // The ComputedRightIds gathered above keep nulls and duplicates, one entry per
                // item. connect is converted with as, so a ConnectBase that is not a Connect
                // reaches the rights service as null.
                var rightRuleService = new RightRuleService();
                BusinessResult<List<int?>> loadImportComputedRightIdsBusinessResult = new BusinessResult<List<Int32?>>();
                loadImportComputedRightIdsBusinessResult = rightRuleService.GetAuthorizedComputedRights(computedRightIds, connect as Connect);
                // Merging carries the rights service's violations into the returned result, and
                // those violations also feed the IsSuccess test that follows.
                result.Merge(loadImportComputedRightIdsBusinessResult);
                // Filtering runs whenever the rights service returns a list, so an empty one leaves
                // no item. A null list leaves every item in place, and so does any earlier violation
                // that makes IsSuccess false.
                if (result.IsSuccess && loadImportComputedRightIdsBusinessResult.Value != null)
                {
                    //Suppression ede tous les elements dont l'utilisateur n'ont pas les droits fonctionnels
                    importParametersCollection.RemoveAll(item => !loadImportComputedRightIdsBusinessResult.Value.Contains(item.ComputedRightId));
                }
            }

            // Value is null after a threshold violation. Otherwise it is the list that remains
            // after rights filtering, which may be empty.
            result.Value = importParametersCollection;
            return result;
        }

        /// <summary>
        /// Returns the concepts of import importId ordered by IEOrder, or null when the query
        /// yields no row.
        /// </summary>
        private List<ImportConcept> CreateImportConcept(Guid importId, Connect connect)
        {
            SqlCommand command = null;
            SqlDataReader reader = null;
            ImportConcept item = null;
            List<ImportConcept> result = null;

            // The key join decides which concepts appear. Suppose the import has a key row whose
            // IEConceptKey points at concept 5: only IE_Concept rows with ConceptId 5 pair with
            // that row and carry its key. If a key row finds no IEConceptKey, ISNULL falls back to
            // the row's own ConceptId, so every concept of the import pairs with it. With no key
            // rows at all, each concept appears once with a null key. A concept matched by several
            // key rows appears once per row.
            const string queryText = @"SELECT PV.IE_Concept.ConceptId as Concept,
                                              PV.IE_IEConceptKey.IEConceptKeyId as ConceptKeyId,
                                              PV.IE_Concept.IsMain as IsMain,
                                                PV_System.IEConcept.IsTraceManaged as IsTraceManaged     
                                            FROM PV.IE
                                            LEFT OUTER JOIN PV.IE_IEConceptKey ON (PV.IE_IEConceptKey.IEId = @ImportId)
                                            LEFT OUTER JOIN PV.IEConceptKey ON (PV.IEConceptKey.Id = PV.IE_IEConceptKey.IEConceptKeyId)
                                            INNER JOIN PV.IE_Concept ON (PV.IE_Concept.IEId = PV.IE.Id AND PV.IE_Concept.ConceptId = ISNULL(PV.IEConceptKey.ConceptId , PV.IE_Concept.ConceptId))
                                            INNER JOIN PV_System.IEConcept ON (PV_System.IEConcept.IEConceptId = PV.IE_Concept.ConceptId)                                            
                                            WHERE PV.IE.Id = @ImportId AND (PV.IE.DomainId = @LanlavikDomainId Or PV.IE.DomainId = @DomainId)                          
                                            ORDER BY PV.IE_Concept.IEOrder;";
            using (command = connect.CreateSqlCommand(queryText))
            {

                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ImportId", importId));
                using (reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The list is created on the first row only, so a query with no rows
                        // returns null rather than an empty list.
                        if (result == null)
                        {
                            result = new List<ImportConcept>();
                        }

                        item = new ImportConcept();

                        // The concept id is read as an int, formatted with the invariant culture
                        // and handed to EnumHelperPV.EnumValueOf<Concept>. For example, 12 becomes
                        // "12" before the lookup.
                        item.Concept = EnumHelperPV.EnumValueOf<Concept>(SqlQueryService.GetIntFromDataReader(reader, @"Concept").ToString(CultureInfo.InvariantCulture));
                        // ConceptKeyId is set only when the value read passes the IsNullOrEmpty
                        // test. Rows whose left joins found no key leave the property untouched.
                        if (!SqlQueryService.GetGuidFromDataReader(reader, @"ConceptKeyId").IsNullOrEmpty())
                        {
                            item.ConceptKeyId = SqlQueryService.GetGuidFromDataReader(reader, @"ConceptKeyId");
                        }
                        // Both flags come from smallint columns, and only the value 1 counts as
                        // true.
                        item.IsMain = (SqlQueryService.GetSmallIntFromDataReader(reader, @"IsMain") == 1);
                        item.IsTraceManaged = (SqlQueryService.GetSmallIntFromDataReader(reader, @"IsTraceManaged") == 1);
                        // Every concept in this main list is tagged PVIsletKinds.Normal.
                        // CreateImportSecondaryConcept does not set IsletKind.
                        item.IsletKind = PVIsletKinds.Normal;
                        result.Add(item);

                    }
                }
            }

            return result;
        }



        /// <summary>
        /// Returns the export's concepts in IEOrder, or null when there are none. Both the current
        /// domain and the Lanlavik domain are matched.
        /// </summary>
        private static List<ExportConcept> CreateExportConcept(Guid ieId, Connect connect)
        {
            SqlCommand command = null;
            SqlDataReader reader = null;
            ExportConcept item = null;
            List<ExportConcept> result = null;

            // The domain test is on PV.IE_Concept.DomainId, not on PV.IE as in the import query.
            // The comma join keeps only ConceptIds that also exist in PV_System.Concept.
            const string queryText = @"SELECT PV.IE_Concept.ConceptId as Concept
                                                FROM PV.IE_Concept ,PV_System.Concept 
                                              WHERE (PV_System.Concept.Id = PV.IE_Concept.ConceptId
                                              AND (PV.IE_Concept.DomainId = @LanlavikDomainId OR PV.IE_Concept.DomainId = @DomainId)
                                              AND PV.IE_Concept.IEId = @IEId)
                                                Order by PV.IE_Concept.IEOrder;";
            using (command = connect.CreateSqlCommand(queryText))
            {

                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@IEId", ieId));
                using (reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The list is created lazily here as well, which is what produces the null
                        // result for an export with no concept rows.
                        if (result == null)
                        {
                            result = new List<ExportConcept>();
                        }

                        item = new ExportConcept();

                        // Uses the same int-to-invariant-string conversion into Concept as the
                        // import concept loader.
                        item.Concept = EnumHelperPV.EnumValueOf<Concept>(SqlQueryService.GetIntFromDataReader(reader, @"Concept").ToString(CultureInfo.InvariantCulture));
                        result.Add(item);

                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Lists the secondary concepts of mainConcept from Lanlavik domain rows. Returns null when
        /// there are none.
        /// </summary>
        private List<ImportConcept> CreateImportSecondaryConcept(Guid importId, Concept mainConcept, Connect connect)
        {
            SqlCommand command = null;
            SqlDataReader reader = null;
            ImportConcept item = null;
            List<ImportConcept> result = null;

            // Concept is the main concept, and SecondaryConcept supplies its secondary concepts
            // from Lanlavik domain rows. IsTraceManaged comes from the IEConcept row joined to the
            // main concept, so every returned row carries the main concept's flag. The left join
            // brings each secondary concept's default key (IsDefaultKey = 1), so a secondary
            // concept with no default key still appears. One with several default keys appears
            // once per key.
            const string queryText = @" SELECT 
                                                            PV_System.SecondaryConcept.ConceptId as Concept,
                                                            PV.IEConceptKey.Id as ConceptKeyId,
                                                            PV_System.IEConcept.IsTraceManaged as IsTraceManaged     
                                                        FROM PV_System.Concept
                                                        INNER JOIN PV_System.IEConcept ON (PV_System.IEConcept.IEConceptId = PV_System.Concept.Id AND PV_System.IEConcept.DomainId = PV_System.Concept.DomainId)
                                                        INNER JOIN PV_System.SecondaryConcept ON (PV_System.SecondaryConcept.MainConceptId = PV_System.Concept.Id)
                                                        LEFT OUTER JOIN PV.IEConceptKey  ON (PV.IEConceptKey.ConceptId = PV_System.SecondaryConcept.ConceptId AND PV.IEConceptKey.IsDefaultKey = 1)                                              
                                                        WHERE PV_System.SecondaryConcept.MainConceptId = @MainConceptId 
                                                        AND PV_System.SecondaryConcept.DomainId =  @LanlavikDomainId;";
            using (command = connect.CreateSqlCommand(queryText))
            {

                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ImportId", importId));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@MainConceptId", (int)mainConcept));
                using (reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (result == null)
                        {
                            result = new List<ImportConcept>();
                        }

                        item = new ImportConcept();

                        item.Concept = EnumHelperPV.EnumValueOf<Concept>(SqlQueryService.GetIntFromDataReader(reader, @"Concept").ToString(CultureInfo.InvariantCulture));
                        // ConceptKeyId is assigned for every row here, with no empty check as in
                        // CreateImportConcept. A secondary concept without a default key gets
                        // whatever GetGuidFromDataReader returns for a null column.
                        item.ConceptKeyId = SqlQueryService.GetGuidFromDataReader(reader, @"ConceptKeyId");
                        // Secondary concepts are never main concepts.
                        item.IsMain = false;
                        item.IsTraceManaged = (SqlQueryService.GetSmallIntFromDataReader(reader, @"IsTraceManaged") == 1);
                        result.Add(item);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gives the same answers for the three islet codes that
        /// AuthorizePlotOrIsletVariableByCountry and AuthorizePlotVariableByCountry give, reading
        /// the same function codes that AuthorizeVariableByCountry reads as the isUK, isRomanian,
        /// isItalian, isSpanish and isPortuguese flags. Every other code returns true.
        /// </summary>
        private static bool AuthorizeExportVariable(string codeVariable, FunctionManagerBase functionManager)
        {
            if (codeVariable == "VAR_ISLET_CODEALPHA" && functionManager.GetFunction("239").RightType == RightType.None) { return false; }
            // VAR_PLOT_ISLETFOREIGNCODE is refused only when all four functions have
            // RightType.None. One right of any of the four is enough to keep it.
            if (codeVariable == "VAR_PLOT_ISLETFOREIGNCODE" && functionManager.GetFunction("237").RightType == RightType.None && functionManager.GetFunction("243").RightType == RightType.None && functionManager.GetFunction("238").RightType == RightType.None && functionManager.GetFunction("183").RightType == RightType.None) { return false; }
            if (codeVariable == "VAR_ISLET_CODE")
            {
                // This is the reverse of the two rules above. VAR_ISLET_CODE stays allowed only
                // when none of the five functions grants a right, so a single right of any kind
                // hides it.
                if (functionManager.GetFunction("239").RightType != RightType.None || functionManager.GetFunction("237").RightType != RightType.None || functionManager.GetFunction("243").RightType != RightType.None || functionManager.GetFunction("238").RightType != RightType.None || functionManager.GetFunction("183").RightType != RightType.None) { return false; }
            }
            return true;
        }



        /// <summary>
        /// Contrôle si un champs de type variable dans le systeme mais qui peut etre cacher selon les droits de l'utilisateur(variable autorisé à l'import).
        /// </summary>
        /// <param name="importConcept">Concept de l'export ou de l'import</param>
        /// <param name="variableCode">Code de la variable</param>
        /// <param name="functionManager">Gestionnaire de droit</param>
        public static bool AuthorizeVariable(Concept importConcept, string variableCode, FunctionManagerBase functionManager)
        {
            // Here authorize means "hide": each rule sets it to true when the variable must be
            // hidden, and the method returns its negation. For example, VAR_FARMLABOR_USER with
            // function "1" missing gives authorize true, so the method returns false.
            var authorize = false;
            // Hidden when function "1" is missing or has RightType.None. When that right exists,
            // the variable is hidden only for CompagnieAssurance customers and only if function
            // "139" is missing or None. Otherwise this rule does not hide it.
            if (importConcept == Concept.FarmLabor && variableCode == "VAR_FARMLABOR_USER")
            {
                if (functionManager.GetFunction("1") == null
                    || functionManager.GetFunction("1").RightType == RightType.None)
                {
                    authorize = true;
                }
                else if (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.CompagnieAssurance)
                {
                    authorize = functionManager.GetFunction("139") == null
                                  || functionManager.GetFunction("139").RightType == RightType.None;
                }
                else
                {
                    authorize = false;
                }
            }

            // The two enum values are compared as ints. The price is hidden when function "143" is
            // missing or None; when that right exists this block changes nothing.
            if ((int)importConcept == (int)Concept.SupplyInvoice && variableCode == "VAR_SUPPLYINVOICE_PRICE")
            {
                if (functionManager.GetFunction("143") == null
                    || functionManager.GetFunction("143").RightType == RightType.None)
                {
                    authorize = true;
                }
            }

            //condition pour les pays ayant des options par pays
            if (!authorize)
            {
                // Country rules run only when no rule above hid the variable. A false answer from
                // them hides it. For example, VAR_CADASTRALPLOT_ZONE on CadastralPlot without
                // isSpanish gets false, so authorize becomes true and the method returns false.
                authorize = !AuthorizeVariableByCountry(importConcept, variableCode, functionManager); 
            }
            return !authorize;
        }

        /// <summary>
        /// Contrôle si un champs de type variable dans le systeme par rapport à un droit appliqué à un pays
        /// </summary>
        /// <param name="importConcept">Concept de l'export ou de l'import</param>
        /// <param name="variableCode">Code de la variable</param>
        /// <param name="functionManager">Gestionnaire de droit</param>
        public static bool AuthorizeVariableByCountry(Concept importConcept, string variableCode, FunctionManagerBase functionManager)
        {
            // All six flags are read on every call, before any variable code is tested. A flag is
            // true when its function's RightType is anything but None.
            var isPortuguese = functionManager.GetFunction("238").RightType != RightType.None;
            var isUK = functionManager.GetFunction("239").RightType != RightType.None;
            var isRomanian = functionManager.GetFunction("237").RightType != RightType.None;
            var isItalian = functionManager.GetFunction("243").RightType != RightType.None;
            var isSpanish = functionManager.GetFunction("183").RightType != RightType.None;
            var isCanadian = functionManager.GetFunction("269").RightType != RightType.None;

            //MO 
            if (importConcept == Concept.FarmLabor)
            {
                // In every helper, a first element of false means the code matched and the second
                // element is the answer. The pair (true, false) means no match, and evaluation
                // goes on to the next block.
                var (isFound, result) = AuthorizeFarmLaborVariableByCountry(variableCode, isPortuguese, isRomanian, isItalian, isSpanish, isCanadian);
                if (!isFound)
                    return result;
            }

            // VAR_FARM_PACAGE is decided here for any concept that gets this far, before the Farm
            // helper runs. It is refused when isItalian or isUK is set.
            if (variableCode == "VAR_FARM_PACAGE")
            {
                return !(isItalian || isUK); 
            }

            //Exploitation
            if (importConcept == Concept.Farm)
            {
                var (isFound, result) = AuthorizeFarmVariableByCountry(variableCode, isPortuguese, isUK, isRomanian, isItalian, isSpanish);
                if (!isFound)
                    return result;
            }

            //Plot
            if (importConcept == Concept.Plot)
            {
                // A Plot variable that this helper does not match is tested again by the
                // Plot/Islet helper below.
                var (isFound, result) = AuthorizePlotVariableByCountry(variableCode, isPortuguese, isUK, isRomanian, isItalian, isSpanish);
                if (!isFound)
                    return result;
            }

            //Cadastral Plot
            if (importConcept == Concept.CadastralPlot)
            {
                var (isFound, result) = AuthorizeCadastralPlotVariableByCountry(variableCode, isPortuguese, isRomanian, isSpanish);
                if (!isFound)
                    return result;
            }

            //Plot/Islet           
            if (importConcept == Concept.Plot || importConcept == Concept.Islet)
            {
                // Islet concepts reach only this helper. Plot concepts arrive here after the
                // plot-only helper above found no match.
                var (isFound, result) = AuthorizePlotOrIsletVariableByCountry(variableCode, isPortuguese, isUK, isRomanian, isItalian, isSpanish);
                if (!isFound)
                    return result;
            }
            // No helper matches the blooming date, so for every concept it is allowed only with
            // isItalian.
            if (variableCode == "VAR_PLOT_BLOOMINGDATE")
            {
                return isItalian;
            }
            // Any code that no rule above names is allowed.
            return true;
        }

        /// <summary>
        /// For example, with only isItalian set, VAR_ISLET_CODEALPHA returns (false, false) because
        /// it needs isUK. VAR_ISLET_CODE also returns (false, false) because any of the five flags
        /// hides it.
        /// </summary>
        private static (bool IsFound, bool Authorized) AuthorizePlotOrIsletVariableByCountry(string variableCode, bool isPortuguese, bool isUK, bool isRomanian, bool isItalian, bool isSpanish)
        {
            if (variableCode == "VAR_ISLET_CODEALPHA")
            {
                return (false, isUK);
            }
            if (variableCode == "VAR_ISLET_CODE")
            {
                return (false, !(isUK || isItalian || isRomanian || isSpanish || isPortuguese));
            }
            return (true, false);
        }

        /// <summary>
        /// For example, with only isPortuguese set, VAR_CADASTRALPLOT_ORDER returns (false, true).
        /// VAR_CADASTRALPLOT_ZONE returns (false, false) because that group needs isSpanish.
        /// </summary>
        private static (bool IsFound, bool Authorized) AuthorizeCadastralPlotVariableByCountry(string variableCode, bool isPortuguese, bool isRomanian, bool isSpanish)
        {
            if (variableCode == "VAR_CADASTRALPLOT_AGREGADO" || variableCode == "VAR_CADASTRALPLOT_ZONE" || variableCode == "VAR_CADASTRALPLOT_ELIGIBLE" || variableCode == "VAR_CADASTRALPLOT_USAGE")
            {
                return (false, isSpanish);
            }
            if (variableCode == "VAR_CADASTRALPLOT_TAXSUBSYSTEM")
            {
                return (false, isRomanian);
            }
            if (variableCode == "VAR_CADASTRALPLOT_ORDER" || variableCode == "VAR_CADASTRALPLOT_ENCLOSURE")
            {
                return (false, isSpanish || isPortuguese); ;
            }
            return (true, false);
        }

        /// <summary>
        /// isPortuguese never reaches the long list, and isSpanish matters only in the first group
        /// and for the foreign islet code. With only isSpanish set, VAR_PLOT_PACNUMBER is allowed,
        /// and so is VAR_PLOT_WATERPOINTNAME.
        /// </summary>
        private static (bool IsFound, bool Authorized) AuthorizePlotVariableByCountry(string variableCode, bool isPortuguese, bool isUK, bool isRomanian, bool isItalian, bool isSpanish)
        {
            if (variableCode == "VAR_ADVICEMODE_NAME" || variableCode == "VAR_PLOT_WATERPOINTNAME" || variableCode == "VAR_PLOT_ISWATERPOINTINCLUDED" || variableCode == "VAR_PLOT_WATERPOINTDISTANCE" || variableCode == "VAR_SPECIFICAREAKIND_NAME")
            {
                return (false, isSpanish);
            }
            if (variableCode == "VAR_PLOT_ISLETFOREIGNCODE")
            {
                return (false, isRomanian || isItalian || isSpanish || isPortuguese);
            }
            // The long list uses string.Equals, which compares ordinally and with case, just like
            // the == tests above.
            if (variableCode.Equals("VAR_PLOT_MAECTARGET1")
                || variableCode.Equals("VAR_PLOT_MAECTARGET2")
                || variableCode.Equals("VAR_PLOT_MAECTARGET3")
                || variableCode.Equals("VAR_PLOT_ISORGANICFARMINGMANAGED")
                || variableCode.Equals("VAR_PLOT_ISORGANICMARKETMANAGED")
                || variableCode.Equals("VAR_PLOT_ISSEEDDESTINATION")
                || variableCode.Equals("VAR_AGROFORESTRY_NAME")
                || variableCode.Equals("VAR_PLOT_MAEC1")
                || variableCode.Equals("VAR_PLOT_MAEC2")
                || variableCode.Equals("VAR_PLOT_MAEC3")
                 || variableCode.Equals("VAR_PLOT_PACNUMBER")
                 || variableCode.Equals("VAR_PLOT_ASSOCIATEDPLOT_PACNUMBER")
                 || variableCode.Equals("VAR_PLOT_ASSOCIATEDPLOT_PACID")
                 || variableCode.Equals("VAR_CROP_CODEPAC")
                 || variableCode.Equals("VAR_CROPPAC_CODE")
                 || variableCode.Equals("VAR_CROPPAC_NAME")
                 || variableCode.Equals("VAR_CROPPAC_CODEINTERPLAN1")
                 || variableCode.Equals("VAR_CROPPAC_CODEINTERPLAN2")
                 || variableCode.Equals("VAR_CROPPAC_CODEINTERPLAN3")
                 || variableCode.Equals("VAR_CROPPAC_NAMEINTERPLAN1")
                 || variableCode.Equals("VAR_CROPPAC_NAMEINTERPLAN2")
                 || variableCode.Equals("VAR_CROPPAC_NAMEINTERPLAN3")
                 || variableCode.Equals("VAR_ORGANICFARMINGINVOLVE_NAME")
                 || variableCode.Equals("VAR_OADFERTILIZING_NAME")
                 || variableCode.Equals("VAR_SIEKIND_NAME")
                 || variableCode.Equals("VAR_PACSPECIFICATION_CODE1")
                 || variableCode.Equals("VAR_SIECROP_NAME")
                 || variableCode.Equals("VAR_SIECROP_NAME2")
                 || variableCode.Equals("VAR_PLOT_ZNTREDUCTIONAQUA")
                 || variableCode.Equals("VAR_PLOT_ZNTREDUCTIONRESIDENT"))
            {
                // One of isItalian, isRomanian or isUK is enough to hide any variable of this
                // list.
                return (false, (!isItalian) && (!isRomanian) && (!isUK));
            }
            return (true, false);
        }

        /// <summary>
        /// For example, with only isItalian set, VAR_FARM_CEDEX returns (false, false).
        /// VAR_FARM_POSTALNUMBERCOMPLEMENT returns (false, true) because its rule leaves isItalian
        /// out.
        /// </summary>
        private static (bool IsFound, bool Authorized) AuthorizeFarmVariableByCountry(string variableCode, bool isPortuguese, bool isUK, bool isRomanian, bool isItalian, bool isSpanish)
        {
            if (variableCode == "VAR_DRAP_NAME" || variableCode == "VAR_FARM_OCAB" || variableCode == "VAR_FARM_TECHNAMEAB" || variableCode == "VAR_FARM_OCPRODI" || variableCode == "VAR_FARM_TECHNAMEPRODI")
            {
                return (false, isPortuguese);
            }
            if(variableCode == "VAR_FARM_NATIONALREGISTERNUMBER" || variableCode == "VAR_FARM_PROVINCIALREGISTERNUMBER")
            {
                return (false, isSpanish);
            }
            if (variableCode == "VAR_FARM_PACAGE")
            {
                return (false, (!isItalian) && (!isRomanian) && (!isUK));
            }
            if (variableCode == "VAR_FARM_CEDEX" || variableCode == "VAR_FARM_POSTALCODECOMPLEMENT")
            {
                return (false, (!isItalian) && (!isRomanian) && (!isPortuguese) && (!isUK) && (!isSpanish));
            }
            if (variableCode == "VAR_FARM_POSTALNUMBERCOMPLEMENT")
            {
                return (false, (!isRomanian) && (!isPortuguese) && (!isUK) && (!isSpanish));
            }
            return (true, false);
        }

        /// <summary>
        /// isCanadian matters only for the ROPO number. With only isItalian set,
        /// VAR_FARMLABOR_ROPONUMBER and VAR_FARMLABOR_BP are allowed, while VAR_FARMLABOR_CEDEX is
        /// hidden.
        /// </summary>
        private static (bool IsFound, bool Authorized) AuthorizeFarmLaborVariableByCountry(string variableCode, bool isPortuguese, bool isRomanian, bool isItalian, bool isSpanish, bool isCanadian)
        {
            if (variableCode == "VAR_FARMLABOR_ROPONUMBER")
            {
                return (false, isPortuguese || isSpanish || isItalian || isCanadian);
            }
            if (variableCode == "VAR_FARMLABOR_ORDER")
            {
                return (false, isSpanish);
            }
            if (variableCode == "VAR_FARMLABOR_CEDEX" || variableCode == "VAR_FARMLABOR_POSTOFFICEPOSTALCODE")
            {
                return (false, !(isRomanian || isPortuguese || isItalian || isSpanish));
            }
            if (variableCode == "VAR_FARMLABOR_BP")
            {
                return (false, !(isRomanian || isPortuguese || isSpanish));
            }
            return (true, false);
        }
    }
}
