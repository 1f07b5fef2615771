/*
 * Builds the parameters for a risk exposure report. InitParameters loads the saved
 * planned/realized action flags and date range for the current document into
 * RiskExposureDocumentParameters. InitIterationParametersDic then replaces the Action iteration
 * entry with a date range, and replaces the farm group iteration entry with one that carries those
 * flags, the current selection and, when available, the sorted columns chosen for the farm group
 * concept.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FarmLaborSelection
{
	public class RiskExposureReportingRequest : FarmLaborSelectionReportingRequests
    {
        /// <summary>
        /// Depends on InitParameters having already set SpecificParameters to a
        /// RiskExposureDocumentParameters; otherwise the cast throws.
        /// </summary>
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();

			IterationParametersBase monthsParameters;
			RiskExposureIterationParameters farmGroupParams;
			RiskExposureDocumentParameters specificParams = (RiskExposureDocumentParameters)SpecificParameters;

			// The out value is used only to test whether the key exists; whatever the entry held
			// before, it is replaced with just the document's starting and ending dates.
			if (IterationParametersDic.TryGetValue(ActionIterationRequest.StaticName, out monthsParameters))
			{
				this.IterationParametersDic.Remove(ActionIterationRequest.StaticName);
				this.IterationParametersDic.Add(ActionIterationRequest.StaticName, new ActionIterationParameters() { StartingDate = specificParams.StartingDate, EndingDate = specificParams.EndingDate });
			}

			if (IterationParametersDic.TryGetValue(FarmGroupFarmLaborIterationRequest.StaticName, out monthsParameters))
			{
				// This object only gathers the four document values; the value that is actually
				// stored is the FarmGroupFarmLaborIterationParameters built below.
				farmGroupParams = new RiskExposureIterationParameters()
				{
					IsPlannedAction = specificParams.IsPlannedAction,
					IsRealizedAction = specificParams.IsRealizedAction,
					EndingDate = specificParams.EndingDate,
					StartingDate = specificParams.StartingDate
				};

				this.IterationParametersDic.Remove(FarmGroupFarmLaborIterationRequest.StaticName);

				SelectedConceptParameters selectedConceptColumns;

				// If the farm group concept has no entry, TryGetValue leaves
				// selectedConceptColumns null, so the else branch runs.
				DocumentParameters.SelectedConceptDictionary.TryGetValue(ReportConceptKinds.FarmGroup, out selectedConceptColumns);

				// SortedColumns is set only when columns were chosen; otherwise that property
				// keeps whatever default the parameters type gives it.
				if (selectedConceptColumns != null && selectedConceptColumns.SortedColumns != null)
				{
					this.IterationParametersDic.Add(FarmGroupFarmLaborIterationRequest.StaticName, new FarmGroupFarmLaborIterationParameters()
					{
						SelectedFarmLaborIds = CurrentSelectedIds,
						SortedColumns = selectedConceptColumns.SortedColumns,
						StartingDate = farmGroupParams.StartingDate,
						EndingDate = farmGroupParams.EndingDate,
						IsPlannedAction = farmGroupParams.IsPlannedAction,
						IsRealizedAction = farmGroupParams.IsRealizedAction
					});
				}
				else
				{
					this.IterationParametersDic.Add(FarmGroupFarmLaborIterationRequest.StaticName, new FarmGroupFarmLaborIterationParameters()
					{
						SelectedFarmLaborIds = CurrentSelectedIds,
						StartingDate = farmGroupParams.StartingDate,
						EndingDate = farmGroupParams.EndingDate,
						IsPlannedAction = farmGroupParams.IsPlannedAction,
						IsRealizedAction = farmGroupParams.IsRealizedAction
					});
				}
			}
		}

		/// <summary>
		/// Valeurs par défaut des paramètres de l'état
		/// </summary>
		public override void InitParameters(DocumentParametersBase documentParameters)
		{
			base.InitParameters(documentParameters);

			// As in the other reports, the settings lookup uses the document id and the printing
			// setting context level.
			var riskExposureReportPrintingSettingsResult = new PrintingSettingsService.PrintingSettingsService().LoadRiskExposureReportPrintingSettings(CurrentDocumentId, documentParameters.PrintingSettingContextLevel);

			DateTime? startingDate = null;
			DateTime? endingDate = null;

			// With no saved settings, only realized actions are included (planned 0, realized 1)
			// and both dates stay null.
			short isPlannedAction = 0;
			short isRealizedAction = 1;

			if (riskExposureReportPrintingSettingsResult?.Value != null)
			{
				isPlannedAction = riskExposureReportPrintingSettingsResult.Value.IsPlannedAction;
				isRealizedAction = riskExposureReportPrintingSettingsResult.Value.IsRealizedAction;
				startingDate = riskExposureReportPrintingSettingsResult.Value.StartingDate;
				endingDate = riskExposureReportPrintingSettingsResult.Value.EndingDate;
			}

			this.SpecificParameters = new RiskExposureDocumentParameters()
			{
				IsPlannedAction = isPlannedAction,
				IsRealizedAction = isRealizedAction,
				StartingDate = startingDate,
				EndingDate = endingDate
			};
		}
	}
}
