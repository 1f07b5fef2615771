/*
 * Builds a one-row summary of a variety's harvest and plot figures, and lists operation kinds.
 * LoadVarietyCalculatedProperties reads ids from the filter. It then runs up to five SQL queries
 * on one local connection inside a transaction scope. Each query runs only if one of its output
 * columns is in filter.UsedFields, and a null UsedFields runs them all. Results collect in local
 * variables that start at defaults, so a skipped query leaves its default in the output. After the
 * connection is released, the values are copied into an in-memory DataTable and returned as a
 * reader, while LoadOperationKind returns a live reader over the database.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Linq;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;
using System.Globalization;
using System.Data;
using System.Transactions;
using System.Collections.Generic;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Common.Parcels.Plot;
using Harvest = Lanlavik.PV.Common.Harvest;

namespace Lanlavik.PV.Engine.DataAccess
{
	public partial class DataAccessDalService
	{
	    /// <summary>
	    /// Every query is limited to the current domain and to the plots in filter.SelectedPlotIds.
	    /// The other filter ids narrow some queries but not others, as noted per block. The
	    /// returned reader always has exactly one row with seven columns, whatever UsedFields
	    /// holds.
	    /// </summary>
	    public IDataReader LoadVarietyCalculatedProperties(VarietyCalculatedPropertiesFilter filter, Connect connect, BusinessResult businessResult)
		{
			// A null filter fails here, before any connection is opened.
			ParameterHelper.CheckNullParameter(filter, nameof(filter));
			
			// Defaults for a skipped block or an empty result are quantity 0, farm count 1, empty
			// names, multi-unit flag 0, empty biggest unit, conversion 1 and surface 0.
			decimal? quantity = 0;
			int exploitationCount = 1;
			string exploitationsNames = string.Empty;
			int varietyTypeMultiUnit = 0;
			string varietyTypeBiggestUnit = string.Empty;
			decimal conversionsOfTheBiggestUnit = 1;
            Guid varietyId = Guid.Empty;
            Guid farmId = Guid.Empty;
            // Starts as Guid.Empty rather than null and is replaced only when the filter carries a
            // crop.
            Guid? cropId = new Guid?(Guid.Empty);
            decimal surface = 0;

            // A null result holder is replaced so the SQL error handlers below always have one to
            // fill. The caller does not receive this replacement.
            if (businessResult == null)
			{
				businessResult = new BusinessResult();
			}
			if (filter.VarietyId.HasValue)
			{
				varietyId = filter.VarietyId.Value;
			}
			if (!filter.FarmId.IsNullOrEmpty())
			{
				farmId = filter.FarmId.Value;
			}
			if (!filter.CropId.IsNullOrEmpty())
			{
				cropId = new Guid?(filter.CropId.Value);
			}

			// All queries share one local connection and the transaction scope option taken from
			// connect.
			using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
			{
				var connectLocal = DalHelper.GetConnectLocal(connect);
				try
				{
					// Harvested quantity sums movement quantities from enabled actions on the
					// selected plots of the usual and time-slot kinds, for one variety.
					if (filter.UsedFields == null || filter.UsedFields.Contains("QTE_RECOLTEE"))
					{
						string queryText;

						// QTE_RECOLTEE
						if (varietyId.IsNullOrEmpty())
						{
							queryText = " SELECT " +
										"	    PV.Plot.VarietyId," +
										"	    SUM(PV.ActionSupport_HarvestMovement.Quantity) AS QTITE" +
										"        FROM" +
										"	    PV.Plot " +
										"	    LEFT OUTER JOIN PV.ActionSupport_HarvestMovement ON (PV.ActionSupport_HarvestMovement.DomainId = PV.Plot.DomainId AND PV.ActionSupport_HarvestMovement.SupportId = PV.Plot.SupportId)" +
										"	    INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.Plot.DomainId AND PV.Action.Id = PV.ActionSupport_HarvestMovement.ActionId)" +
										"	    INNER JOIN PV.Harvest  ON (PV.Harvest.DomainId = PV.Plot.DomainId AND PV.Harvest.Id = PV.ActionSupport_HarvestMovement.HarvestId)" +
										"	    INNER JOIN PV_System.HarvestKind  ON PV.Harvest.HarvestKindId = PV_System.HarvestKind.Id" +
										"        WHERE PV.Plot.DomainId = @DomainId" +
                                        "        AND PV.Plot.VarietyId  IS NULL" +
										"        AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)" +
										"		AND PV.Plot.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds)" +
                                        "        AND PV.Harvest.HarvestKindId = @HarvestKindId" +
										"		AND PV.Action.ActionStatusId = @ActionStatusId";
						}
						else
						{
							queryText = " SELECT " +
                                        "	    PV.Plot.VarietyId," +
										"	    SUM(PV.ActionSupport_HarvestMovement.Quantity) AS QTITE" +
										"        FROM" +
                                        "	    PV.Plot " +
                                        "	    LEFT OUTER JOIN PV.ActionSupport_HarvestMovement ON (PV.ActionSupport_HarvestMovement.DomainId = PV.Plot.DomainId AND PV.ActionSupport_HarvestMovement.SupportId = PV.Plot.SupportId)" +
                                        "	    INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.Plot.DomainId AND PV.Action.Id = PV.ActionSupport_HarvestMovement.ActionId)" +
                                        "	    INNER JOIN PV.Harvest  ON (PV.Harvest.DomainId = PV.Plot.DomainId AND PV.Harvest.Id = PV.ActionSupport_HarvestMovement.HarvestId)" +
                                        "	    INNER JOIN PV_System.HarvestKind  ON PV.Harvest.HarvestKindId = PV_System.HarvestKind.Id" +
                                        "        WHERE PV.Plot.DomainId = @DomainId" +
                                        "        AND PV.Plot.VarietyId = @VarietyId" +
                                        "        AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)" +
										"		AND PV.Plot.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds)" +
                                        "        AND PV.Harvest.HarvestKindId = @HarvestKindId" +
										"		AND PV.Action.ActionStatusId = @ActionStatusId";
						}

						// Without a crop, this query keeps only crop-less plots, while the surface
						// block below drops the crop condition entirely in that case.
						if (cropId.IsNullOrEmpty())
						{
							queryText += " AND PV.Plot.CropId IS NULL";
						}
						else
						{
							queryText += " AND PV.Plot.CropId = @CropId";
						}

						// The year must match on both the plot and the action, so a movement whose
						// action belongs to another year is left out even on a matching plot.
						if (!filter.HarvestYearId.IsNullOrEmpty())
						{
							queryText += " AND PV.Plot.HarvestYearId = @HarvestYearId\r\n";
							queryText += " AND PV.Action.HarvestYearId = @HarvestYearId\r\n";
						}
							

						if (!farmId.IsNullOrEmpty())
						{
							queryText += " AND PV.Plot.FarmId = @FarmId ";
						}

						// Every matching row shares one VarietyId (a single value or NULL), so
						// grouping gives at most one row.
						queryText += " GROUP BY PV.Plot.VarietyId;";

                        SqlCommand sqlCmd = connectLocal.CreateSqlCommand(queryText);
						sqlCmd.Parameters.Clear();
						sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@VarietyId", varietyId));
						// SelectedPlotIds is passed as a table-valued parameter and read by the IN
						// (SELECT Id FROM @PlotIds) clause.
						sqlCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.SelectedPlotIds));
						if (!filter.HarvestYearId.IsNullOrEmpty())
						{
							sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
						}
						// The harvest kind id is the Movement enum's string value, parsed as an
						// integer with the invariant culture.
						sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@HarvestKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(Harvest.HarvestKinds.Movement), CultureInfo.InvariantCulture)));
						sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(Lanlavik.PV.Common.Action.ActionStatuses.ENABLE)));
						// Only usual parcels and time-slot utilizations count, and the same two
						// kinds go to every plot query except the two unit queries.
						sqlCmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", new HashSet<int>() { (int)PVPlotKinds.UsualParcel, (int)PVPlotKinds.TimeSlotUtilization }));
						if (!farmId.IsNullOrEmpty())
						{
							sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.FarmId.Value));
						}
						if (!filter.CropId.IsNullOrEmpty())
						{
							sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", filter.CropId.Value));
						}
						try
						{
							IDataReader dataReader = sqlCmd.ExecuteReader();
							// Only the first row is read. A missing row, or a NULL sum when no
							// movements match, leaves or resets the quantity to 0.
							if (dataReader.Read())
							{
								quantity = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "QTITE");
							}
							if (!quantity.HasValue)
							{
								quantity = 0;
							}

							dataReader.Close();
                        }
                        catch (SqlException e)
                        {
                            // The error is recorded in businessResult and then rethrown, so the
                            // caller gets both the exception and the analysis.
                            new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                            throw;
                        }
                    }

					// NBRE_EXPLOITATION_PAR_VARIETE && SURFACE
					if (filter.UsedFields == null || filter.UsedFields.Contains("NBRE_EXPLOITATION_PAR_VARIETE") || filter.UsedFields.Contains("SURFACE"))
					{
						string queryText;

						// Without a variety, only variety-less plots count, as in the quantity
						// block.
						if (varietyId.IsNullOrEmpty())
						{
							queryText = " SELECT " +
										"	    PV.Plot.VarietyId," +
										"	    COUNT(DISTINCT PV.Plot.FarmId) AS COMPT_EXPL," +
                                        "       SUM(PV.Plot.Surface) AS SURF" +
										"	FROM PV.Plot " +
										"	WHERE PV.Plot.DomainId = @DomainId" +
										"   AND PV.Plot.VarietyId IS NULL"+
                                        @"  AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)
											AND PV.Plot.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds)";
						}
						else
						{
							queryText = " SELECT " +
										"	    PV.Plot.VarietyId," +
										"	    COUNT(DISTINCT PV.Plot.FarmId) AS COMPT_EXPL," +
                                        "       SUM(PV.Plot.Surface) AS SURF" +
										"	FROM PV.Plot " +
										"	WHERE PV.Plot.DomainId = @DomainId" +
										"   AND PV.Plot.VarietyId = @VarietyId" +
                                        @"  AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)
											AND PV.Plot.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds)";
						}

						if (!farmId.IsNullOrEmpty())
						{
							queryText += " AND PV.Plot.FarmId = @FarmId ";
						}
						// Unlike the quantity block, no crop means no crop condition here, so
						// plots of every crop are included.
						if (!cropId.IsNullOrEmpty())
						{
							queryText += " AND PV.Plot.CropId = @CropId ";
						}
						if (!filter.HarvestYearId.IsNullOrEmpty())
						{
							queryText += " AND PV.Plot.HarvestYearId = @HarvestYearId ";
						}

						queryText += " GROUP BY PV.Plot.VarietyId;";
						
						SqlCommand sqlCmd = connectLocal.CreateSqlCommand(queryText);
						sqlCmd.Parameters.Clear();
						sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        if (!varietyId.IsNullOrEmpty())
                        {
						    sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@VarietyId", varietyId));
						}
						if (!cropId.IsNullOrEmpty())
						{
							sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropId.Value));
						}
						sqlCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.SelectedPlotIds));
						if (!filter.HarvestYearId.IsNullOrEmpty())
						{
							sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
						}
						sqlCmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", new HashSet<int>() { (int)PVPlotKinds.UsualParcel, (int)PVPlotKinds.TimeSlotUtilization }));
						if (!farmId.IsNullOrEmpty())
						{
							sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.FarmId.Value));
						}
						try
						{
							IDataReader dataReader = sqlCmd.ExecuteReader();
							// With no matching plot the query returns no row and the defaults of 1
							// farm and 0 surface remain. For example, plots on farms F1, F1 and F2
							// with surfaces 2, 3 and 5 give 2 farms and 10.
							if (dataReader.Read())
							{
								exploitationCount = SqlQueryService.GetIntFromDataReader(dataReader, "COMPT_EXPL");
                                surface = SqlQueryService.GetDecimalFromDataReader(dataReader, "SURF");
							}
							dataReader.Close();
                        }
                        catch (SqlException e)
                        {
                            new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                            throw;
                        }
                    }

					// NOM_DES_EXPLOITATIONS
					if (filter.UsedFields == null || filter.UsedFields.Contains("NOM_DES_EXPLOITATIONS"))
					{
						// Farm names come from the third table, joined on the plot's FarmId.
						// DISTINCT applies to the name, so two farms with the same name appear
						// once.
						string queryText = " SELECT DISTINCT" +
											"   PV.Third.Name" +
											"	FROM PV.Plot " +
											"   INNER JOIN PV.Third ON (PV.Third.Id = PV.Plot.FarmId AND PV.Third.DomainId = PV.Plot.DomainId)" +
											"	WHERE PV.Plot.DomainId = @DomainId" +
                                            @"  AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)
												AND PV.Plot.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds) ";
						// Year and variety are applied only when given, so without a variety,
						// plots of any variety are taken. Farm and crop are never applied in this
						// block.
						if (!filter.HarvestYearId.IsNullOrEmpty())
						{
							queryText += " AND PV.Plot.HarvestYearId = @HarvestYearId ";
						}
						if (!filter.VarietyId.IsNullOrEmpty())
						{
							queryText += " AND PV.Plot.VarietyId = @VarietyId ";
						}
						queryText += ";";
						SqlCommand sqlCmd = connectLocal.CreateSqlCommand(queryText);
						sqlCmd.Parameters.Clear();
						sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						if (!filter.VarietyId.IsNullOrEmpty())
						{
							sqlCmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@VarietyId", filter.VarietyId));
						}
						sqlCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.SelectedPlotIds));
						if (!filter.HarvestYearId.IsNullOrEmpty())
						{
							sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
						}
						sqlCmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", new HashSet<int>() { (int)PVPlotKinds.UsualParcel, (int)PVPlotKinds.TimeSlotUtilization }));

						// This block has no SqlException handler of its own, so a failure goes
						// straight to the outer catch.
						IDataReader dataReader = sqlCmd.ExecuteReader();
						// Names are joined with a comma and space in the order the server returns
						// them, since there is no ORDER BY; for example, A then B gives "A, B".
						while (dataReader.Read())
						{
							if (!string.IsNullOrEmpty(exploitationsNames))
							{
								exploitationsNames += ", ";
							}
							exploitationsNames += SqlQueryService.GetStringFromDataReader(dataReader, "Name");
						}
						dataReader.Close();
					}

					// CULTURES_MEME_FAMILLE_UNITE_RDT
					if (filter.UsedFields == null || filter.UsedFields.Contains("CULTURES_MEME_FAMILLE_UNITE_RDT"))
					{
						// This counts distinct unit kinds across the crops' yield units for the
						// selected plots. The plots are not filtered by variety, year or plot
						// kind, and units may belong to the domain or to the shared Lanlavik
						// domain.
						string queryText = @"SELECT
                                            COUNT(DISTINCT PV.Unit.UnitKindCode) as UNIT_KIND_CODE_NUMBER
									    FROM  PV.Plot
                                        LEFT OUTER JOIN PV.Crop ON (PV.Plot.CropId = PV.Crop.CropId AND PV.Plot.DomainId = PV.Crop.DomainId)
                                        LEFT OUTER JOIN PV.Unit ON (PV.Unit.Id = PV.Crop.UnitId AND (PV.Unit.DomainId = PV.Crop.DomainId OR PV.Unit.DomainId = @LanlavikDomainId))
									    WHERE PV.Plot.Id IN (SELECT Id FROM @SelectedPlotIds)
                                        AND PV.Plot.DomainId = @DomainId ";

						SqlCommand sqlCmd = connectLocal.CreateSqlCommand(queryText);
						sqlCmd.Parameters.Clear();
						sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
						sqlCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", filter.SelectedPlotIds));
						try
						{
							IDataReader dataReader = sqlCmd.ExecuteReader();
							// COUNT DISTINCT skips the NULLs from plots that lack a crop or unit.
							// The flag is 1 only when exactly one code is found: codes A, A, B
							// give 2 and flag 0, and no unit at all gives 0 and flag 0.
							int number = 0;
							if (dataReader.Read())
							{
								number = SqlQueryService.GetIntFromDataReader(dataReader, "UNIT_KIND_CODE_NUMBER");
							}
							if (number == 1)
							{
								varietyTypeMultiUnit = 1;
							}
                            else
                            {
                                varietyTypeMultiUnit =0;
							}

							dataReader.Close();
                        }
                        catch (SqlException e)
                        {
                            new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                            throw;
                        }
                    }

					// CULTURES_UNITE_PLUS_IMPORTANTE && CULTURES_CONV_UNITE_PLUS_IMPORTANTE
					if (filter.UsedFields == null || filter.UsedFields.Contains("CULTURES_UNITE_PLUS_IMPORTANTE") || filter.UsedFields.Contains("CULTURES_CONV_UNITE_PLUS_IMPORTANTE"))
					{
						// Reads each selected plot's yield unit label, preferring the localized
						// resource text over the raw symbol, together with its conversion factor.
						// Like the count block, it ignores variety, year and plot kind.
						string queryText = @"SELECT
                                            ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + ", PV.Unit.Symbol ) AS PARC_UNITE_RDT_CULTURE," +
											"            PV.Unit.Conversion " +
											"	    FROM" +
											"		    PV.Plot" +
                                            "           LEFT OUTER JOIN PV.Crop ON (PV.Plot.CropId = PV.Crop.CropId AND PV.Plot.DomainId = PV.Crop.DomainId)"+
                                            "           LEFT OUTER JOIN PV.Unit ON (PV.Unit.Id = PV.Crop.UnitId AND (PV.Unit.DomainId = PV.Crop.DomainId OR PV.Unit.DomainId = @LanlavikDomainId))" +
											"	    WHERE" +
											"		    PV.Plot.Id IN (SELECT Id FROM @SelectedPlotIds)" +
                                            "           AND" +
                                            "           PV.Plot.DomainId = @DomainId ";

						SqlCommand sqlCmd = connectLocal.CreateSqlCommand(queryText);
						sqlCmd.Parameters.Clear();
						sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
						sqlCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", filter.SelectedPlotIds));
						try
						{
							IDataReader dataReader = sqlCmd.ExecuteReader();
							string typeVariete = string.Empty;
							decimal conv = decimal.One;
							int compteur = 1;
							// With no rows, the unit stays empty and the conversion stays 1.
							while (dataReader.Read())
							{
								typeVariete = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_UNITE_RDT_CULTURE");
								conv = SqlQueryService.GetDecimalFromDataReader(dataReader, "Conversion");

								// The first row is always taken, even when its conversion is below
								// the starting 1. A later row replaces it only with a strictly
								// greater conversion, so ties keep the earlier unit; conversions
								// 1, 1000 and 100 pick the 1000 unit.
								if (compteur == 1 || conv > conversionsOfTheBiggestUnit)
								{
									varietyTypeBiggestUnit = typeVariete;
									conversionsOfTheBiggestUnit = conv;
								}
								compteur++;
							}
							dataReader.Close();
                        }
                        catch (SqlException e)
                        {
                            new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                            throw;
                        }
                    }
                }
                catch (SqlException e)
                {
                    // Catches SQL failures not handled inside the blocks, including the names
                    // query, and rethrows them after analysis.
                    new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                    throw;
                }
                finally
                {
                    // Runs on both success and failure, so the local connection is always released
                    // according to the caller's connect.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            // The table is built after the scope has closed, so the returned reader holds no
            // database connection.
            var data = new DataTable() { Locale = CultureInfo.CurrentCulture };
            data.Columns.Add("QTE_RECOLTEE", typeof(decimal));
            data.Columns.Add("SURFACE", typeof(decimal));
			// This column receives the farm count from the COMPT_EXPL query.
			data.Columns.Add("NBRE_EXPLOITATION_PAR_CULTURE", typeof(int));
			data.Columns.Add("NOM_DES_EXPLOITATIONS", typeof(string));
			data.Columns.Add("CULTURES_MEME_FAMILLE_UNITE_RDT", typeof(int));
			data.Columns.Add("CULTURES_UNITE_PLUS_IMPORTANTE", typeof(string));
			data.Columns.Add("CULTURES_CONV_UNITE_PLUS_IMPORTANTE", typeof(decimal));
			// Values are added in column order. Quantity is never null here, because it starts at
			// 0 and is reset to 0 after a NULL read.
			data.Rows.Add(quantity.Value, surface, exploitationCount, exploitationsNames, varietyTypeMultiUnit, varietyTypeBiggestUnit, conversionsOfTheBiggestUnit);
			return data.CreateDataReader();
		}

		/// <summary>
		/// Lists operation kind ids with their localized names, ordered by id. A null or empty list
		/// returns all kinds.
		/// </summary>
		public static IDataReader LoadOperationKind(List<int> operationKindIds, Connect connect, BusinessResult businessResult)
		{
			if (businessResult == null)
			{
				businessResult = new BusinessResult();
			}

			// No transaction scope is used here, and the connection must stay open for the
			// returned reader.
			var connectLocal = DalHelper.GetConnectLocal(connect);

			try
			{
				string queryText = "    SELECT  Id                                                                                      AS TYPE_OPERATION_ID," +
								   "            " + SqlQueryService.GetResourceStringFromTarget("PV_System.OperationKind.NameResourceId") + "    AS TYPE_OPERATION_LIBELLE" +
								   "            FROM PV_System.OperationKind ";
				// The IN condition and its table parameter are both added only for a non-empty
				// list, which keeps the query text and parameters in step.
				if (operationKindIds != null && operationKindIds.Count > 0)
				{
					queryText += " WHERE PV_System.OperationKind.Id IN (SELECT Id FROM @OperationKindIds) ";
				}
				queryText += " ORDER BY PV_System.OperationKind.Id ";

				SqlCommand sqlCmd = connectLocal.CreateSqlCommand(queryText);
				sqlCmd.Parameters.Clear();
				sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				if (operationKindIds != null && operationKindIds.Count > 0)
				{
					sqlCmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@OperationKindIds", operationKindIds));
				}

				// CloseConnection closes the connection when the caller closes the reader, so the
				// caller owns its lifetime; the local connection is not disposed here.
				return sqlCmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException e)
            {
                // On SQL failure, the error is analyzed into businessResult and rethrown.
                new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                throw;
            }
        }
	}
}
