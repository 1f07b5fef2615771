/*
 * Builds the parameters for a farm labor report. InitParameters reads the saved printing settings
 * for the current document and turns them into typed document parameters, using fixed defaults
 * when no settings exist. InitIterationParametersDic runs after that: it replaces up to seven
 * iteration entries with new ones that merge those document-level values with per-iteration values
 * taken from the existing entries. FilterReportIdsFromSettings then keeps or drops each candidate
 * report, based on the page break setting, the forced multi-form landscape flag, and what each
 * report contains.
 */
using Lanlavik.Data;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FarmLaborSelection
{
	/// <summary>
	/// Farm labor selection request for the farm labor report; every override first delegates to
	/// the base class and then adjusts its results.
	/// </summary>
	public class FarmLaborReportReportingRequest : FarmLaborSelectionReportingRequests
    {
		/// <summary>
		/// Requires SpecificParameters to already hold a FarmLaborReportDocumentParameters from
		/// InitParameters, otherwise the cast below throws.
		/// </summary>
		public override void InitIterationParametersDic()
		{
			base.InitIterationParametersDic();

			IterationParametersBase parametersBase;
			FarmLaborPlotReportIterationParameters plotParams;
			FarmLaborCropReportIterationParameters cropParams;
			FarmLaborOperationReportIterationParameters operationParams;
			FarmLaborSyntheticReportIterationParameters syntheticParams;
			FarmLaborReportIterationParameters monthParams, chronoParams, actionPlotParams;
			FarmLaborReportDocumentParameters specificParams = (FarmLaborReportDocumentParameters)SpecificParameters;

			// An entry is rebuilt only when its key exists and its value has the expected type; a
			// missing key or a different type leaves the dictionary entry as the base class
			// created it.
			if (IterationParametersDic.TryGetValue(FarmLaborReportPlotIterationRequest.StaticName, out parametersBase) && parametersBase is FarmLaborPlotReportIterationParameters)
			{
				// Parameters de l'iteration Plot
				plotParams = new FarmLaborPlotReportIterationParameters()
				{
					PeriodKindId = (int)specificParams.PeriodKindId,
					EndingDate = specificParams.EndingDate,
					StartingDate = specificParams.StartingDate,
					SelectedEquipmentId = (parametersBase as FarmLaborPlotReportIterationParameters).SelectedEquipmentId,
					HarvestYearId = (parametersBase as FarmLaborPlotReportIterationParameters).HarvestYearId,
					PageBreak = (int)specificParams.PageBreak
				};

				// Removing before adding is required because Dictionary.Add throws on an existing
				// key; together the two calls replace the entry while keeping the same key.
				this.IterationParametersDic.Remove(FarmLaborReportPlotIterationRequest.StaticName);
				this.IterationParametersDic.Add(FarmLaborReportPlotIterationRequest.StaticName, plotParams);
			}

			if (IterationParametersDic.TryGetValue(FarmLaborReportCropIterationRequest.StaticName, out parametersBase) && parametersBase is FarmLaborCropReportIterationParameters)
			{
				// Parameters de l'iteration crop
				cropParams = new FarmLaborCropReportIterationParameters()
				{
					PeriodKindId = (int)specificParams.PeriodKindId,
					EndingDate = specificParams.EndingDate,
					StartingDate = specificParams.StartingDate,
					SelectedEquipmentId = (parametersBase as FarmLaborCropReportIterationParameters).SelectedEquipmentId,
					HarvestYearId = (parametersBase as FarmLaborCropReportIterationParameters).HarvestYearId,
					PageBreak = (int)specificParams.PageBreak
				};

				this.IterationParametersDic.Remove(FarmLaborReportCropIterationRequest.StaticName);
				this.IterationParametersDic.Add(FarmLaborReportCropIterationRequest.StaticName, cropParams);
			}

			if (IterationParametersDic.TryGetValue(FarmLaborReportOperationIterationRequest.StaticName, out parametersBase) && parametersBase is FarmLaborOperationReportIterationParameters)
			{
				// Parameters de l'iteration operation
				operationParams = new FarmLaborOperationReportIterationParameters()
				{
					PeriodKindId = (int)specificParams.PeriodKindId,
					EndingDate = specificParams.EndingDate,
					StartingDate = specificParams.StartingDate,
					SelectedEquipmentId = (parametersBase as FarmLaborOperationReportIterationParameters).SelectedEquipmentId,
					HarvestYearId = (parametersBase as FarmLaborOperationReportIterationParameters).HarvestYearId,
					PageBreak = (int)specificParams.PageBreak
				};

				this.IterationParametersDic.Remove(FarmLaborReportOperationIterationRequest.StaticName);
				this.IterationParametersDic.Add(FarmLaborReportOperationIterationRequest.StaticName, operationParams);
			}

			if (IterationParametersDic.TryGetValue(FarmLaborReportSyntheticIterationRequest.StaticName, out parametersBase) && parametersBase is FarmLaborSyntheticReportIterationParameters)
			{
				// Parameters de l'iteration Synthetic
				syntheticParams = new FarmLaborSyntheticReportIterationParameters()
				{
					PeriodKindId = (int)specificParams.PeriodKindId,
					EndingDate = specificParams.EndingDate,
					StartingDate = specificParams.StartingDate,
					SelectedEquipmentId = (parametersBase as FarmLaborSyntheticReportIterationParameters).SelectedEquipmentId,
					HarvestYearId = (parametersBase as FarmLaborSyntheticReportIterationParameters).HarvestYearId,
					PageBreak = (int)specificParams.PageBreak
				};

				this.IterationParametersDic.Remove(FarmLaborReportSyntheticIterationRequest.StaticName);
				this.IterationParametersDic.Add(FarmLaborReportSyntheticIterationRequest.StaticName, syntheticParams);
			}

			// Month, Chrono and ActionPlot all use the plain FarmLaborReportIterationParameters
			// type, so these three blocks differ only in the key they rebuild.
			if (IterationParametersDic.TryGetValue(FarmLaborReportMonthIterationRequest.StaticName, out parametersBase) && parametersBase is FarmLaborReportIterationParameters)
			{
				// Parameters de l'iteration Month
				monthParams = new FarmLaborReportIterationParameters()
				{
					PeriodKindId = (int)specificParams.PeriodKindId,
					EndingDate = specificParams.EndingDate,
					StartingDate = specificParams.StartingDate,
					SelectedEquipmentId = (parametersBase as FarmLaborReportIterationParameters).SelectedEquipmentId,
					HarvestYearId = (parametersBase as FarmLaborReportIterationParameters).HarvestYearId,
					PageBreak = (int)specificParams.PageBreak
				};

				this.IterationParametersDic.Remove(FarmLaborReportMonthIterationRequest.StaticName);
				this.IterationParametersDic.Add(FarmLaborReportMonthIterationRequest.StaticName, monthParams);
			}

			if (IterationParametersDic.TryGetValue(FarmLaborReportChronoIterationRequest.StaticName, out parametersBase) && parametersBase is FarmLaborReportIterationParameters)
			{
				// Parameters de l'iteration Chrono
				chronoParams = new FarmLaborReportIterationParameters()
				{
					PeriodKindId = (int)specificParams.PeriodKindId,
					EndingDate = specificParams.EndingDate,
					StartingDate = specificParams.StartingDate,
					SelectedEquipmentId = (parametersBase as FarmLaborReportIterationParameters).SelectedEquipmentId,
					HarvestYearId = (parametersBase as FarmLaborReportIterationParameters).HarvestYearId,
					PageBreak = (int)specificParams.PageBreak
				};

				this.IterationParametersDic.Remove(FarmLaborReportChronoIterationRequest.StaticName);
				this.IterationParametersDic.Add(FarmLaborReportChronoIterationRequest.StaticName, chronoParams);
			}

			if (IterationParametersDic.TryGetValue(FarmLaborReportActionPlotIterationRequest.StaticName, out parametersBase) && parametersBase is FarmLaborReportIterationParameters)
			{
				// Parameters de l'iteration ActionPlot
				actionPlotParams = new FarmLaborReportIterationParameters()
				{
					PeriodKindId = (int)specificParams.PeriodKindId,
					EndingDate = specificParams.EndingDate,
					StartingDate = specificParams.StartingDate,
					SelectedEquipmentId = (parametersBase as FarmLaborReportIterationParameters).SelectedEquipmentId,
					HarvestYearId = (parametersBase as FarmLaborReportIterationParameters).HarvestYearId,
					PageBreak = (int)specificParams.PageBreak
				};

				this.IterationParametersDic.Remove(FarmLaborReportActionPlotIterationRequest.StaticName);
				this.IterationParametersDic.Add(FarmLaborReportActionPlotIterationRequest.StaticName, actionPlotParams);
			}
		}

		/// <summary>
		/// Must run before InitIterationParametersDic and FilterReportIdsFromSettings, because both
		/// cast SpecificParameters to FarmLaborReportDocumentParameters.
		/// </summary>
		public override void InitParameters(DocumentParametersBase documentParameters)
		{
			base.InitParameters(documentParameters);

			// The settings are looked up by document id and by the context level in the incoming
			// parameters, so different levels can return different saved values.
			var farmLaborReportPrintingSettingsResult = new PrintingSettingsService.PrintingSettingsService().LoadFarmLaborReportPrintingSettings(CurrentDocumentId, documentParameters.PrintingSettingContextLevel);

			DateTime? startingDate = null;
			DateTime? endingDate = null;
			// These defaults apply when no saved settings exist: period kind 1, page break 0, no
			// dates, and plots hidden.
			Int16 periodKindId = 1;
			short pageBreak = 0;
			bool displayPlots = false;

			// The null-conditional covers both a null result and a result without a Value; in
			// either case the defaults above are kept rather than mixed with partial data.
			if (farmLaborReportPrintingSettingsResult?.Value != null)
			{
				pageBreak = farmLaborReportPrintingSettingsResult.Value.PageBreak;
				periodKindId = Convert.ToInt16(farmLaborReportPrintingSettingsResult.Value.PeriodKindId);
				startingDate = farmLaborReportPrintingSettingsResult.Value.StartingDate;
				endingDate = farmLaborReportPrintingSettingsResult.Value.EndingDate;
				displayPlots = farmLaborReportPrintingSettingsResult.Value.DisplayPlots;
			}

			this.SpecificParameters = new FarmLaborReportDocumentParameters()
			{
				PageBreak = pageBreak,
				PeriodKindId = periodKindId,
				StartingDate = startingDate,
				EndingDate = endingDate,
				DisplayPlots = displayPlots
			};
		}

		/// <summary>
		/// Keeps a report only when its four flags match one of four allowed combinations;
		/// groupingConceptId does not affect the outcome.
		/// </summary>
		public override List<Guid> FilterReportIdsFromSettings(List<Guid> allReportIds, Guid groupingConceptId)
		{
			var reportIdsFiltered = new List<Guid>();

			// Both of these flags come from the document settings, so they are the same for every
			// report in the loop.
			bool isMultiForceExclusive = DocumentParameters.IsMultiFormLandscapeForced == 1;
			bool isActionExclusive = ((FarmLaborReportDocumentParameters)SpecificParameters).PageBreak == 2;

			foreach (Guid reportId in allReportIds)
			{
				// These two flags are computed per report: whether it contains the named field,
				// and whether it contains the farm iteration.
				bool isMultiForceRequested = ReportContainsField(
						reportId, "NE_PAS_TRADUIRE_MULTI_FORME_PAYSAGE_FORC");

				bool isFarmRequested = ReportContainsIteration(
						reportId, FarmIterationRequest.StaticName);

				// With action exclusive A, farm requested F, multi-form exclusive E and multi-form
				// requested R, a report is kept only when all four are false, only A and F are
				// true, only E and R are true, or all four are true. For example, with page break
				// 2 and no forced multi-form, a report that contains the farm iteration is kept,
				// but one without it is skipped.
				if ((isActionExclusive || isFarmRequested || isMultiForceExclusive || isMultiForceRequested)
					&& !(isActionExclusive && isFarmRequested && !isMultiForceExclusive && !isMultiForceRequested)
					&& !(!isActionExclusive && !isFarmRequested && isMultiForceExclusive && isMultiForceRequested)
					&& !(isActionExclusive && isFarmRequested && isMultiForceExclusive && isMultiForceRequested))
				{
					continue;
				}

				// The original order of allReportIds is preserved in the filtered list.
				reportIdsFiltered.Add(reportId);
			}

			return reportIdsFiltered;
		}
	}
}
