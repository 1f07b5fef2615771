/*
 * Builds in-memory export tables for two data sets: the supplies used by equipment maintenances,
 * and soil analyses. The maintenance supplies carry per-supply costs when the user holds function
 * 143. The soil analyses arrive as one database row per measured item and are pivoted into one row
 * per analysis. Both public loaders run a parameterised SQL query scoped to the current domain,
 * copy the results into a DataTable and return that table's reader, so the caller reads from
 * memory rather than from an open database reader. In the maintenance path the cost dictionary is
 * built before the supply query runs, because each supply row is matched against it by maintenance
 * id and supply id.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Equipments;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Transactions;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        /// <summary>
        /// Screens caller-supplied sort text before it is concatenated into SQL. It accepts only
        /// "ORDER BY" followed by one or more comma-separated column names made of word characters,
        /// dots and square brackets. Each name may carry ASC or DESC, and a trailing semicolon and
        /// surrounding whitespace are allowed. For example, "ORDER BY SAnalysis.AnalysisDate DESC,
        /// NOM" matches. Text containing quotes, parentheses, functions or anything after the
        /// semicolon does not match and is dropped.
        /// </summary>
        private static readonly Regex MaintenanceOrderByClauseRegex = new Regex(
            @"^\s*ORDER\s+BY\s+[\w\.\[\]]+(\s+(ASC|DESC))?(\s*,\s*[\w\.\[\]]+(\s+(ASC|DESC))?)*\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// Charge les produits/fournitures des entretiens de matériels en vue de leur export
        /// </summary>
        public static IDataReader LoadEquipmentMaintenanceSupply(EquipmentMaintenanceFilter filter, BusinessResult businessResult,
                                                            Connect connect, FunctionManager functionManager = null)
        {
            // A null filter yields null rather than an empty reader, so callers must handle both.
            if (filter == null)
            {
                return null;
            }

            // One output row per maintenance and supply. The correlated STUFF(... FOR XML
            // PATH('')) subquery concatenates the supply's batch codes, each prefixed with ';',
            // and STUFF removes the first character. For batch codes L1 and L2 this gives
            // ";L1;L2", which becomes "L1;L2". The LEFT JOIN to BN can repeat a supply row once
            // per batch link, and the GROUP BY folds those repeats back into one row. Units are
            // matched in the current domain or the national domain.
            string sql = @"    
                                    SELECT  EquipmentMaintenanceSupplyForId.EquipmentMaintenanceId AS ENTRETIEN_ID, 
                                            EquipmentMaintenanceSupplyForId.OtherSupplyId AS ENTRETIEN_ID_APPRO, " +
                                            SqlQueryService.GetResourceString("SupplyKind.NameResourceId", "ENTRETIEN_PRODFACT_NOM_TYPE") +
                                            @",
                                            Supply.Name AS ENTRETIEN_PRODFACT_NOM,
                                            EquipmentMaintenanceSupplyForId.Quantity AS ENTRETIEN_PRODFACT_QTE,
                                            Unit.Symbol AS ENTRETIEN_PRODFACT_UNITE,
                                            EquipmentMaintenanceSupplyForId.Comment AS ENTRETIEN_PRODFACT_COMMENT,
                                             STUFF((
		                                            SELECT ';' + SupplyBatchNumber.Code
		                                                FROM  PV.EquipmentMaintenanceSupply EquipmentMaintenanceSupply

                                                        LEFT OUTER JOIN PV.EquipmentMaintenanceSupply_SupplyBatchNumber EM_SupplyBatchNumber ON (EM_SupplyBatchNumber.DomainId = EquipmentMaintenanceSupply.DomainId
                                                                                                                                                AND EM_SupplyBatchNumber.EquipmentMaintenanceId = EquipmentMaintenanceSupply.EquipmentMaintenanceId)
					                                                    LEFT OUTER JOIN PV.SupplyBatchNumber SupplyBatchNumber ON (SupplyBatchNumber.DomainId = EM_SupplyBatchNumber.DomainId
                                                                                                                    AND SupplyBatchNumber.Id = EM_SupplyBatchNumber.SupplyBatchNumberId
                                                                                                                    AND SupplyBatchNumber.SupplyId = EquipmentMaintenanceSupply.OtherSupplyId)
                                           
                                                     WHERE  EquipmentMaintenanceSupply.DomainId = @DomainId
                                                     AND EquipmentMaintenanceSupplyForId.OtherSupplyId = SupplyBatchNumber.SupplyId
                                                     AND BN.EquipmentMaintenanceId = EquipmentMaintenanceSupply.EquipmentMaintenanceId
                                                     ORDER BY SupplyBatchNumber.Code
                                                     FOR XML PATH('')), 1, 1, '') AS ENTRETIEN_PRODFACT_BATCHNUM

                                            FROM  PV.EquipmentMaintenanceSupply EquipmentMaintenanceSupplyForId
                                            INNER JOIN PV.Supply Supply ON (EquipmentMaintenanceSupplyForId.DomainId = Supply.DomainId AND EquipmentMaintenanceSupplyForId.OtherSupplyId = Supply.Id)
                                            INNER JOIN PV_System.SupplyKind SupplyKind ON (SupplyKind.Id = Supply.SupplyKindId)
                                            INNER JOIN PV.Unit Unit ON ((Unit.DomainId = Supply.DomainId OR Unit.DomainId = @NationalDomainId) AND Unit.Id = Supply.UnitId)
                                            LEFT OUTER JOIN PV.EquipmentMaintenanceSupply_SupplyBatchNumber BN ON (BN.DomainId = EquipmentMaintenanceSupplyForId.DomainId
																						AND BN.EquipmentMaintenanceId = EquipmentMaintenanceSupplyForId.EquipmentMaintenanceId
																						AND BN.OtherSupplyId = EquipmentMaintenanceSupplyForId.OtherSupplyId)
                                            WHERE EquipmentMaintenanceSupplyForId.EquipmentMaintenanceId IN (SELECT Id FROM @EquipmentMaintenanceIds)
                                                AND EquipmentMaintenanceSupplyForId.DomainId = @DomainId
GROUP BY EquipmentMaintenanceSupplyForId.EquipmentMaintenanceId, EquipmentMaintenanceSupplyForId.OtherSupplyId, Supply.Name,
EquipmentMaintenanceSupplyForId.Quantity, SupplyKind.NameResourceId,
                                        Unit.Symbol,
                                        EquipmentMaintenanceSupplyForId.Comment,
										BN.EquipmentMaintenanceId
                                            ORDER BY ENTRETIEN_PRODFACT_NOM_TYPE, ENTRETIEN_PRODFACT_NOM";

            //Récupérer les données d'export.
            DataTable dataTable = GetEquipmentMaintenanceProdFactDataTable(needsQuantity: true, needsComment: true);

            //Récupérer les coûts réels. 
            EconomicUserSettings userEconomicSettings = VelreTo.LoadUserSettings(connect, businessResult);
            // Right loading reports into its own BusinessResult, and that result is merged into
            // the caller's result only when the rights are fetched here.
            Lanlavik.Data.BusinessResult parameterBusinessResult = new Lanlavik.Data.BusinessResult();

            // Callers that already hold a FunctionManager pass it in to avoid reloading rights;
            // otherwise it is fetched with the current connection.
            if (functionManager == null)
            {
                functionManager = ComputeRightDalService.GetFunctions(connect, parameterBusinessResult);
                businessResult.Merge(parameterBusinessResult);
            }

            // Function 143 gates cost data: if it is absent or has RightType.NONE, the cost
            // dictionary stays empty and every row is exported without costs.
            var function = GetFunction143(functionManager);
            Dictionary<Guid/*EquipmentMaintenanceId*/, Lanlavik.PV.Common.Equipment.EquipmentMaintenanceCost> result = new Dictionary<Guid, EquipmentMaintenanceCost>();
            // Costs are computed for all filtered maintenances before the supply query, so the
            // read loop can look them up by maintenance id.
            if (function != null && function.RightType != RightType.NONE)
            {
                result = LoadEquipmentMaintenanceProdFactEconomicDatas(userEconomicSettings, businessResult, connect, filter);
            }

            //liste des produits/fournitures d'un entretien
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, TransactionScopeOption.RequiresNew, businessResult))
            {
                // The command uses the session's connection; all three parameters must be bound
                // before ExecuteReader.
                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(sql))
                {
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@NationalDomainId"));
                    // The maintenance ids travel as a table-valued parameter, which the SQL reads
                    // through "SELECT Id FROM @EquipmentMaintenanceIds".
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentMaintenanceIds", filter.Ids));

                    using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
                    {
                        // Each reader row is one supply of one maintenance. It is written to the
                        // table at most once per matching cost entry, or once without cost.
                        while (dataAccessReaderResult.Read())
                        {
                            Guid id = dataAccessReaderResult.GetGuidValue("ENTRETIEN_ID");
                            Guid tmpidappro = dataAccessReaderResult.GetGuidValue("ENTRETIEN_ID_APPRO");
                            // Re-checks the right so that rows never reach result[id] when costs
                            // were not loaded.
                            if (function != null && function.RightType != RightType.NONE)
                            {
                                // The cost dictionary is keyed by maintenance id, as built by
                                // LoadEquipmentMaintenanceProdFactEconomicDatas from the same
                                // filter.Ids.
                                Lanlavik.PV.Common.Equipment.EquipmentMaintenanceCost equipmentMaintenanceCost = result[id];
                                // When the cost has a per-supply breakdown, only entries whose key
                                // equals this row's supply id produce a table row. A supply with
                                // no matching key in CostBySupply adds nothing.
                                if (equipmentMaintenanceCost.CostBySupply != null)
                                {
                                    foreach (var costbysupply in equipmentMaintenanceCost.CostBySupply)
                                    {
                                        if (costbysupply.Key == tmpidappro)
                                        {
                                            // The flags match those used to build the table, with
                                            // quantity and comment and without duration, so the
                                            // filled columns line up with the created ones.
                                            FillMaintenanceProdFactDataTable(dataTable, dataAccessReaderResult, costbysupply.Value,
                                                                                        needsQuantity: true, needsComment: true, needsDuration: false);
                                        }
                                    }
                                }
                                else
                                {
                                    // No per-supply breakdown for this maintenance: the row is
                                    // exported with a null cost.
                                    FillMaintenanceProdFactDataTable(dataTable, dataAccessReaderResult, null, true, true, false);
                                }
                            }
                            else
                            {
                                // The user lacks the cost right: the row is exported with a null
                                // cost.
                                FillMaintenanceProdFactDataTable(dataTable, dataAccessReaderResult, null, true, true, false);
                            }
                        }
                    }
                }

                // Complete is called only when no error was recorded. The session was opened with
                // RequiresNew, the System.Transactions option for a scope independent of any
                // ambient transaction.
                if (businessResult.IsSuccess)
                    dataAccessSession.Complete();
            }
            // Returns a reader over the in-memory table, filled after the database reader and
            // session have been disposed.
            return dataTable.CreateDataReader();
        }

        /// <summary>
        /// Loads soil analyses by id and returns one row per analysis, with one value, unit,
        /// conversion coefficient and, for some items, a fertility class per measured element. The
        /// caller's optional orderBy is appended to the query only if MaintenanceOrderByClauseRegex
        /// accepts it. The order in which analyses first appear in the reader decides their row
        /// order in the result.
        /// </summary>
        public static IDataReader LoadSoilAnalysis(List<Guid> soilAnalysisIds, string orderBy, Connect connect, BusinessResult businessResult)
        {
            // The ids list itself must not be null, while an empty list is handled below with a
            // dedicated query.
            ParameterHelper.CheckNullParameter(soilAnalysisIds, "soilAnalysisIds");

            Connect connectLocal;
            string sqlRequest = "";

            // A null businessResult is replaced so that the SQL error handler in the catch block
            // always has a target.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // The command is created from this local connection; the reader below is opened with
            // CloseConnection, so closing the reader also closes that connection.
            connectLocal = DalHelper.GetConnectLocal(connect);

            SqlDataReader SqlDataReader;

            // The column order here is positional and must stay identical to the object array in
            // donnee.Rows.Add below. Adding, removing or reordering a column on one side only
            // shifts every later value into the wrong column.
            DataTable donnee = new DataTable { Locale = CultureInfo.CurrentCulture };

            donnee.Columns.Add("NOM_GROUPE_EXPLOITATION", typeof(string));
            donnee.Columns.Add("DATE", typeof(DateTime));
            donnee.Columns.Add("NOM", typeof(string));
            donnee.Columns.Add("NUMERO", typeof(string));
            donnee.Columns.Add("PROFONDEUR_PRELEVEMENT", typeof(decimal));
            donnee.Columns.Add("COMMENTAIRE", typeof(string));
            donnee.Columns.Add("VISIBILITE", typeof(short));
            donnee.Columns.Add("PH_EAU", typeof(decimal));
            donnee.Columns.Add("PH_KCL", typeof(decimal));
            donnee.Columns.Add("TENEUR_CALCAIRE_TOTAL", typeof(decimal));
            donnee.Columns.Add("UNITE_TENEUR_CALCAIRE_TOTAL", typeof(string));
            donnee.Columns.Add("COEFF_CONV_UNITE_TENEUR_CALCAIRE_TOTAL", typeof(decimal));
            donnee.Columns.Add("TENEUR_CALCAIRE_ACTIF", typeof(decimal));
            donnee.Columns.Add("UNITE_TENEUR_CALCAIRE_ACTIF", typeof(string));
            donnee.Columns.Add("COEFF_CONV_UNITE_TENEUR_CALCAIRE_ACTIF", typeof(decimal));
            donnee.Columns.Add("TENEUR_MATIERE_ORGANIQUE", typeof(decimal));
            donnee.Columns.Add("UNITE_TENEUR_MATIERE_ORGANIQUE", typeof(string));
            donnee.Columns.Add("COEFF_CONV_UNITE_TENEUR_MATIERE_ORGANIQUE", typeof(decimal));
            donnee.Columns.Add("CODE_CLASSE_FERTILITE_MATIERE_ORGANIQUE", typeof(string));
            donnee.Columns.Add("LIBELLE_CLASSE_FERTILITE_MATIERE_ORGANIQUE", typeof(string));
            donnee.Columns.Add("TENEUR_CARBONE_ORGANIQUE_TOTAL", typeof(decimal));
            donnee.Columns.Add("UNITE_TENEUR_CARBONE_ORGANIQUE_TOTAL", typeof(string));
            donnee.Columns.Add("COEFF_CONV_UNITE_TENEUR_CARBONE_ORGANIQUE_TOTAL", typeof(decimal));
            donnee.Columns.Add("RAPPORT_C_SUR_N", typeof(decimal));
            donnee.Columns.Add("TENEUR_P2O5", typeof(decimal));
            donnee.Columns.Add("UNITE_TENEUR_P2O5", typeof(string));
            donnee.Columns.Add("COEFF_CONV_UNITE_TENEUR_P2O5", typeof(decimal));
            donnee.Columns.Add("CODE_CLASSE_FERTILITE_P2O5", typeof(string));
            donnee.Columns.Add("LIBELLE_CLASSE_FERTILITE_P2O5", typeof(string));
            donnee.Columns.Add("TENEUR_K2O", typeof(decimal));
            donnee.Columns.Add("UNITE_TENEUR_K2O", typeof(string));
            donnee.Columns.Add("COEFF_CONV_UNITE_TENEUR_K2O", typeof(decimal));
            donnee.Columns.Add("CODE_CLASSE_FERTILITE_K2O", typeof(string));
            donnee.Columns.Add("LIBELLE_CLASSE_FERTILITE_K2O", typeof(string));
            donnee.Columns.Add("TENEUR_CAO_ECHANGEABLE", typeof(decimal));
            donnee.Columns.Add("UNITE_TENEUR_CAO_ECHANGEABLE", typeof(string));
            donnee.Columns.Add("COEFF_CONV_UNITE_TENEUR_CAO_ECHANGEABLE", typeof(decimal));
            donnee.Columns.Add("TENEUR_MGO", typeof(decimal));
            donnee.Columns.Add("UNITE_TENEUR_MGO", typeof(string));
            donnee.Columns.Add("COEFF_CONV_UNITE_TENEUR_MGO", typeof(decimal));
            donnee.Columns.Add("CODE_CLASSE_FERTILITE_MGO", typeof(string));
            donnee.Columns.Add("LIBELLE_CLASSE_FERTILITE_MGO", typeof(string));
            donnee.Columns.Add("TENEUR_SOUFRE", typeof(decimal));
            donnee.Columns.Add("UNITE_TENEUR_SOUFRE", typeof(string));
            donnee.Columns.Add("COEFF_CONV_UNITE_TENEUR_SOUFRE", typeof(decimal));
            donnee.Columns.Add("TENEUR_N_TOTAL", typeof(decimal));
            donnee.Columns.Add("UNITE_TENEUR_N_TOTAL", typeof(string));
            donnee.Columns.Add("COEFF_CONV_UNITE_TENEUR_N_TOTAL", typeof(decimal));
            donnee.Columns.Add("CODE_CLASSE_FERTILITE_N_TOTAL", typeof(string));
            donnee.Columns.Add("LIBELLE_CLASSE_FERTILITE_N_TOTAL", typeof(string));
            donnee.Columns.Add("TENEUR_N_NITRIQUE", typeof(decimal));
            donnee.Columns.Add("UNITE_TENEUR_N_NITRIQUE", typeof(string));
            donnee.Columns.Add("COEFF_CONV_UNITE_TENEUR_N_NITRIQUE", typeof(decimal));
            donnee.Columns.Add("TENEUR_N_AMMONIACAL", typeof(decimal));
            donnee.Columns.Add("UNITE_TENEUR_N_AMMONIACAL", typeof(string));
            donnee.Columns.Add("COEFF_CONV_UNITE_TENEUR_N_AMMONIACAL", typeof(decimal));
            donnee.Columns.Add("TENEUR_N_MINERAL", typeof(decimal));
            donnee.Columns.Add("UNITE_TENEUR_N_MINERAL", typeof(string));
            donnee.Columns.Add("COEFF_CONV_UNITE_TENEUR_N_MINERAL", typeof(decimal));
            donnee.Columns.Add("TENEUR_N_ORGANIQUE", typeof(decimal));
            donnee.Columns.Add("UNITE_TENEUR_N_ORGANIQUE", typeof(string));
            donnee.Columns.Add("COEFF_CONV_UNITE_TENEUR_N_ORGANIQUE", typeof(decimal));
            // donnee is returned as a reader from inside this using block, so the table is
            // disposed when the method exits.
            using (donnee)
            {
                // analyses holds one representation per distinct analysis id, and analysesByGuid
                // maps each id to its index in that list. This lets several reader rows for the
                // same analysis fill a single object.
                List<SoilAnalysisRepresentation> analyses = new List<SoilAnalysisRepresentation>();
                Dictionary<Guid, int> analysesByGuid = new Dictionary<Guid, int>();
                try
                {
                    //Recherche des données d'une analyse
                    sqlRequest = @"
                            SELECT
                                    SAnalysis.Id            AS IDT_ANALYSE_SOL,
                                    FG.Name                 AS NOM_GROUPE_EXPLOITATION,
                                    SAnalysis.AnalysisDate  AS DATE,
                                    SAnalysis.Number        AS NUMERO,
                                    SAnalysis.Name          AS NOM,
                                    SAnalysis.SamplingDepth AS PROFONDEUR_PRELEVEMENT,
                                    SAnalysis.Comment       AS COMMENTAIRE,
                                    SAnalysis.IsVisible     AS VISIBILITE,
                                    SAnalysis_Data.AnalysisDataId   AS DONNEE_ANALYSE,
                                    SAnalysis_Data.AnalysisValue    AS VALEUR_ANALYSE,
                                    PV.Unit.Conversion      AS CONVERSION,
                                    PV.Unit.Symbol          AS SYMBOLE,
                                    " + SqlQueryService.GetResourceString("PV_System.ElementContentClass.Code") + @" AS CODE_ELEMENTCONTENTCLASS, 
                                    " + SqlQueryService.GetResourceString("PV_System.ElementContentClass.Name") + @" AS LIBELLE_ELEMENTCONTENTCLASS 
                            FROM
                                PV.SoilAnalysis AS SAnalysis
                                INNER JOIN PV.FarmGroup AS FG ON (SAnalysis.DomainId = FG.DomainId AND SAnalysis.FarmGroupId = FG.Id)
                                INNER JOIN PV.SoilAnalysis_AnalysisData AS SAnalysis_Data ON (SAnalysis_Data.DomainId = SAnalysis.DomainId AND SAnalysis_Data.SoilAnalysisId = SAnalysis.Id)
                                LEFT OUTER JOIN PV_System.ElementContentClass ON (PV_System.ElementContentClass.Id = SAnalysis_Data.ElementContentClassId)
                                INNER JOIN PV.Unit ON (SAnalysis_Data.UnitId = PV.Unit.Id)

                            WHERE
                                SAnalysis.Id IN (SELECT Id FROM @SoilAnalysisIds)
                                AND
                                SAnalysis.DomainId = @DomainId 
                                  ";

                    // The query literal ends in whitespace, so an accepted clause follows
                    // "@DomainId" with a separating space. A null or empty value, a lone ";" or
                    // any text the regex rejects leaves the query unsorted.
                    if (!StringHelper.IsNullOrEmpty(orderBy) && orderBy != ";" && MaintenanceOrderByClauseRegex.IsMatch(orderBy))
                    {
                        sqlRequest += orderBy;
                    }

                    // With no ids, the query is replaced by a single row with every column NULL,
                    // which discards any ORDER BY appended above. That row still goes through the
                    // read loop below.
                    if (soilAnalysisIds == null || soilAnalysisIds.Count == 0)
                    {
                        sqlRequest = @"
                            SELECT
                                    NULL            AS IDT_ANALYSE_SOL,
                                    NULL                 AS NOM_GROUPE_EXPLOITATION,
                                    NULL  AS DATE,
                                    NULL        AS NUMERO,
                                    NULL          AS NOM,
                                    NULL AS PROFONDEUR_PRELEVEMENT,
                                    NULL     AS COMMENTAIRE,
                                    NULL    AS VISIBILITE,
                                    NULL   AS DONNEE_ANALYSE,
                                    NULL    AS VALEUR_ANALYSE,
                                    NULL      AS CONVERSION,
                                    NULL          AS SYMBOLE,
                                    NULL AS CODE_ELEMENTCONTENTCLASS,
                                    NULL    AS LIBELLE_ELEMENTCONTENTCLASS
                                    ";
                    }

                    // Parameters are cleared before binding so the command carries only the domain
                    // id and the id table.
                    DbCommand dbCommand = connectLocal.CreateSqlCommand(sqlRequest);
                    dbCommand.Parameters.Clear();
                    dbCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    dbCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SoilAnalysisIds", soilAnalysisIds));
                    // CommandBehavior.CloseConnection ties the connection's lifetime to this
                    // reader, so the Close call below also releases the connection.
                    SqlDataReader = (SqlDataReader)dbCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    // The query returns one row per (analysis, analysis data) pair. For example,
                    // an analysis measured for phosphorus and potassium yields two rows with the
                    // same IDT_ANALYSE_SOL.
                    while (SqlDataReader.Read())
                    {
                        Guid guid = SqlQueryService.GetGuidFromDataReader(SqlDataReader, "IDT_ANALYSE_SOL");

                        int indexAnalysis = -1;

                        // The first row seen for an analysis supplies its header fields: farm
                        // group, date, number, name, depth, comment and visibility. Later rows for
                        // the same id only add measured values.
                        if (!analysesByGuid.ContainsKey(guid))
                        {
                            //Ajout de l'analyse
                            string farmName = SqlQueryService.GetStringFromDataReader(SqlDataReader, "NOM_GROUPE_EXPLOITATION");
                            DateTime? analysisDate = SqlQueryService.GetNullableDateFromDataReader(SqlDataReader, "DATE");
                            string number = SqlQueryService.GetStringFromDataReader(SqlDataReader, "NUMERO");
                            decimal? samplingDepth = SqlQueryService.GetNullableDecimalFromDataReader(SqlDataReader, "PROFONDEUR_PRELEVEMENT");
                            string comment = SqlQueryService.GetStringFromDataReader(SqlDataReader, "COMMENTAIRE");
                            string name = SqlQueryService.GetStringFromDataReader(SqlDataReader, "NOM");
                            short visibility = SqlQueryService.GetSmallIntFromDataReader(SqlDataReader, "VISIBILITE");

                            analyses.Add(
                                              new SoilAnalysisRepresentation
                                              {
                                                  Id = guid,
                                                  FarmName = farmName,
                                                  AnalysisDate = analysisDate,
                                                  Number = number,
                                                  Comment = comment,
                                                  Visibility = visibility,
                                                  Name = name,
                                                  SamplingDepth = samplingDepth,
                                              });

                            // The new analysis is the last element of the list, so its index is
                            // Count - 1. For example, the third distinct analysis gets index 2.
                            int indexFarm = analyses.Count - 1;

                            analysesByGuid.Add(guid, indexFarm);

                            indexAnalysis = indexFarm;
                        }
                        else
                        {
                            // A repeated id reuses the index stored when the analysis was first
                            // added.
                            indexAnalysis = analysesByGuid[guid];
                        }

                        // These columns describe the single measured item on this row. The class
                        // code and label come from a LEFT JOIN and may be absent.
                        int analysisDataId = SqlQueryService.GetIntFromDataReader(SqlDataReader, "DONNEE_ANALYSE");
                        decimal? analysisValue = SqlQueryService.GetNullableDecimalFromDataReader(SqlDataReader, "VALEUR_ANALYSE");
                        decimal coeff = SqlQueryService.GetDecimalFromDataReader(SqlDataReader, "CONVERSION");
                        string unit = SqlQueryService.GetStringFromDataReader(SqlDataReader, "SYMBOLE");
                        string code_ElementContentClass = SqlQueryService.GetStringFromDataReader(SqlDataReader, "CODE_ELEMENTCONTENTCLASS");
                        string label_ElementContentClass = SqlQueryService.GetStringFromDataReader(SqlDataReader, "LIBELLE_ELEMENTCONTENTCLASS");

                        // Routes the row's value to the properties of the element named by
                        // AnalysisDataId. If the same element appears twice for one analysis, the
                        // later row overwrites the earlier one. Ids with no case here are skipped
                        // without error. Only phosphorus, potassium, magnesium, total nitrogen and
                        // organic matter keep a fertility class code and label.
                        switch (analysisDataId)
                        {
                            case (int)AnalysisDataKind.PPhosphorus:
                                analyses[indexAnalysis].P2O5 = analysisValue;
                                analyses[indexAnalysis].UnitP2O5 = unit;
                                analyses[indexAnalysis].CoeffP2O5 = coeff;
                                analyses[indexAnalysis].Code_ElementContentClassP2O5 = code_ElementContentClass;
                                analyses[indexAnalysis].Label_ElementContentClassP2O5 = label_ElementContentClass;
                                break;

                            case (int)AnalysisDataKind.Potassium:
                                analyses[indexAnalysis].K2O = analysisValue;
                                analyses[indexAnalysis].UnitK2O = unit;
                                analyses[indexAnalysis].CoeffK2O = coeff;
                                analyses[indexAnalysis].Code_ElementContentClassK2O = code_ElementContentClass;
                                analyses[indexAnalysis].Label_ElementContentClassK2O = label_ElementContentClass;
                                break;

                            case (int)AnalysisDataKind.Calcium:
                                analyses[indexAnalysis].CaO = analysisValue;
                                analyses[indexAnalysis].UnitCaO = unit;
                                analyses[indexAnalysis].CoeffCaO = coeff;
                                break;

                            case (int)AnalysisDataKind.Magnesium:
                                analyses[indexAnalysis].MgO = analysisValue;
                                analyses[indexAnalysis].UnitMgO = unit;
                                analyses[indexAnalysis].CoeffMgO = coeff;
                                analyses[indexAnalysis].Code_ElementContentClassMgO = code_ElementContentClass;
                                analyses[indexAnalysis].Label_ElementContentClassMgO = label_ElementContentClass;
                                break;

                            case (int)AnalysisDataKind.Sulfur:
                                analyses[indexAnalysis].Sulfur = analysisValue;
                                analyses[indexAnalysis].UnitSulfur = unit;
                                analyses[indexAnalysis].CoeffSulfur = coeff;
                                break;
                            // pH values are stored without unit or coefficient, matching the
                            // output columns, which have none for them.
                            case (int)AnalysisDataKind.PHWater:
                                analyses[indexAnalysis].PHWater = analysisValue;
                                break;

                            case (int)AnalysisDataKind.PHKCL:
                                analyses[indexAnalysis].PHKCL = analysisValue;
                                break;

                            case (int)AnalysisDataKind.TotalCaCO3:
                                analyses[indexAnalysis].TotalCaCO3 = analysisValue;
                                analyses[indexAnalysis].UnitTotalCaCO3 = unit;
                                analyses[indexAnalysis].CoeffTotalCaCO3 = coeff;
                                break;

                            case (int)AnalysisDataKind.FreeCaCO3:
                                analyses[indexAnalysis].FreeCaCO3 = analysisValue;
                                analyses[indexAnalysis].UnitFreeCaCO3 = unit;
                                analyses[indexAnalysis].CoeffFreeCaCO3 = coeff;
                                break;

                            case (int)AnalysisDataKind.TotalCarbon:
                                analyses[indexAnalysis].TotalCarbon = analysisValue;
                                analyses[indexAnalysis].UnitTotalCarbon = unit;
                                analyses[indexAnalysis].CoeffTotalCarbon = coeff;
                                break;

                            case (int)AnalysisDataKind.NTotal:
                                analyses[indexAnalysis].NTotal = analysisValue;
                                analyses[indexAnalysis].UnitNtotal = unit;
                                analyses[indexAnalysis].CoeffNTotal = coeff;
                                analyses[indexAnalysis].Code_ElementContentClassNTotal = code_ElementContentClass;
                                analyses[indexAnalysis].Label_ElementContentClassNTotal = label_ElementContentClass;
                                break;

                            // The C/N ratio is stored without unit or coefficient, matching its
                            // single output column.
                            case (int)AnalysisDataKind.CNRatio:
                                analyses[indexAnalysis].CNRatio = analysisValue;
                                break;

                            case (int)AnalysisDataKind.OrganicMatter:
                                analyses[indexAnalysis].OrganicMatter = analysisValue;
                                analyses[indexAnalysis].UnitOrganicMatter = unit;
                                analyses[indexAnalysis].CoeffOrganicMatter = coeff;
                                analyses[indexAnalysis].Code_ElementContentClassOrganicMatter = code_ElementContentClass;
                                analyses[indexAnalysis].Label_ElementContentClassOrganicMatter = label_ElementContentClass;
                                break;

                            case (int)AnalysisDataKind.NitricN:
                                analyses[indexAnalysis].NitricN = analysisValue;
                                analyses[indexAnalysis].NitricNUnit = unit;
                                analyses[indexAnalysis].NitricNUnitCoeff = coeff;
                                break;

                            case (int)AnalysisDataKind.AmmoniacalN:
                                analyses[indexAnalysis].AmmoniacalN = analysisValue;
                                analyses[indexAnalysis].AmmoniacalNUnit = unit;
                                analyses[indexAnalysis].AmmoniacalNUnitCoeff = coeff;
                                break;

                            case (int)AnalysisDataKind.OrganicN:
                                analyses[indexAnalysis].OrganicN = analysisValue;
                                analyses[indexAnalysis].OrganicNUnit = unit;
                                analyses[indexAnalysis].OrganicNUnitCoeff = coeff;
                                break;

                            case (int)AnalysisDataKind.MineralN:
                                analyses[indexAnalysis].MineralN = analysisValue;
                                analyses[indexAnalysis].MineralNUnit = unit;
                                analyses[indexAnalysis].MineralNUnitCoeff = coeff;
                                break;
                        }
                    }

                    // Closing the reader also closes connectLocal because of CloseConnection.
                    SqlDataReader.Close();
                }
                catch (SqlException sqlException)
                {
                    // The SQL error is recorded in businessResult before being rethrown, so the
                    // caller receives both the exception and the translated business error.
                    new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                    throw;
                }

                // One table row per analysis, in order of first appearance in the reader. An
                // element never measured leaves its value, unit and coefficient null.
                foreach (var analyse in analyses)
                {
                    // Positional values: this order must match the Columns.Add sequence above,
                    // from NOM_GROUPE_EXPLOITATION to COEFF_CONV_UNITE_TENEUR_N_ORGANIQUE.
                    donnee.Rows.Add(new object[] { analyse.FarmName,
                                                   analyse.AnalysisDate,
                                                   analyse.Name,
                                                   analyse.Number,
                                                   analyse.SamplingDepth,
                                                   analyse.Comment,
                                                   analyse.Visibility,
                                                   analyse.PHWater,
                                                   analyse.PHKCL,
                                                   analyse.TotalCaCO3,
                                                   analyse.UnitTotalCaCO3,
                                                   analyse.CoeffTotalCaCO3,
                                                   analyse.FreeCaCO3,
                                                   analyse.UnitFreeCaCO3,
                                                   analyse.CoeffFreeCaCO3,
                                                   analyse.OrganicMatter,
                                                   analyse.UnitOrganicMatter,
                                                   analyse.CoeffOrganicMatter,
                                                   analyse.Code_ElementContentClassOrganicMatter,
                                                   analyse.Label_ElementContentClassOrganicMatter,
                                                   analyse.TotalCarbon,
                                                   analyse.UnitTotalCarbon,
                                                   analyse.CoeffTotalCarbon,
                                                   analyse.CNRatio,
                                                   analyse.P2O5,
                                                   analyse.UnitP2O5,
                                                   analyse.CoeffP2O5,
                                                   analyse.Code_ElementContentClassP2O5,
                                                   analyse.Label_ElementContentClassP2O5,
                                                   analyse.K2O,
                                                   analyse.UnitK2O,
                                                   analyse.CoeffK2O,
                                                   analyse.Code_ElementContentClassK2O,
                                                   analyse.Label_ElementContentClassK2O,
                                                   analyse.CaO,
                                                   analyse.UnitCaO,
                                                   analyse.CoeffCaO,
                                                   analyse.MgO,
                                                   analyse.UnitMgO,
                                                   analyse.CoeffMgO,
                                                   analyse.Code_ElementContentClassMgO,
                                                   analyse.Label_ElementContentClassMgO,
                                                   analyse.Sulfur,
                                                   analyse.UnitSulfur,
                                                   analyse.CoeffSulfur,
                                                   analyse.NTotal,
                                                   analyse.UnitNtotal,
                                                   analyse.CoeffNTotal,
                                                   analyse.Code_ElementContentClassNTotal,
                                                   analyse.Label_ElementContentClassNTotal,
                                                   analyse.NitricN,
                                                   analyse.NitricNUnit,
                                                   analyse.NitricNUnitCoeff,
                                                   analyse.AmmoniacalN,
                                                   analyse.AmmoniacalNUnit,
                                                   analyse.AmmoniacalNUnitCoeff,
                                                   analyse.MineralN,
                                                   analyse.MineralNUnit,
                                                   analyse.MineralNUnitCoeff,
                                                   analyse.OrganicN,
                                                   analyse.OrganicNUnit,
                                                   analyse.OrganicNUnitCoeff});
                }

                // Returns a reader over the filled in-memory table rather than over the database.
                return donnee.CreateDataReader();
            }
        }

        /// <summary>
        /// Charger le code dévise
        /// </summary>
        private static string LoadCurrencySymbolForEquipmentMaintenanceCosts(BusinessResult businessResult, FunctionManager functionManager)
        {
            //Code de Devise.
            Lanlavik.Data.BusinessResult parameterBusinessResult = new Lanlavik.Data.BusinessResult();

            // The symbol comes from the country managed by the solution, as resolved through the
            // function manager, not from the user's settings.
            string currencySymbol = FunctionManagerServerHelper.GetSolutionManagedCountryCurrencySymbol(functionManager, parameterBusinessResult);

            // The lookup reports into a separate BusinessResult, which is then merged, so its
            // messages reach the caller's result.
            businessResult.Merge(parameterBusinessResult);

            return currencySymbol;
        }

        /// <summary>
        /// Charger les données économiques des prouits et fournitures de l'entretien des matériels.
        /// </summary>
        private static Dictionary<Guid, EquipmentMaintenanceCost> LoadEquipmentMaintenanceProdFactEconomicDatas(EconomicUserSettings setting, BusinessResult businessResult,
            Connect connect, EquipmentMaintenanceFilter filter)
        {
            // Produces the per-maintenance costs used by LoadEquipmentMaintenanceSupply, keyed by
            // maintenance id.
            Dictionary<Guid, EquipmentMaintenanceCost> result = new Dictionary<Guid, EquipmentMaintenanceCost>();
            MaintenanceCostLoader loader = new MaintenanceCostLoader(connect, businessResult);
            // The loader fetches the maintenances for filter.Ids together with the repartitions,
            // supply prices and third-party prices the computation needs.
            loader.Load(filter.Ids);
            foreach (Engine.Economic.Equipments.EquipmentMaintenance maintenance in loader.Maintenances)
            {
                // The supply cost kind from the user's economic settings decides which supply
                // prices the computation uses.
                EquipmentMaintenanceCost cost = MaintenanceCostComputer.Compute(maintenance, loader.Repartitions, loader.SupplyPrices, loader.ThirdPrices, (SupplyCostKind)setting.SupplyCostKindId);
                // When the maintenance is spread over several harvest years, only TotalCost is
                // divided by that count. For example, a TotalCost of 900 over 3 years becomes 300.
                // The CostBySupply values used by the export are left as computed.
                if (maintenance.DepreciationHarvestYearCount != null)
                {
                    cost.TotalCost /= maintenance.DepreciationHarvestYearCount.Value;
                }
                // Dictionary.Add throws if the loader yields the same maintenance id twice.
                result.Add(maintenance.Id, cost);
            }
            return result;
        }

        /// <summary>
        /// Looks up function "143". The "as" cast returns null when the function is not a
        /// FunctionPV, and callers treat null the same as having no right.
        /// </summary>
        private static FunctionPV GetFunction143(FunctionManager functionManager)
        {
            return functionManager.GetFunction("143") as FunctionPV;
        }
    }
}
