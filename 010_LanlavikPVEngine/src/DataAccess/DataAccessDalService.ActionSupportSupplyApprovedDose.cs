/*
 * Reads from the SQL database, over the caller's open Connect, the data needed to describe a
 * plot's supply application and its actions. GetPlotCropId finds the crop of the plot that carries
 * a given support. GetActionSupportSupplyApprovedDoseDatas takes that crop id, a supply and an
 * action, and builds a one-row table with the approved dose, its denominator unit and the supply's
 * unit conversion. It first looks among the phyto uses approved for the action, then falls back to
 * crop-wide or default-dose uses. IsActionExist returns 1 or 0 for whether an action of a given
 * operation kind exists for a plot and harvest year. SQL errors are analyzed into the local result
 * and then rethrown.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using List = System.Collections.Generic.List<System.Guid>;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Supply.Phyto;
using PlotCalculatedPropertiesPrintingFilter = Lanlavik.PV.Engine.Printing.DalFilters.PlotCalculatedPropertiesPrintingFilter;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        #region GetData : variety functions

        /// <summary>
        /// Only the first matching row is read. If no plot in the domain has this support,
        /// result.Value is never assigned.
        /// </summary>
        private static BusinessResult<Guid?> GetPlotCropId(Guid supportId, Connect connectLocal)
        {
            BusinessResult<Guid?> result = new BusinessResult<Guid?>();

            const string query = @"SELECT PV.Plot.CropId
							FROM PV.Plot 
							WHERE PV.Plot.DomainId = @DomainId AND PV.Plot.SupportId = @SupportId ";

            SqlCommand cmd = (SqlCommand)connectLocal.CreateSqlCommand(query);
            cmd.Parameters.Clear();
            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", supportId));

            try
            {
                SqlDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    result.Value = SqlQueryService.GetNullableGuidFromDataReader(reader, "CropId");
                }

                reader.Close();
            }
            catch (SqlException ex)
            {
                // Analyze copies the error details into result. The bare throw then rethrows the
                // original exception with its stack trace, so the caller sees the exception rather
                // than a returned result.
                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                sqlDataExceptionHandler.Analyze(ex, result);
                throw;
            }

            return result;
        }

        /// <summary>
        /// The local defaults are what end up in the table when nothing overwrites them: dose 0,
        /// empty symbol and kind code, and both conversions 1. The dose is searched in two phases:
        /// first the approved phyto uses for the action, then a fallback that runs while dose is
        /// still 0.
        /// </summary>
        private static BusinessResult<DataTable> GetActionSupportSupplyApprovedDoseDatas(Guid? cropId, Guid supplyId, List<Guid> supportIds, Guid actionId, Connect connectLocal)
        {
            BusinessResult<DataTable> result = new BusinessResult<DataTable>();

            string query;

            decimal supplyUnitConversion = 1;
            decimal dose = 0;

            string denominatorUnitSymbol = "";
            decimal denominatorUnitConversion = 1;
            string denominatorUnitKindCode = "";

            // A null or empty supplyId skips every query, so the row holds only the defaults plus
            // the crop id.
            if (!GuidHelper.IsNullOrEmpty(supplyId))
            {
                try
                {
                    #region query dose : Information recupéré via le phytoUseId

                    Dictionary<Guid, List> approvedListPerActionId = new Dictionary<Guid, List>();
                    List approvedPhytoUseIds = new List();
                    Lanlavik.PV.Engine.Diagnosis.Phyto.PhytoDiagnosisManagerService phytoDiagnosisWPAppHelperService = new Lanlavik.PV.Engine.Diagnosis.Phyto.PhytoDiagnosisManagerService();

                    // The diagnosis service fills the dictionary that is passed in, keyed by
                    // action id. Only the entry for actionId is used below.
                    phytoDiagnosisWPAppHelperService.GetApprovedPhytoUseIdsBySupportIds(actionId, supportIds, approvedListPerActionId, approvedPhytoUseIds, connectLocal);
                    if (approvedListPerActionId.ContainsKey(actionId))
                    {
                        List approvedPhytoUseIdsLocal;
                        approvedListPerActionId.TryGetValue(actionId, out approvedPhytoUseIdsLocal);

                        // An action with no approved uses leaves dose at 0, which sends control
                        // into the fallback.
                        if (approvedPhytoUseIdsLocal.Count > 0)
                        {
                            // The query groups by the supply and its unit columns and takes
                            // MIN(ApprovedDose) per group, with the localized unit symbol falling
                            // back to the raw symbol. For example, groups with minimum doses NULL,
                            // 2.5 and 1.0 are ordered NULL, 2.5, 1.0.
                            query = @"SELECT 
													MIN(PV.PhytoUse.ApprovedDose) AS DOSE,
													PV.PhytoUse.PhytoSupplyId,
													Unit_2.Conversion AS SUPPLY_UNIT_CONVERSION,
					                                ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @", PV.Unit.Symbol )  AS UNIT_DENO_SYMB,
					                                PV.Unit.Conversion AS UNIT_DENO_CONV,
					                                PV.Unit.UnitKindCode AS UNIT_DENO_KIND_CODE
												FROM
													PV.PhytoUse
													INNER JOIN PV.Supply ON PV.Supply.Id = PV.PhytoUse.PhytoSupplyId
													LEFT OUTER JOIN PV.Unit ON PV.Unit.Id = PV.PhytoUse.DenominatorUnitId
													LEFT OUTER JOIN PV.Unit AS Unit_2 ON Unit_2.Id = PV.Supply.UnitId
												WHERE
													PV.PhytoUse.DomainId = @DomainId
													AND
													PV.PhytoUse.PhytoSupplyId = @SupplyId
													AND
													PV.PhytoUse.Id IN (Select Id FROM @PhytoUseIds)
												GROUP BY
													PV.PhytoUse.PhytoSupplyId, PV.Unit.Conversion, Unit_2.Conversion, PV.Unit.UnitKindCode, PV.Unit.SymbolResourceId, PV.Unit.Symbol
												ORDER BY
													CASE WHEN ISNULL(MIN(PV.PhytoUse.ApprovedDose), 0) = 0 THEN 0 ELSE 1 END, MIN(PV.PhytoUse.ApprovedDose) DESC ;";

                            SqlCommand cmd = (SqlCommand)connectLocal.CreateSqlCommand(query);

                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                            // The approved phyto use ids for the action are sent as a table-valued
                            // parameter and read by the IN (Select Id FROM @PhytoUseIds) clause.
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoUseIds", approvedPhytoUseIdsLocal));

                            SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default);
                            while (reader.Read())
                            {
                                // The query groups by unit columns as well as the supply, so
                                // several rows can come back; each row overwrites the previous one
                                // and the last row read wins; the ordering makes it the lowest non-zero dose.
                                dose = SqlQueryService.GetDecimalFromDataReader(reader, "DOSE");
                                denominatorUnitSymbol = SqlQueryService.GetStringFromDataReader(reader, "UNIT_DENO_SYMB");
                                denominatorUnitConversion = SqlQueryService.GetDecimalFromDataReader(reader, "UNIT_DENO_CONV");
                                denominatorUnitKindCode = SqlQueryService.GetStringFromDataReader(reader, "UNIT_DENO_KIND_CODE");
                                supplyUnitConversion = SqlQueryService.GetDecimalFromDataReader(reader, "SUPPLY_UNIT_CONVERSION");
                            }
                            reader.Close();
                        }
                    }
                    #endregion query dose : Information recupéré via le phytoUseId

                    // The fallback runs when the action had no approved uses, when the query
                    // returned no rows, or when the last row's dose was 0 or NULL. The unit fields
                    // set in the first phase are overwritten or reset here.
                    if (dose == 0)
                    {
                        query = @"SELECT
										PV.Supply.Id,
										PV.Unit.Conversion as SUPPLY_UNIT_CONVERSION
									FROM PV.Supply 
										LEFT OUTER JOIN PV.Unit  ON PV.Unit.Id = PV.Supply.UnitId
									WHERE PV.Supply.DomainId = @DomainId
										AND PV.Supply.Id = @SupplyId ";

                        SqlCommand cmd = (SqlCommand)connectLocal.CreateSqlCommand(query);
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));

                        SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default);
                        if (reader.Read())
                        {
                            // When the supply row exists, its unit conversion replaces the value
                            // from the first phase. If the supply is missing, the previous value
                            // (1 or the first-phase value) is kept.
                            supplyUnitConversion = SqlQueryService.GetDecimalFromDataReader(reader, "SUPPLY_UNIT_CONVERSION");
                        }
                        reader.Close();

                        // Matches uses of this supply for the given crop, or those whose support
                        // code is the default-dose kind, counting only doses above 0. Grouping by
                        // supply gives at most one row, so dose ends up either positive or still
                        // 0.
                        query = @"SELECT
										MIN(PV.PhytoUse.ApprovedDose) AS DOSE
							FROM
									PV.PhytoUse 
									LEFT OUTER JOIN PV_System.PhytoUseSupport  ON PV.PhytoUse.PhytoUseSupportId = PV_System.PhytoUseSupport.Id
									LEFT OUTER JOIN PV.Unit  ON PV.Unit.Id = PV.PhytoUse.DenominatorUnitId
							WHERE
									PV.PhytoUse.DomainId = @DomainId
									AND
									PV.PhytoUse.PhytoSupplyId = @SupplyId
									AND
									(
										PV.PhytoUse.CropCropId = @CropId
										OR
										PV_System.PhytoUseSupport.Code = @PhytoUseSupport
									)
									AND
									PV.PhytoUse.ApprovedDose > 0
								   
							GROUP BY
									PV.PhytoUse.PhytoSupplyId ";

                        cmd = (SqlCommand)connectLocal.CreateSqlCommand(query);
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // Here supplyId is passed as a nullable GUID parameter, while the supply
                        // query above used a plain GUID parameter.
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SupplyId", supplyId));
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CropId", cropId));
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@PhytoUseSupport", EnumHelperPV.StringValueOf(PhytoUseSupportKinds.SupportProductDefaultDose), false));

                        reader = cmd.ExecuteReader(CommandBehavior.Default);
                        while (reader.Read())
                        {
                            dose = SqlQueryService.GetDecimalFromDataReader(reader, "DOSE");
                        }
                        reader.Close();

                        // Récupération des infos avec la dose min
                        query = @"SELECT DISTINCT
								PV.Supply.Id,
								ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @", PV.Unit.Symbol )  AS UNIT_DENO_SYMB,
								PV.Unit.Conversion AS UNIT_DENO_CONV,
								PV.Unit.UnitKindCode AS UNIT_DENO_KIND_CODE
							FROM
								PV.Supply
								LEFT OUTER JOIN PV.PhytoUse  ON (PV.PhytoUse.DomainId = PV.Supply.DomainId AND PV.PhytoUse.PhytoSupplyId = PV.Supply.Id)
								LEFT OUTER JOIN PV.Unit  ON PV.Unit.Id = PV.PhytoUse.DenominatorUnitId
							WHERE
								PV.Supply.DomainId = @DomainId
								AND PV.Supply.Id = @SupplyId
								AND PV.PhytoUse.ApprovedDose = @DoseMin";

                        cmd = (SqlCommand)connectLocal.CreateSqlCommand(query);
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SupplyId", supplyId));
                        cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DoseMin", dose));

                        // Only the first row is read. Several uses can share the minimum dose with
                        // different units, and the query has no ORDER BY, so which one is read is
                        // not fixed.
                        reader = cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            denominatorUnitSymbol = SqlQueryService.GetStringFromDataReader(reader, "UNIT_DENO_SYMB");
                            denominatorUnitConversion = SqlQueryService.GetDecimalFromDataReader(reader, "UNIT_DENO_CONV");
                            denominatorUnitKindCode = SqlQueryService.GetStringFromDataReader(reader, "UNIT_DENO_KIND_CODE");
                        }
                        else
                        {
                            // With no matching use, the unit fields go back to the neutral
                            // defaults and any first-phase unit data is discarded.
                            denominatorUnitSymbol = "";
                            denominatorUnitConversion = 1;
                            denominatorUnitKindCode = "";
                        }
                        reader.Close();
                    }
                }
                catch (SqlException ex)
                {
                    SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                    sqlDataExceptionHandler.Analyze(ex, result);
                    throw;
                }
            }

            // The crop column is typed Guid, so a missing crop is stored as Guid.Empty rather than
            // null.
            if (!cropId.HasValue)
            {
                cropId = Guid.Empty;
            }

            // The column names and the value order in Rows.Add must stay aligned. The table always
            // holds exactly one row, whatever path was taken above.
            result.Value = new DataTable { Locale = CultureInfo.CurrentCulture };
            result.Value.Columns.Add("PARC_APPRO_IDTCULT", typeof(Guid));
            result.Value.Columns.Add("PARC_APPRO_DOSE_HOMOLOGUE", typeof(decimal));
            result.Value.Columns.Add("PARC_APPRO_SYMBOL_UNITE_DOSE_HOMOLOGUE", typeof(string));
            result.Value.Columns.Add("PARC_APPRO_CONVERSION_UNITE_DOSE_HOMOLOGUE", typeof(decimal));
            result.Value.Columns.Add("PARC_APPRO_TYPE_UNITE_DOSE_HOMOLOGUE", typeof(string));
            result.Value.Columns.Add("PARC_APPRO_CONVERSION_APPRO", typeof(decimal));
            result.Value.Rows.Add(new object[] { cropId.Value, dose, denominatorUnitSymbol, denominatorUnitConversion, denominatorUnitKindCode, supplyUnitConversion });

            return result;
        }

        /// <summary>
        /// A field absent from filter.UsedFields skips the query and returns 0. A null UsedFields
        /// counts as every field being requested. The query text and its shared parameters come
        /// from the action-category helpers for the given harvest year, and the operation kind is
        /// added as an extra parameter.
        /// </summary>
        private static int IsActionExist(PlotCalculatedPropertiesPrintingFilter filter, Guid plotId, Guid harvestYearId, Connect connectLocal, string field, OperationKinds operationKinds)
        {
            int val = 0;
            if ((filter.UsedFields == null || filter.UsedFields.Contains(field)))
            {
                string query = GetQueryForActionCategeryWithParam(filter, harvestYearId);
                SqlCommand cmd = (SqlCommand)connectLocal.CreateSqlCommand(query);

                SetCommonParametersForActionCategoryWithParam(cmd, filter, plotId, harvestYearId);

                // The enum's string value is parsed as an invariant-culture integer. A non-numeric
                // string value would make Convert.ToInt32 throw a FormatException.
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@OperationKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(operationKinds), CultureInfo.InvariantCulture)));

                // The unboxing cast requires the query's scalar to be an SQL int. An empty result
                // (null) or another numeric type would throw instead of returning 0.
                if ((int)cmd.ExecuteScalar() > 0)
                {
                    val = 1;
                }
            }
            return val;
        }

        #endregion
    }
}
