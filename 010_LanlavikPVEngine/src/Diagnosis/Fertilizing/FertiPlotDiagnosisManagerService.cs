/*
 * Runs plot diagnoses for the requested kind flags and turns their result rows into warnings on
 * one BusinessResult. Most diagnoses go through the base ExecuteStoredProcedure and
 * AddWarningInBR, which hands each plot and action pair to FertiDiagnosisBusinessResultGenerator.
 * The spreading-days check and the harvesting-date-from-harvest-year check are read by their own
 * methods, each building a result that is then merged. Both of those call CheckConsistency first,
 * which fills null id lists on the filter with empty ones that the caller then sees.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Engine.Diagnosis;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Diagnosis.Fertilizing
{
    // The type, not the namespace Lanlavik.PV.Engine.Diagnosis that the name finds first from here.
    using Diagnosis = Lanlavik.PV.Engine.Entities.Diagnosis;

	/// <summary>
	/// Runs plot diagnoses of each requested kind flag, with two kinds handled by dedicated
	/// readers.
	/// </summary>
	public class FertiPlotDiagnosisManagerService : DiagnosisManagerServiceBase
	{
		/// <summary>
		/// AddWarningInBR reads Ids[0] as the plot id and Ids[1] as the action id, matching this
		/// order.
		/// </summary>
		private static readonly string[] _storedProcFieldNames = [
			//keep exactly this order
			"PlotId",
			"ActionId"
		];

		/// <summary>
		///  Processes the given kind of diagnose and with the given filter.
		/// </summary>
		public BusinessResult PlotDiagnosis(DiagnosisKind diagnosisKind, DiagnosisFilter diagnosisFilter)
		{
			// A diagnosis reaches the generic loop only when every bit of its kind is set in
			// diagnosisKind and it is not one of the two kinds with dedicated readers. Example: a
			// request for EfficiencyCoefficientCheck | SpreadingDaysCheck keeps the efficiency
			// coefficient diagnosis in the loop, while the spreading-days one is skipped there and
			// handled below.
			var businessResult = new BusinessResult();

			//get the diagnoses available
			var diagnoses = DiagnosisManagerServiceBase.GetDiagnoses(diagnosisKind, null).Value;

			//execute the diagnoses
			foreach (Diagnosis diagnosis in diagnoses.Where(diag => diagnosisKind.HasFlag(diag.DiagnosisKind) &&
			                                                        !diag.DiagnosisKind.Equals(DiagnosisKind.FertiPlotSpreadingDaysCheck) &&
			                                                        !diag.DiagnosisKind.Equals(DiagnosisKind.FertiPlotHarvestingDateFromHarvestYearCheck)))
			{
				
				//create a local businessResult
				var localBusinessResult = new BusinessResult();

				//execute the stored procedure
				var errorItems = ExecuteStoredProcedure(diagnosis,
				                                        diagnosisFilter,
				                                        _storedProcFieldNames,
				                                        null,
				                                        localBusinessResult);

				// The per-diagnosis result carries the procedure call's outcome; warnings are
				// added straight to the shared result.
				businessResult.Merge(localBusinessResult);
				AddWarningInBR(diagnosis, errorItems, businessResult);
			}

			if (diagnosisKind.HasFlag(DiagnosisKind.FertiPlotSpreadingDaysCheck))
			{
				foreach (Diagnosis diagnosis in diagnoses.Where(diag => diag.DiagnosisKind.Equals(DiagnosisKind.FertiPlotSpreadingDaysCheck)))
				{
					businessResult.Merge(ExecuteFertiPlotSpreadingDaysCheckStoredProcedure(diagnosis, diagnosisFilter));
				}
			}
			
			// Each dedicated check runs only when its own flag is requested, and each of its
			// diagnoses adds a separately built result.
			if (diagnosisKind.HasFlag(DiagnosisKind.FertiPlotHarvestingDateFromHarvestYearCheck))
			{
				foreach (Diagnosis diagnosis in diagnoses.Where(diag => diag.DiagnosisKind.Equals(DiagnosisKind.FertiPlotHarvestingDateFromHarvestYearCheck)))
				{
					businessResult.Merge(ExecuteFertiPlotHarvestingDateFromHarvestYearCheckStoredProcedure(diagnosis, diagnosisFilter));
				}
			}
			
			return businessResult;
		}

		protected override void CreateCommandParameters(
			DataAccessCommand command,
			Diagnosis diagnosis,
			DiagnosisFilter diagnosisFilter)
		{
			base.CreateCommandParameters(command, diagnosis, diagnosisFilter);

			// Only these three kinds get the plot id table and the domain id; every other
			// diagnosis runs with the base parameters alone, so its procedure must not require
			// them.
			if (diagnosis.DiagnosisKind == DiagnosisKind.FertiPlotEfficiencyCoefficientCheck ||
			    diagnosis.DiagnosisKind == DiagnosisKind.FertiPlotSpreadingDaysCheck ||
			    diagnosis.DiagnosisKind == DiagnosisKind.FertiPlotHarvestingDateFromHarvestYearCheck)
			{
				command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", diagnosisFilter.PlotIds));
				command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
			}
		}

		private static void AddWarningInBR(Diagnosis diagnosis, List<DiagnosisErrorTarget> errorItems, BusinessResult businessResult)
		{
			//code warning diagnosis 
			var businessViolationKind = Lanlavik.Data.BusinessErrorKindsPV.FertiDiagnosis.EfficiencyCoefficientWarning;
			// Each error item must carry at least two ids, since Ids[1] is read without a length
			// check; every item is reported with the efficiency coefficient warning kind set
			// above.
			foreach (var item in errorItems)
			{
				Guid plotId = item.Ids[0];
				Guid actionId = item.Ids[1];
				FertiDiagnosisBusinessResultGenerator.CreateFertiPlotDiagnosisBusinessResult(plotId,
				                                                                             actionId,
				                                                                             businessViolationKind,
				                                                                             diagnosis,
				                                                                             businessResult);
				
			}
		}
		
		private BusinessResult ExecuteFertiPlotSpreadingDaysCheckStoredProcedure(Diagnosis diagnosis,
																								DiagnosisFilter diagnosisFilter,
																								ConnectBase connect = null)
		{
			var businessResult = new BusinessResult();
			CheckConsistency(diagnosisFilter);
			
			var fieldName = $"{diagnosis.SPNamespace}_{diagnosis.Code}";
			using (var session = new DataAccessSession<SqlDataExceptionHandler<Diagnosis>>(connect, businessResult))
			{

				using (var command = session.CreateSqlCommand(fieldName))
				{
					command.CommandType = DataAccessCommandType.StoredProcedure;
					CreateCommandParameters(command, diagnosis, diagnosisFilter);

					using (var reader = command.ExecuteReader())
					{
						//read -> ActionId, PlotId, RestrictionReason
						while (reader.Read())
						{
							// Each row names an action, its plot and the reason spreading is
							// restricted; one warning result is generated per row.
							var actionId = reader.GetGuidValue("ActionId");
							var plotId = reader.GetGuidValue("PlotId");
							var reason = reader.GetValue<RestrictionReason>("RestrictionReason");
							
							FertiDiagnosisBusinessResultGenerator.CreateFertiPlotSpreadingDaysCheckDiagnosisBusinessResult(plotId,
							                                                                                            actionId,
							                                                                                            reason,
							                                                                                            diagnosis,
							                                                                                            businessResult);
						}
					}

					// The session is completed only while businessResult is still a success, so
					// any recorded error keeps it from completing.
					if (businessResult.IsSuccess)
					{
						session.Complete();
					}
					
				}
			}
			
			
			
			return businessResult;
		}
		
		private BusinessResult ExecuteFertiPlotHarvestingDateFromHarvestYearCheckStoredProcedure(Diagnosis diagnosis,
		                                                                                      DiagnosisFilter diagnosisFilter,
		                                                                                      ConnectBase connect = null)
		{
			var businessResult = new BusinessResult();
			CheckConsistency(diagnosisFilter);
			
			var fieldName = $"{diagnosis.SPNamespace}_{diagnosis.Code}";
			using (var session = new DataAccessSession<SqlDataExceptionHandler<Diagnosis>>(connect, businessResult))
			{

				using (var command = session.CreateSqlCommand(fieldName))
				{
					command.CommandType = DataAccessCommandType.StoredProcedure;
					CreateCommandParameters(command, diagnosis, diagnosisFilter);

					using (var reader = command.ExecuteReader())
					{
						//read -> PlotId, MaxSowingDate or MaxHarvestingDate
						while (reader.Read())
						{
							var plotId = reader.GetGuidValue("PlotId");
							// Code P73 rows carry MaxSowingDate and produce a sowing date warning;
							// rows of any other code are read for MaxHarvestingDate instead.
							if (diagnosis.Code == "P73")
							{
								var maxSowingDate = reader.GetValue<DateTime>("MaxSowingDate");
								FertiDiagnosisBusinessResultGenerator.CreateFertiSowingDatePlotDiagnosisBusinessResult(plotId,
									maxSowingDate,
									businessResult);
							}
							else
							{
								var maxHarvestingDate = reader.GetValue<DateTime>("MaxHarvestingDate");
								FertiDiagnosisBusinessResultGenerator.CreateFertiHarvestingDatePlotDiagnosisBusinessResult(plotId,
									maxHarvestingDate,
									businessResult);
							}
						}
					}

					// Same completion rule as the spreading-days reader.
					if (businessResult.IsSuccess)
					{
						session.Complete();
					}
					
				}
			}
			
			return businessResult;
		}
		
		private static void CheckConsistency(DiagnosisFilter diagnosisFilter)
		{
			if (diagnosisFilter.FarmIds == null)
			{
				diagnosisFilter.FarmIds = new List<Guid>();
			}
			if (diagnosisFilter.FarmLaborIds == null)
			{
				diagnosisFilter.FarmLaborIds = new List<Guid>();
			}
			if (diagnosisFilter.PlotIds == null)
			{
				diagnosisFilter.PlotIds = new List<Guid>();
			}
			if (diagnosisFilter.IsletIds == null)
			{
				diagnosisFilter.IsletIds = new List<Guid>();
			}
			if (diagnosisFilter.ActionIds == null)
			{
				diagnosisFilter.ActionIds = new List<Guid>();
			}
		}
	}
}
