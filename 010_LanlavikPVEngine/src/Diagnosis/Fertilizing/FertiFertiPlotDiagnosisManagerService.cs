/*
 * Runs fertilising-plot diagnoses and turns their result rows into warnings on one BusinessResult.
 * FertiPlotsDiagnosis sends every diagnosis returned for the requested kind through the base
 * ExecuteStoredProcedure and AddWarningInBR, except three kinds: two are not run here at all, and
 * the spreading-days check is read by its own method only when its flag is set.
 * CreateCommandParameters adds the domain id and the plot id table to the base parameters, and the
 * spreading-days reader calls it directly. Per-diagnosis results are merged into the result the
 * caller receives.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Engine.Diagnosis;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Diagnosis.Fertilizing
{
    // The type, not the namespace Lanlavik.PV.Engine.Diagnosis that the name finds first from here.
    using Diagnosis = Lanlavik.PV.Engine.Entities.Diagnosis;

	public class FertiFertiPlotDiagnosisManagerService : DiagnosisManagerServiceBase
	{
		/// <summary>
		/// AddWarningInBR reads the first id of each error item as the FertiPlot id and an optional
		/// second one as the action id.
		/// </summary>
		private static readonly string[] _storedProcFieldNames = [
			
			//keep exactly this order
			"Id",
			"ActionId"
		];
		
		/// <summary>
		///  Processes the given diagnosis kind and filter.
		/// </summary>
		public BusinessResult FertiPlotsDiagnosis(DiagnosisKind diagnosisKind, DiagnosisFilter diagnosisFilter)
		{
			var businessResult = new BusinessResult();

			//get the diagnoses available
			var diagnoses = DiagnosisManagerServiceBase.GetDiagnoses(diagnosisKind, null).Value;

			//execute the diagnoses
			foreach (Diagnosis diagnosis in diagnoses.Where(diag =>
			                                                !diag.DiagnosisKind.Equals(DiagnosisKind.FertiPlotSumSurfacesCheck) &&
			                                                !diag.DiagnosisKind.Equals(DiagnosisKind.FertiPlotDoseDatasConsistencyCheck) &&
			                                                !diag.DiagnosisKind.Equals(DiagnosisKind.FertiFertiPlotSpreadingDaysCheck)))
			{
				
				//create a local businessResult
				var localBusinessResult = new BusinessResult();

				//execute the stored procedure
				var errorItems = ExecuteStoredProcedure(diagnosis,
				                                        diagnosisFilter,
				                                        _storedProcFieldNames,
				                                        null,
				                                        localBusinessResult);
				
				businessResult.Merge(localBusinessResult);
				// Warnings go straight into the shared result; only the procedure call's own
				// outcome passes through localBusinessResult.
				AddWarningInBR(diagnosis, errorItems, businessResult);

			}

			// Spreading-days diagnoses, excluded from the loop above, are read by a dedicated
			// method because their rows carry a RestrictionReason instead of the id list of
			// _storedProcFieldNames.
			if (diagnosisKind.HasFlag(DiagnosisKind.FertiFertiPlotSpreadingDaysCheck))
			{
				foreach (Diagnosis diagnosis in diagnoses.Where(diag => diag.DiagnosisKind.Equals(DiagnosisKind.FertiFertiPlotSpreadingDaysCheck)))
				{
					businessResult.Merge(ExecuteFertiFertiPlotSpreadingDaysCheckStoredProcedure(diagnosis, diagnosisFilter));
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

			command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
			// The plot list is passed as a table-valued parameter, so every procedure of this
			// service must declare @PlotIds and @LanlavikDomainId.
			command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", diagnosisFilter.PlotIds));
		}

		private static void AddWarningInBR(Diagnosis diagnosis, List<DiagnosisErrorTarget> errorItems, BusinessResult businessResult)
		{
			foreach (var item in errorItems)
			{
				// Ids[0] is always read, so each error item needs at least one id; the action id
				// is taken only when a second id exists.
				Guid entityId = item.Ids[0];
				Guid? actionId = null;
				if (item.Ids.Length >= 2)
				{
					actionId = item.Ids[1];
				}
				var fertiPlot = new FertiPlot { Id = entityId };
				bool hasTabCropDiag = false;
				bool hasTabActionDiag = false;
				var businessViolationKind = Lanlavik.Data.BusinessErrorKindsPV.FarmstarDiagnosis.FertiPlotDataError;
				// The descriptions are created empty so the warning expressions below can point at
				// their properties.
				fertiPlot.FertiPlotDescription = new FertiPlotDescription();
				fertiPlot.OADDescription = new OADDescription();
				fertiPlot.PreviousInputDescription = new PreviousInputDescription();

				if (actionId.HasValue)
				{
					fertiPlot.Actions = new ActionCollection
					{
						new Common.Action.Action
						{
							Id = actionId.Value
						 }
					};
				}

				// Cases are tried in order, so an action-level dose data check wins over the code
				// checks. Example: an item of kind FertiPlotDoseDatasCheck with code FPCOEFF16 and
				// an action id warns on the action, not on the harvesting date. Items matching no
				// case get no warning, and an empty violation collection is merged below.
				if (!GuidHelper.IsNullOrEmpty(actionId) && diagnosis.DiagnosisKind == DiagnosisKind.FertiPlotDoseDatasCheck)
				{
					businessResult.AddWarning(() => fertiPlot.Actions[0], businessViolationKind, diagnosis.Message);
					hasTabActionDiag = true;
				}
				else if (diagnosis.Code == "FPCOEFF16")
				{
					businessResult.AddWarning(() => fertiPlot.FertiPlotDescription.HarvestingDate, businessViolationKind, diagnosis.Message);
					hasTabCropDiag = true;
				}
				else if (diagnosis.Code == "PPF21")
				{
					var additionalData = item.AdditionalData;
					// The localized too-early sowing date message with the returned MaxSowingDate
					// is used only when the additional data holds that value as a DateTime;
					// otherwise the diagnosis's own message is used.
					if (additionalData != null && additionalData.TryGetValue("MaxSowingDate", out var maxSowingDate) && maxSowingDate is DateTime sowingDate)
					{
						businessResult.AddWarning(() => fertiPlot.FertiPlotDescription.SowingDate, businessViolationKind, "Engine.Diagnosis.Fertilizing.Message.TooEarlySowingDateWarning", sowingDate);
					}
					else
					{
						businessResult.AddWarning(() => fertiPlot.FertiPlotDescription.SowingDate, businessViolationKind, diagnosis.Message);
					}
					hasTabCropDiag = true;
				}

				var violations = new BusinessViolationCollection();

				if (hasTabActionDiag)
				{
					violations.Add(businessViolationKind, BusinessViolationLevel.Warning, "Engine.Diagnosis.Fertilizing.Message.TabActionsDiagnosisWarning");
				}
				if (hasTabCropDiag)
				{
					violations.Add(businessViolationKind, BusinessViolationLevel.Warning, "Engine.Diagnosis.Fertilizing.Message.TabCropDiagnosisWarning");
				}

				// Besides the property-level warnings, the plot entity gets one summary warning
				// for each tab that has a diagnosis.
				businessResult.EntitiesRef[fertiPlot].Violations.Merge(violations);
			}
		}

		private BusinessResult ExecuteFertiFertiPlotSpreadingDaysCheckStoredProcedure(Diagnosis diagnosis,
																								DiagnosisFilter diagnosisFilter,
																								ConnectBase connect = null)
		{
			var businessResult = new BusinessResult();

			// Null id lists on the caller's filter are replaced by empty lists, so the filter
			// passed in is changed and later uses see the empty lists.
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
			
			var fieldName = $"{diagnosis.SPNamespace}_{diagnosis.Code}";
			using (var session = new DataAccessSession<SqlDataExceptionHandler<Diagnosis>>(connect, businessResult))
			{

				using (var command = session.CreateSqlCommand(fieldName))
				{
					command.CommandType = DataAccessCommandType.StoredProcedure;
					CreateCommandParameters(command, diagnosis, diagnosisFilter);

					using (var reader = command.ExecuteReader())
					{
						//read -> ActionId, FertiPlotId, RestrictionReason
						while (reader.Read())
						{
							var actionId = reader.GetGuidValue("ActionId");
							var fertiPlotId = reader.GetGuidValue("FertiPlotId");
							var reason = reader.GetValue<RestrictionReason>("RestrictionReason");

							FertiDiagnosisBusinessResultGenerator.CreateFertiFertiPlotSpreadingDaysCheckDiagnosisBusinessResult(
								fertiPlotId,
								actionId,
								reason,
								diagnosis,
								businessResult);
						}
					}

					// The session is completed only if businessResult is still a success after all
					// rows are read.
					if (businessResult.IsSuccess)
					{
						session.Complete();
					}
					
				}
			}
			
			return businessResult;
		}
	}
}
