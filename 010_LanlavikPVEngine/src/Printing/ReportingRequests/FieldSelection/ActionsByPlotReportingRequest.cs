/*
 * Prepares the actions-by-plot report in three steps. InitParameters merges stored
 * technical-itinerary and economic user settings over hard-coded defaults into an
 * EconomicTechnicalItineraryDocumentParameters. InitIterationParametersDic pushes those values
 * into the plot-action and support-supply iteration entries. FilterReportIdsFromSettings keeps
 * only report layouts matching the cost-display and forced-landscape choices. Both later methods
 * cast SpecificParameters, so InitParameters must have set it first.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection;
using System;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FieldSelection
{
    public class ActionsByPlotReportingRequest : PlotSelectionWithActionReportingRequest
    {
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);
            // Defaults used when no itinerary settings exist: period kind 2, no date bounds,
            // realized actions only, cost hidden, supply amounts, supply cost kind 1 and an
            // undefined decimal format.
            var periodKindId = 2;
            DateTime? startingDate = null;
            DateTime? endingDate = null;
            var isPlannedAction = (short)0;
            var isRealizedAction = (short)1;
            List<int> actionStatusIds = new List<int>();
            var displayCost = (short)0;
            var amountKindId = (int)AmountKinds.SupplyAmout;
            var supplyCostKindId = 1;
            var decimalFormatId = DecimalFormatEconomicPrinting.Undefined;

            var economicTechnicalItineraryPrintingSettings = new PrintingSettingsService.PrintingSettingsService().LoadEconomicTechnicalItineraryPrintingSettings(this.CurrentDocumentId, documentParameters.PrintingSettingContextLevel);
            // The as cast leaves economicUserSettings null if the loader returns another type, in
            // which case supply cost kind 1 is kept; the out value is discarded.
            var economicUserSettings = new PrintingEconomicUserSettingsDalService().LoadSettings(documentParameters.PrintingSettingContextLevel, out _) as PrintingEconomicUserSettings;
            if (economicTechnicalItineraryPrintingSettings?.Value != null)
            {
                periodKindId = economicTechnicalItineraryPrintingSettings.Value.PeriodKindId;
                startingDate = economicTechnicalItineraryPrintingSettings.Value.StartingDate;
                endingDate = economicTechnicalItineraryPrintingSettings.Value.EndingDate;
                isPlannedAction = economicTechnicalItineraryPrintingSettings.Value.IsPlannedAction;
                isRealizedAction = economicTechnicalItineraryPrintingSettings.Value.IsRealizedAction;
                displayCost = economicTechnicalItineraryPrintingSettings.Value.DisplayCost;
                amountKindId = economicTechnicalItineraryPrintingSettings.Value.AmountKindId;
                decimalFormatId = economicTechnicalItineraryPrintingSettings.Value.DecimalFormatId;
            }
            // The economic user settings apply independently of the itinerary settings and
            // override only the supply cost kind.
            if (economicUserSettings != null)
            {
                supplyCostKindId = economicUserSettings.SupplyCostKindId;
            }
            // Status ids come from parsing each status's StringValueOf text as an
            // invariant-culture integer. With both flags at 1 the list is Plan then Performed;
            // with both at 0 it stays empty.
            if (isPlannedAction == 1) { actionStatusIds.Add(Convert.ToInt32(((ActionStatuses.Plan).StringValueOf()), CultureInfo.InvariantCulture)); }
            if (isRealizedAction == 1) { actionStatusIds.Add(Convert.ToInt32(((ActionStatuses.Performed).StringValueOf()), CultureInfo.InvariantCulture)); }



            // The status list built above is stored by reference and later handed as is to the
            // plot-action iteration parameters.
            this.SpecificParameters = new EconomicTechnicalItineraryDocumentParameters()
            {
                PeriodKindId = periodKindId,
                StartingDate = startingDate,
                EndingDate = endingDate,
                ActionStatusIds = actionStatusIds,
                DisplayCost = displayCost,
                AmountKindId = amountKindId,
                SupplyCostKindId = supplyCostKindId,
                DecimalFormatId = decimalFormatId
            };

        }

        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();
            IterationParametersBase iparam;

            IterationParametersBase iparamSettings;

            // Both hard casts target the same SpecificParameters object. It must therefore be an
            // EconomicTechnicalItineraryDocumentParameters that is also a
            // PlotSelectionWithActionDocumentParameters, otherwise an InvalidCastException is
            // thrown.
            EconomicTechnicalItineraryDocumentParameters economicETParams = (EconomicTechnicalItineraryDocumentParameters)this.SpecificParameters;
            PlotSelectionWithActionDocumentParameters plotSelectionWithActionDocumentParameters = (PlotSelectionWithActionDocumentParameters)this.SpecificParameters;

            // Updates the plot-action entry in place when the base setup created one; otherwise
            // adds a new entry with the same eight values.
            if (IterationParametersDic.TryGetValue(PlotActionIterationRequest.StaticName, out iparam))
            {
                ((PlotActionIterationParameters)iparam).ActionStatusIds = economicETParams.ActionStatusIds;
                ((PlotActionIterationParameters)iparam).PeriodKindId = economicETParams.PeriodKindId;
                ((PlotActionIterationParameters)iparam).StartingDate = economicETParams.StartingDate;
                ((PlotActionIterationParameters)iparam).EndingDate = economicETParams.EndingDate;
                ((PlotActionIterationParameters)iparam).DisplayCost = economicETParams.DisplayCost;
                ((PlotActionIterationParameters)iparam).AmountKindId = economicETParams.AmountKindId;
                ((PlotActionIterationParameters)iparam).SupplyCostKindId = economicETParams.SupplyCostKindId;
                ((PlotActionIterationParameters)iparam).IsUndersownActionIncluded = plotSelectionWithActionDocumentParameters.IsUndersownActionIncluded;
            }
            else
            {
                IterationParametersDic.Add(PlotActionIterationRequest.StaticName, new PlotActionIterationParameters
                {
                    ActionStatusIds = economicETParams.ActionStatusIds,
                    PeriodKindId = economicETParams.PeriodKindId,
                    StartingDate = economicETParams.StartingDate,
                    EndingDate = economicETParams.EndingDate,
                    DisplayCost = economicETParams.DisplayCost,
                    AmountKindId = economicETParams.AmountKindId,
                    SupplyCostKindId = economicETParams.SupplyCostKindId,
                    IsUndersownActionIncluded = plotSelectionWithActionDocumentParameters.IsUndersownActionIncluded
                });
            }
            // The support-supply entry receives only the supply cost kind and is not created here
            // when missing.
            if (IterationParametersDic.TryGetValue(PlotActionSupportSupplyIterationRequest.StaticName, out iparamSettings))
            {
                ((PlotActionSupportSupplyIterationParameters)iparamSettings).SupplyCostKindId = economicETParams.SupplyCostKindId;
            }
        }

        /// <summary>
        /// Keeps report ids, in their input order, by matching two document settings against two
        /// marker fields looked up in each report.
        /// </summary>
        public override List<Guid> FilterReportIdsFromSettings(List<Guid> allReportIds, Guid groupingConceptId)
        {
            List<Guid> validReportIds = new List<Guid>();
            bool displayCost = ((EconomicTechnicalItineraryDocumentParameters)this.SpecificParameters).DisplayCost == 1;
            bool isMultiFormLandscapeForced = this.DocumentParameters.IsMultiFormLandscapeForced == 1;

            foreach (var reportId in allReportIds)
            {
                bool containsIFMEconomicFlag = ReportContainsField(reportId, "NE_PAS_TRADUIRE_IFM_ECONOMIQUE");
                bool containsMultiformLandscapeForcedFlag = ReportContainsField(reportId, "NE_PAS_TRADUIRE_MULTI_FORME_PAYSAGE_FORC");

                // With cost hidden, only reports lacking the economic marker pass; with cost
                // shown, only reports carrying it pass. Each report therefore fits exactly one of
                // the two modes.
                if (!displayCost && !containsIFMEconomicFlag)
                {
                    validReportIds.Add(reportId); //Affichage normal
                }
                else if (displayCost && containsIFMEconomicFlag)
                {
                    // The landscape marker must be present exactly when forced multi-form
                    // landscape is on. For example, with cost shown and forcing off, only economic
                    // reports without the landscape marker are kept.
                    if ((isMultiFormLandscapeForced && containsMultiformLandscapeForcedFlag) || (!isMultiFormLandscapeForced && !containsMultiformLandscapeForcedFlag))
                    {
                        validReportIds.Add(reportId); //Affichage avec charge
                    }
                }

            }
            return validReportIds;
        }
    }
}
