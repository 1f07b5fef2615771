/*
 * Runs every Atlas diagnosis against a diagnosis filter and turns each target it reports into
 * warnings on the caller's BusinessResult. AtlasDiagnosis loads the Atlas diagnoses and calls
 * GetPlotIdsWithOAD when only farms are named. It then executes each diagnosis's stored procedure,
 * whose parameters CreateCommandParameters extends with the plot ids. AddWarningInBR files each
 * reported target as a crop warning or as farm-level data.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Diagnosis.OAD
{
    // The type, not the namespace Lanlavik.PV.Engine.Diagnosis that the name finds first from here.
    using Diagnosis = Lanlavik.PV.Engine.Entities.Diagnosis;

	public class AtlasDiagnosisManagerService : OADPhytoDiagnosisManagerService
	{
		/// <summary>
		/// Codes whose top-level farm violation has already been added; it is never cleared, so on
		/// one instance each code adds that violation once, even across AtlasDiagnosis calls.
		/// </summary>
		private readonly HashSet<string> _addedViolation = new HashSet<string>();

		/// <summary>
		/// Field-name list for ExecuteStoredProcedure; AddWarningInBR reads the first of each
		/// target's Ids as a plot id.
		/// </summary>
		private static readonly string[] _storedProcFieldNames = new[] { "Id" };

		public void AtlasDiagnosis(DiagnosisKind diagnosisKind, DiagnosisFilter diagnosisFilter, BusinessResult businessResult)
		{
			// Loaded even when diagnosisKind lacks the Atlas flag, in which case the loop below
			// never runs.
			var diagnoses = GetDiagnoses(DiagnosisKind.Atlas, null).Value;

			if (!diagnosisFilter.FarmIds.IsNullOrEmpty() && diagnosisFilter.PlotIds.IsNullOrEmpty())
			{
				GetPlotIdsWithOAD(diagnosisFilter, OADPhytoKind.Atlas, businessResult);
			}


			if (diagnosisKind.HasFlag(DiagnosisKind.Atlas))
			{
				foreach (var diagnosis in diagnoses)
				{
					var subBr = new BusinessResult();

					var errorItems = ExecuteStoredProcedure(diagnosis, diagnosisFilter, _storedProcFieldNames, null, subBr);

					businessResult.Merge(subBr);

					AddWarningInBR(diagnosis, errorItems, businessResult);
				}
			}
		}

		protected override void CreateCommandParameters(DataAccessCommand command, Diagnosis diagnosis, DiagnosisFilter diagnosisFilter)
		{
			base.CreateCommandParameters(command, diagnosis, diagnosisFilter);

			command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", diagnosisFilter.PlotIds));

			// Only these two codes receive the extra phyto-kind parameter.
			if (diagnosis.Code == "ATLAS5" || diagnosis.Code == "ATLAS6")
			{
				command.SetParam("@OADPhytoKindId", (int)OADPhytoKind.Atlas);
			}
		}

		private void AddWarningInBR(Diagnosis diagnosis, List<DiagnosisErrorTarget> errorItems, BusinessResult businessResult)
		{
			foreach (var target in errorItems)
			{
				var plotId = target.Ids[0];

				// A Plot with just the id and an empty PlotCrop is enough to key EntitiesRef and
				// to name the CropId property in the warning.
				var plot = new Plot() { Id = plotId };
				plot.PlotCrop = new PlotCrop();

				var violations = new BusinessViolationCollection();
				var localizedMessage = ApplicationResources.Instance.GetString("Engine.Diagnosis.OAD.Message.FatalAlert") + diagnosis.Message;

				// Crop diagnoses warn on the plot's CropId; every other diagnosis is reported as
				// farm data, both globally (once per code) and on the plot.
				if (string.Equals(diagnosis.WarningEntityProperty, "Plot.PlotCrop.CropId"))
				{
					var errorKind = BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError;
					businessResult.AddWarning(() => plot.PlotCrop.CropId, BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError, localizedMessage);

					violations.Add(errorKind, BusinessViolationLevel.WarningMedium, "Engine.Diagnosis.OAD.Message.TabCropAtlasDiagnosisWarning");
				}
				else
				{
					if (!_addedViolation.Contains(diagnosis.Code))
					{
						businessResult.Violations.Add(BusinessErrorKindsPV.OADPhytoDiagnosis.FarmDataError, BusinessViolationLevel.WarningMedium, localizedMessage);
						_addedViolation.Add(diagnosis.Code);
					}
					violations.Add(BusinessErrorKindsPV.OADPhytoDiagnosis.FarmDataError, BusinessViolationLevel.WarningMedium, localizedMessage);
				}

				businessResult.EntitiesRef[plot].Violations.Merge(violations);
			}
		}
	}
}
