/*
 * Builds the SQL reads behind printed reports about a field action: supply totals per crop, one
 * row of computed crop and supply values, and totals per third party. Each loader gets a local
 * connection from the caller's Connect, adds a domain-id parameter to its query and returns an
 * IDataReader. A SqlException is passed to SqlDataExceptionHandler, which records it in the
 * BusinessResult, and is then rethrown. The calculated-properties loader runs only the lookups
 * whose column names appear in the filter's UsedFields and packs the results into a one-row
 * DataTable. Private helpers build the SqlCommands it runs, and some of them return null when
 * there is nothing to query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Engine.Diagnosis.Phyto;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        /// <summary>
        /// Returns one row per crop and supply pair used by the action, with the supply id and name
        /// and the crop id and name. The reader is opened with CloseConnection, so the caller must
        /// close it to release the connection.
        /// </summary>
        public static IDataReader LoadActionCropTotalSupply(ActionCropTotalSupplyPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            // A null businessResult is replaced by a local one so the exception handler always has
            // somewhere to write, but the caller never sees that local instance.
            if (businessResult == null) { businessResult = new BusinessResult(); }
            SqlDataReader reader;
            var connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                // Harvest is LEFT joined, so plots with no crop still count: their crop columns
                // come back NULL and are grouped together as one crop row per supply.
                var sqlQuery = @" 
SELECT 
    PV.ActionSupply.SupplyId AS IDAPPRO,
    PV.Harvest.Name AS NOM_CULTURE,
    PV.Supply.Name AS NOM_APPRO,
    PV.Harvest.Id AS IDCULTURE
FROM
    PV.ActionSupport 
		INNER JOIN PV.ActionSupply ON PV.ActionSupply.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupply.DomainId = PV.ActionSupport.DomainId
        INNER JOIN PV.Supply ON PV.Supply.Id = PV.ActionSupply.SupplyId AND PV.Supply.DomainId = PV.ActionSupply.DomainId
		INNER JOIN PV.Plot ON PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId
        LEFT OUTER JOIN PV.Harvest ON PV.Harvest.DomainId = PV.Plot.DomainId AND PV.Harvest.Id = PV.Plot.CropId
 WHERE
    PV.ActionSupply.DomainId = @DomainId AND PV.ActionSupport.ActionId = @ActionId ";
                // The FarmId clause and the @FarmId parameter further down are added under the
                // same test. Change both together, or the command will reference a parameter that
                // was never supplied.
                if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
                {
                    sqlQuery += " AND PV.Plot.FarmId = @FarmId ";
                }
                // The grouping keys match the selected columns, so each supply appears once per
                // crop no matter how many plots or supports use it.
                sqlQuery += @" GROUP BY 
PV.Harvest.Id,
PV.Harvest.Name, 
PV.ActionSupply.SupplyId,
PV.Supply.Name ";

                // orderBy is appended as raw text after GROUP BY. The caller supplies the whole
                // clause, including ORDER BY, or passes an empty string.
                sqlQuery += orderBy;

                var query = connectLocal.CreateSqlCommand(sqlQuery);
                query.Parameters.Clear();

                query.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                query.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", filter.ActionId));
                if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
                {
                    query.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.FarmId.Value));
                }

                // CommandBehavior.CloseConnection ties the connection's lifetime to the returned
                // reader, which is why nothing here disposes connectLocal.
                reader = query.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException e)
            {
                new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                // The bare throw keeps the original stack trace after the handler has recorded the
                // error.
                throw;
            }
            return reader;
        }

        /// <summary>
        /// Computes the values that fill the crop and supply fields of a printed action. Each value
        /// is fetched only when its column name is in filter.UsedFields, and it keeps its default
        /// when it is not requested or not found. The result is always a single-row reader with
        /// eight fixed columns.
        /// </summary>
        public static IDataReader LoadActionCropTotalSupplyCalculatedProperties(ActionCropTotalSupplyCalculatedPropertiesPrintingFilter filter, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            if (businessResult == null) { businessResult = new BusinessResult(); }
            SqlCommand query;
            SqlDataReader reader = null;
            string sqlQuery;

            // Stays null until the DAR lookup or the approved-dose lookup needs it. The first of
            // those two branches to run fills it, and the other reuses it.
            List<Guid> supportIdList = null;

            string cadastralPlotOrder = string.Empty;
            var harvestVarietyList = new List<string>();
            var approvedDoseSymbol = string.Empty;
            int? arrivedPeriod = null;
            int? maxArrivedPeriod = null;
            // These defaults are what gets printed when the dose lookup does not return exactly
            // one row: a dose of 0, a factor of 1 and empty symbol and type.
            decimal approvedDose = 0;
            decimal approvedDoseFactor = 1;
            var approvedDoseType = "";

            // All reads run inside one transaction scope whose option comes from the caller's
            // Connect, and the local connection is released in the finally block below.
            using (var txs = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                var connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    #region Values using OrderBy

                    if (filter.UsedFields.Contains("INTERV_CULTURE_ORDRE_PARC_CADASTRALE"))
                    {
                        // Asks for the cadastral plot order filtered by both action and crop. Its
                        // BusinessResult messages are merged into the caller's result before the
                        // value is read.
                        var resultCadastralPlotOrder = GetCadastralPlotOrder(new CadastralPlotOrderFilter
                        {
                            ByAction = true,
                            ByCrop = true,
                            ActionId = filter.ActionId,
                            FarmId = filter.FarmId,
                            CropId = filter.CropId,
                        }, connectLocal);
                        businessResult.Merge(resultCadastralPlotOrder);
                        cadastralPlotOrder = resultCadastralPlotOrder.Value.CadastralPlotOrder;
                    }

                    // The variety list needs a crop. With no CropId this block is skipped and the
                    // column prints as an empty string.
                    if (filter.UsedFields.Contains("INTERV_CULTURE_LISTE_VARIETES") && !GuidHelper.IsNullOrEmpty(filter.CropId))
                    {
                        // Varieties come from the plot's VarietyId joined to Harvest, restricted
                        // to plots of the requested crop. DISTINCT removes duplicates when several
                        // plots share a variety.
                        sqlQuery = @" 
SELECT DISTINCT PV.Harvest.Name 
FROM PV.ActionSupport_Supply 
    INNER JOIN PV.Plot ON PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId AND PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId
    INNER JOIN PV.Harvest ON PV.Harvest.Id = PV.Plot.VarietyId AND PV.Harvest.DomainId = PV.Plot.DomainId
WHERE PV.ActionSupport_Supply.DomainId = @DomainId 
	AND PV.ActionSupport_Supply.ActionId = @ActionId  
    AND PV.Plot.CropId = @CropId ";
                        if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
                        {
                            sqlQuery += " AND PV.Plot.FarmId = @FarmId";
                        }

                        query = connectLocal.CreateSqlCommand(sqlQuery);
                        query.Parameters.Clear();

                        query.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        query.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", filter.CropId.Value));
                        query.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", filter.ActionId));
                        if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
                        {
                            query.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.FarmId.Value));
                        }

                        // This reader is opened without CloseConnection and is closed by hand,
                        // because the same connection runs the later queries in this method.
                        reader = query.ExecuteReader();

                        while (reader.Read())
                        {
                            harvestVarietyList.Add(SqlQueryService.GetStringFromDataReader(reader, "Name"));
                        }
                        reader.Close();
                    }

                    // DAR needs both a crop, to pick the supports, and a supply. The support ids
                    // are fetched here and kept in supportIdList for the dose lookup.
                    if (filter.UsedFields.Contains("INTERV_CULTURE_APPRO_DAR")
                        && !GuidHelper.IsNullOrEmpty(filter.CropId) && !GuidHelper.IsNullOrEmpty(filter.SupplyId))
                    {
                        supportIdList = GetSupportIds(filter.ActionId, filter.CropId, filter.FarmId, connectLocal);
                        query = GetDARCommand(filter.ActionId, filter.SupplyId.Value, supportIdList, connectLocal);

                        // GetDARCommand returns null when the action has no approved uses.
                        // arrivedPeriod then stays null and prints as 0.
                        if (query != null)
                        {
                            try
                            {
                                reader = query.ExecuteReader();

                                // Only the first row is read, even if several approved uses of the
                                // supply match.
                                if (reader.Read())
                                {
                                    arrivedPeriod = SqlQueryService.GetNullableIntFromDataReader(reader, "DAR");
                                }
                                reader.Close();
                            }
                            catch (SqlException e)
                            {
                                new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                                throw;
                            }
                        }
                    }

                    // The maximum DAR needs only a supply here. GetMaxDARCommand itself returns
                    // null when CropId is missing, and the value then stays null.
                    if (filter.UsedFields.Contains("INTERV_CULTURE_APPRO_DAR_MAX") && !GuidHelper.IsNullOrEmpty(filter.SupplyId))
                    {
                        query = GetMaxDARCommand(filter.SupplyId.Value, filter.CropId, connectLocal);

                        if (query != null)
                        {
                            try
                            {
                                reader = query.ExecuteReader();

                                // MAX over no rows still returns one row holding NULL, so
                                // maxArrivedPeriod can end up null and print as 0.
                                if (reader.Read())
                                {
                                    maxArrivedPeriod = SqlQueryService.GetNullableIntFromDataReader(reader, "MAXDAR");
                                }
                                reader.Close();
                            }
                            catch (SqlException e)
                            {
                                new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                                throw;
                            }
                        }
                    }

                    // Any one of the four dose columns triggers a single lookup, which fills all
                    // four values at once.
                    if (filter.UsedFields.Contains("INTERV_CULTURE_APPRO_DOSE_HOMOLOGUE")
                        || filter.UsedFields.Contains("INTERV_CULTURE_APPRO_SYMBOL_UNITE_DOSE_HOMOLOGUE")
                        || filter.UsedFields.Contains("INTERV_CULTURE_APPRO_CONVERSION_UNITE_DOSE_HOMOLOGUE")
                        || filter.UsedFields.Contains("INTERV_CULTURE_APPRO_TYPE_UNITE_DOSE_HOMOLOGUE"))
                    {
                        if (!GuidHelper.IsNullOrEmpty(filter.SupplyId))
                        {
                            // Reuses the support ids from the DAR branch when that branch ran,
                            // which saves a second query.
                            if (supportIdList == null)
                            {
                                supportIdList = GetSupportIds(filter.ActionId, filter.CropId, filter.FarmId, connectLocal);
                            }
                            var resultApprovedDoseData = GetActionSupportSupplyApprovedDoseDatas(filter.CropId, filter.SupplyId.Value, supportIdList, filter.ActionId, connectLocal);
                            businessResult.Merge(resultApprovedDoseData);
                            var approvedDoseDatas = resultApprovedDoseData.Value;
                            // Columns are read by position: 1 is the dose, 2 the unit symbol, 3
                            // the unit factor, 4 the unit type and 5 the reference factor. With
                            // zero rows or more than one row, every dose value keeps its default.
                            using (var dt = new DataView(approvedDoseDatas))
                            {
                                if (dt.Count == 1)
                                {
                                    approvedDose = (decimal)dt[0][1];
                                    approvedDoseFactor = (decimal)dt[0][3];
                                    var referenceApprovedDoseFactor = (decimal)dt[0][5];
                                    // The dose is scaled by the ratio of its unit factor to the
                                    // reference factor. For example, a dose of 2 with factor 1000
                                    // and reference 1 gives 2 × 1000 / 1 = 2000. A zero dose skips
                                    // the division, so the reference factor is never used as a
                                    // divisor in that case.
                                    if (approvedDose != decimal.Zero)
                                    {
                                        approvedDose = approvedDose * approvedDoseFactor / referenceApprovedDoseFactor;
                                    }
                                    approvedDoseSymbol = (string)dt[0][2];
                                    approvedDoseType = (string)dt[0][4];
                                }
                            }
                        }
                    }

                    #endregion Values using OrderBy
                }
                catch (SqlException e)
                {
                    new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                    throw;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // The column order must match the value order in Rows.Add below, because values are
            // placed by position.
            using (DataTable dt = new DataTable { Locale = CultureInfo.CurrentCulture })
            {
                dt.Columns.Add("INTERV_CULTURE_ORDRE_PARC_CADASTRALE", typeof(string));
                dt.Columns.Add("INTERV_CULTURE_LISTE_VARIETES", typeof(string));
                dt.Columns.Add("INTERV_CULTURE_APPRO_DAR", typeof(int));
                dt.Columns.Add("INTERV_CULTURE_APPRO_DAR_MAX", typeof(int));
                dt.Columns.Add("INTERV_CULTURE_APPRO_DOSE_HOMOLOGUE", typeof(decimal));
                dt.Columns.Add("INTERV_CULTURE_APPRO_SYMBOL_UNITE_DOSE_HOMOLOGUE", typeof(string));
                dt.Columns.Add("INTERV_CULTURE_APPRO_CONVERSION_UNITE_DOSE_HOMOLOGUE", typeof(decimal));
                dt.Columns.Add("INTERV_CULTURE_APPRO_TYPE_UNITE_DOSE_HOMOLOGUE", typeof(string));
                // Varieties are joined with ", ", so a list of "A" and "B" prints as "A, B".
                // Missing DAR values become 0 through GetValueOrDefault.
                dt.Rows.Add(new object[] { cadastralPlotOrder, String.Join(", ", harvestVarietyList), arrivedPeriod.GetValueOrDefault(), maxArrivedPeriod.GetValueOrDefault(), approvedDose, approvedDoseSymbol, approvedDoseFactor, approvedDoseType });
                return dt.CreateDataReader();
            }
        }

        #region ActionCropTotalSupplyCalculatedPropertyPrintingFilter

        /// <summary>
        /// Returns a command that selects the DAR of the supply's approved uses for the action on
        /// the given supports, or null when there is nothing approved.
        /// </summary>
        private static SqlCommand GetDARCommand(Guid actionId, Guid supplyId, List<Guid> supportIds, Connect connectLocal)
        {
            SqlCommand dARCommand = null;

            Dictionary<Guid, List<Guid>> approvedPhytoUseIdsPerActionIds = new Dictionary<Guid, List<Guid>>();

            List<Guid> noPhytoUsesPerDosageUnitsPerSupplierActionIds = new List<Guid>();

            PhytoDiagnosisManagerService phytoDiagnosisService = new PhytoDiagnosisManagerService();
            // The service fills approvedPhytoUseIdsPerActionIds, keyed by action id. The list of
            // actions without uses is created only because the call requires it and is not read
            // afterwards.
            phytoDiagnosisService.GetApprovedPhytoUseIdsBySupportIds(actionId, supportIds, approvedPhytoUseIdsPerActionIds, noPhytoUsesPerDosageUnitsPerSupplierActionIds, connectLocal);

            if (approvedPhytoUseIdsPerActionIds.ContainsKey(actionId))
            {
                List<Guid> approvedPhytoUseIds;
                approvedPhytoUseIdsPerActionIds.TryGetValue(actionId, out approvedPhytoUseIds);

                // An empty id list yields no command instead of a query against an empty table
                // parameter.
                if (approvedPhytoUseIds.Count > 0)
                {
                    // The approved use ids are passed as a table-valued parameter, and IN (SELECT
                    // Id FROM @PhytoUseIds) limits the uses to that set.
                    var sqlQuery = @"
SELECT PV.PhytoUse.DAR
FROM PV.PhytoUse
WHERE PV.PhytoUse.DomainId = @DomainId
AND PV.PhytoUse.PhytoSupplyId = @SupplyId
AND PV.PhytoUse.Id IN (Select Id FROM @PhytoUseIds) ;";

                    dARCommand = connectLocal.CreateSqlCommand(sqlQuery);

                    dARCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    dARCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                    dARCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoUseIds", approvedPhytoUseIds));
                }
            }

            return dARCommand;
        }

        /// <summary>
        /// Uses the same approved-use lookup as GetDARCommand but selects the distance of the use's
        /// DVP kind, joined from PV_System.DVPKind. It returns null when the action has no approved
        /// use ids.
        /// </summary>
        private static SqlCommand GetDVPCommand(Guid actionId, Guid supplyId, List<Guid> supportIds, Connect connectLocal)
        {
            SqlCommand dARCommand = null;

            Dictionary<Guid, List<Guid>> approvedPhytoUseIdsPerActionIds = new Dictionary<Guid, List<Guid>>();

            List<Guid> noPhytoUsesPerDosageUnitsPerSupplierActionIds = new List<Guid>();

            PhytoDiagnosisManagerService phytoDiagnosisService = new PhytoDiagnosisManagerService();
            phytoDiagnosisService.GetApprovedPhytoUseIdsBySupportIds(actionId, supportIds, approvedPhytoUseIdsPerActionIds, noPhytoUsesPerDosageUnitsPerSupplierActionIds, connectLocal);

            if (approvedPhytoUseIdsPerActionIds.ContainsKey(actionId))
            {
                List<Guid> approvedPhytoUseIds;
                approvedPhytoUseIdsPerActionIds.TryGetValue(actionId, out approvedPhytoUseIds);

                if (approvedPhytoUseIds.Count > 0)
                {
                    // The INNER JOIN drops approved uses that have no DVP kind, so such uses
                    // produce no row.
                    var sqlQuery = @"
SELECT PV_System.DVPKind.Distance
FROM PV.PhytoUse
INNER JOIN PV_System.DVPKind ON PV.PhytoUSe.DVPKindId = PV_System.DVPKind.Id
WHERE PV.PhytoUse.DomainId = @DomainId
AND PV.PhytoUse.PhytoSupplyId = @SupplyId
AND PV.PhytoUse.Id IN (Select Id FROM @PhytoUseIds) ;";

                    dARCommand = connectLocal.CreateSqlCommand(sqlQuery);

                    dARCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    dARCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                    dARCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoUseIds", approvedPhytoUseIds));
                }
            }

            return dARCommand;
        }

        /// <summary>
        /// Uses the same approved-use lookup but selects the EAMU number of each matching use. It
        /// returns null when the action has no approved use ids.
        /// </summary>
        private static SqlCommand GetEAMUNumberCommand(Guid actionId, Guid supplyId, List<Guid> supportIds, Connect connectLocal)
        {
            SqlCommand dARCommand = null;

            Dictionary<Guid, List<Guid>> approvedPhytoUseIdsPerActionIds = new Dictionary<Guid, List<Guid>>();

            List<Guid> noPhytoUsesPerDosageUnitsPerSupplierActionIds = new List<Guid>();

            PhytoDiagnosisManagerService phytoDiagnosisService = new PhytoDiagnosisManagerService();
            phytoDiagnosisService.GetApprovedPhytoUseIdsBySupportIds(actionId, supportIds, approvedPhytoUseIdsPerActionIds, noPhytoUsesPerDosageUnitsPerSupplierActionIds, connectLocal);

            if (approvedPhytoUseIdsPerActionIds.ContainsKey(actionId))
            {
                List<Guid> approvedPhytoUseIds;
                approvedPhytoUseIdsPerActionIds.TryGetValue(actionId, out approvedPhytoUseIds);

                if (approvedPhytoUseIds.Count > 0)
                {
                    var sqlQuery = @"
SELECT PV.PhytoUse.EAMUNumber
FROM PV.PhytoUse
WHERE PV.PhytoUse.DomainId = @DomainId
AND PV.PhytoUse.PhytoSupplyId = @SupplyId
AND PV.PhytoUse.Id IN (Select Id FROM @PhytoUseIds) ;";

                    dARCommand = connectLocal.CreateSqlCommand(sqlQuery);

                    dARCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    dARCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                    dARCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoUseIds", approvedPhytoUseIds));
                }
            }

            return dARCommand;
        }

        /// <summary>
        /// Returns a command that selects the largest DAR among the supply's uses for the crop, or
        /// null when no crop is given.
        /// </summary>
        private static SqlCommand GetMaxDARCommand(Guid supplyId, Guid? cropId, Connect connectLocal)
        {
            SqlCommand aRCommand = null;

            if (!cropId.HasValue)
            {
                return aRCommand;
            }

            // Uses written for the crop take priority. Only when none exist does the query fall
            // back to uses with no crop whose support kind has the Plant code.
            var sqlQuery = @"
IF EXISTS(
    SELECT PV.PhytoUse.Id
    FROM PV.PhytoUse
    WHERE PV.PhytoUse.DomainId = @DomainId
        AND PV.PhytoUse.CropCropId = @CropId
		AND PV.PhytoUse.PhytoSupplyId = @SupplyId
)
    SELECT
        MAX(PV.PhytoUse.DAR) MAXDAR
    FROM
        PV.PhytoUse
    WHERE PV.PhytoUse.DomainId = @DomainId
        AND PV.PhytoUse.CropCropId = @CropId
	    AND PV.PhytoUse.PhytoSupplyId = @SupplyId
ELSE
    SELECT
        MAX(PV.PhytoUse.DAR) MAXDAR
    FROM PV.PhytoUse
        INNER JOIN PV_System.PhytoUseSupport ON PV.PhytoUse.PhytoUseSupportId = PV_System.PhytoUseSupport.Id
    WHERE PV.PhytoUse.DomainId = @DomainId
        AND PV.PhytoUse.CropCropId IS NULL
        AND PV_System.PhytoUseSupport.Code = @PhytoUseSupport
	    AND PV.PhytoUse.PhytoSupplyId = @SupplyId ";

            aRCommand = connectLocal.CreateSqlCommand(sqlQuery);
            aRCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            aRCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
            aRCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropId.Value));
            // The support code comes from the Plant value of PhytoUseSupportKinds through
            // EnumHelperPV, and it is used only by the ELSE branch of the query.
            aRCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@PhytoUseSupport", EnumHelperPV.StringValueOf(PhytoUseSupportKinds.Plant), false));

            return aRCommand;
        }

        #endregion ActionCropTotalSupplyCalculatedPropertyPrintingFilter

        #region ActionSupportCalculatedPropertyPrintingFilter

        /// <summary>
        /// Builds the query for the fertilizer supplier name of one supply on one support of an
        /// action. The supplier is found through delivery notes that match the action's harvest
        /// year, the fertilizer and the plot's farm as receiver.
        /// </summary>
        private static SqlCommand GetFertiSupplierCommand(Guid actionId, Guid supplyId, Guid supportId, Connect connectLocal)
        {
            // With exactly one distinct producer, that producer's name is returned. With none,
            // MIN(Farm.Name) gives the farm's name. With two or more, the result is an empty
            // string. For example, notes from producers P1 and P2 give ''.
            var sqlQuery = @"  SELECT (Case when Count(DISTINCT FDN.ProducerId) = 1 then Min(Pro.Name) WHEN Count(DISTINCT FDN.ProducerId) = 0 THEN Min(Farm.Name) else '' end) as PARC_APPRO_FOURNISSEUR_FERTI
FROM PV.ActionSupport_Supply ASS
INNER JOIN PV.Action A ON (ASS.ActionId = A.Id AND ASS.DomainId = A.DomainId)
INNER JOIN PV.Plot PL ON (ASS.SupportId = PL.SupportId AND ASS.DomainId = PL.DomainId)
INNER JOIN PV.Third Farm ON (PL.FarmId = Farm.Id AND PL.DomainId = Farm.DomainId)
LEFT OUTER JOIN PV.FertilizerDeliveryNote FDN ON (A.HarvestYearId = FDN.HarvestYearId AND ASS.SupplyId = FDN.FertilizerId AND PL.FarmId = FDN.ReceiverId AND A.DomainId = FDN.DomainId)
LEFT OUTER JOIN PV.Third Pro ON (FDN.ProducerId = Pro.Id AND FDN.DomainId = Pro.DomainId)
WHERE ASS.DomainId = @DomainId
AND ASS.ActionId = @ActionId
AND ASS.SupportId = @SupportId
AND ASS.SupplyId = @SupplyId
GROUP BY ASS.ActionId, ASS.SupplyId, ASS.SupportId;";

            // The variable holds a SqlCommand, not a connection. The caller executes it and owns
            // the reader.
            var connect = connectLocal.CreateSqlCommand(sqlQuery);
            connect.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            connect.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
            connect.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
            connect.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", supportId));

            return connect;
        }

        #endregion ActionSupportCalculatedPropertyPrintingFilter

        #region ActionCalculatedPropertyPrintingFilter

        /// <summary>
        /// Builds the query that reads the action's EndingDate. It returns no row when the action
        /// id is not found in the current domain.
        /// </summary>
        private static SqlCommand GetPossibleHarvestDateCommand(Guid actionId, Connect connectLocal)
        {
            var sqlQuery = @"SELECT EndingDate
FROM PV.Action
WHERE DomainId = @DomainId
AND Id = @ActionId;";

            var connect = connectLocal.CreateSqlCommand(sqlQuery);
            connect.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            connect.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

            return connect;
        }

        #endregion ActionCalculatedPropertyPrintingFilter

        #region ActionTotalThirdPrintingFilter

        /// <summary>
        /// Returns one row per third-party name on the action, with its summed duration, summed
        /// worked surface and lowest support order. Unlike the other loaders this is an instance
        /// method, and it also returns a reader that closes its connection when the reader is
        /// closed.
        /// </summary>
        public IDataReader LoadActionTotalThird(ActionTotalThirdFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            Connect connectLocal;
            string sqlQuery;
            SqlCommand query;
            SqlDataReader reader;
            Guid cActionId = Guid.Empty;
            string cBlockNumber = string.Empty;
            if (businessResult == null) { businessResult = new BusinessResult(); }
            // A missing ActionId becomes Guid.Empty, so the query still runs.
            if (filter.ActionId.HasValue) { cActionId = filter.ActionId.Value; }
            if (!string.IsNullOrEmpty(filter.BlockNumber)) { cBlockNumber = filter.BlockNumber; }
            connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                // Worked surface is summed from ActionSupport once per joined third row, so a
                // support with two thirds adds its surface to each of the two names.
                sqlQuery = @" SELECT
	                            PV.Third.Name AS NOM,
	                            SUM(PV.ActionSupport_Third.Duration) AS DUREE,
	                            SUM(PV.ActionSupport.WorkedSurface) AS SURF_TRAV,
                                MIN(PV.ActionSupport_Third.SupportOrder) AS NUM_ORDRE";
                sqlQuery += @"			FROM
                                PV.ActionSupport
	                            LEFT OUTER JOIN PV.ActionSupport_Third ON (PV.ActionSupport_Third.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport_Third.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Third.ActionId = PV.ActionSupport.ActionId)
                                LEFT OUTER JOIN PV.Third ON (PV.Third.DomainId = PV.ActionSupport_Third.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId)
                                INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId) ";
                // The WHERE clause filters on ActionSupport_Third columns, so only supports linked
                // to a third for this action remain, despite the LEFT joins.
                sqlQuery += @" WHERE
                                PV.ActionSupport_Third.DomainId = @DomainId
                                AND
                                PV.ActionSupport_Third.ActionId = @ActionId ";
                // When block filtering is on, an empty block number selects plots whose
                // BlockNumber is NULL rather than every block. The @BlockNumber parameter is added
                // only in the non-empty case, matching the clause built here.
                if (filter.IsBlockNumberFilter)
                {
                    if (!string.IsNullOrEmpty(cBlockNumber))
                    {
                        sqlQuery += " AND PV.Plot.BlockNumber = @BlockNumber ";
                    }
                    else
                    {
                        sqlQuery += " AND PV.Plot.BlockNumber IS NULL ";
                    }
                }

                sqlQuery += @" GROUP BY
	                                PV.Third.Name ";

                // As in LoadActionCropTotalSupply, the caller's ORDER BY text is appended after
                // GROUP BY and must refer to grouped or aggregated columns such as NOM or
                // NUM_ORDRE.
                sqlQuery += orderBy;
                query = connectLocal.CreateSqlCommand(sqlQuery);
                query.Parameters.Clear();
                query.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                query.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", cActionId));
                if (filter.IsBlockNumberFilter && !string.IsNullOrEmpty(cBlockNumber))
                {
                    query.Parameters.Add(SqlQueryService.CreateStringParameter("@BlockNumber", cBlockNumber, false));
                }
                // The connection closes when the caller closes this reader.
                reader = query.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException e)
            {
                new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                throw;
            }

            return reader;
        }

        #endregion ActionTotalThirdPrintingFilter
    }
}
