/*
 * Sets up the consumption report. InitParameters builds its specific parameters from the context
 * printing settings saved for the document and from the user economic settings, and falls back to
 * fixed defaults where neither has a value. InitIterationParametersDic then turns those parameters
 * into an action status mask, a period kind and a date range, and writes them into four
 * supply-related iteration entries. InitParameters must run first, because
 * InitIterationParametersDic casts SpecificParameters to ConsumptionReportDocumentParameters and
 * that cast throws on any other type. Entries the parent has not registered are created here
 * instead of updated.
 */
using System;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Common.Action;
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Printing;
using PV.Engine.Entities.Printing.IterationParameters;
using IterationParametersBase = Lanlavik.PV.Engine.Printing.IterationParameters.IterationParametersBase;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection
{
    /// <summary>
    /// Classe du edetail des actions
    /// </summary>
    public class ConsumptionReportReportingRequest : PlotSelectionWithActionReportingRequest
    {
        #region Méthodes

        /// <summary>
        /// Initialise les paramètres des iterations
        /// </summary>
        public override void InitIterationParametersDic()
        {
            // The direct parent registers the support-supply, supply-plot-action and
            // supply-plot-action-farm entries, so those three take the update branch below. If
            // this call came after the branches instead, the later parent call would hit
            // Dictionary.Add on keys that already exist.
            base.InitIterationParametersDic();

            // Flag mask built from the two switches. Only the value 1 turns a switch on: planned=1
            // adds EnCours and realized=1 adds Valide. With the defaults from InitParameters
            // (planned 0, realized 1) the mask is Valide only. With both set to 1 it is EnCours |
            // Valide, and with both 0 it stays 0 with no status flag.
            ActionStatuses status = 0;
            var specificParams = (ConsumptionReportDocumentParameters)SpecificParameters;
            if (specificParams.IsPlannedAction == 1)
            {
                status = status | ActionStatuses.EnCours;
            }
            if (specificParams.IsRealizedAction == 1)
            {
                status = status | ActionStatuses.Valide;
            }

            //Attention on ne crée pas une nouvelle instance mais on modifie l instace existante car c une requete commune
            IterationParametersBase suppParam;
            // Of the four entries, only the support-supply entry also receives the current
            // selection as SelectedIds. Each entry is cast back to its concrete type to reach
            // these properties, so a differently typed object under this key would throw.
            if (IterationParametersDic.TryGetValue(PlotActionSupportSupplyIterationRequest.StaticName, out suppParam))
            {
                ((PlotActionSupportSupplyIterationParameters)suppParam).SelectedIds = CurrentSelectedIds;
                ((PlotActionSupportSupplyIterationParameters)suppParam).ActionStatus = status;
                ((PlotActionSupportSupplyIterationParameters)suppParam).PeriodKindId = specificParams.PeriodKindId;
                ((PlotActionSupportSupplyIterationParameters)suppParam).StartingDate = specificParams.StartingDate;
                ((PlotActionSupportSupplyIterationParameters)suppParam).EndingDate = specificParams.EndingDate;
            }
            else
            {
                IterationParametersDic.Add(PlotActionSupportSupplyIterationRequest.StaticName,
                    new PlotActionSupportSupplyIterationParameters() {
                        SelectedIds = CurrentSelectedIds, 
                        ActionStatus = status,
                        PeriodKindId = specificParams.PeriodKindId,
                        StartingDate = specificParams.StartingDate,
                        EndingDate = specificParams.EndingDate 
                    });
            }

            //Attention on ne crée pas une nouvelle instance mais on modifie l instace existante car c une requete commune
            IterationParametersBase suppPlotActionParam;
            // The supply-plot-action entry gets the same status and period filter. The
            // SelectedPlotIds and harvest year the parent set on it are left as they are.
            if (IterationParametersDic.TryGetValue(SupplyPlotActionIterationRequest.StaticName, out suppPlotActionParam))
            {
                ((SupplyPlotActionIterationParameters)suppPlotActionParam).ActionStatus = status;
                ((SupplyPlotActionIterationParameters)suppPlotActionParam).PeriodKindId = specificParams.PeriodKindId;
                ((SupplyPlotActionIterationParameters)suppPlotActionParam).StartingDate = specificParams.StartingDate;
                ((SupplyPlotActionIterationParameters)suppPlotActionParam).EndingDate = specificParams.EndingDate;
            }
            else
            {
                IterationParametersDic.Add(SupplyPlotActionIterationRequest.StaticName,
                    new SupplyPlotActionIterationParameters()
                    {
                        ActionStatus = status,
                        PeriodKindId = specificParams.PeriodKindId,
                        StartingDate = specificParams.StartingDate,
                        EndingDate = specificParams.EndingDate
                    });
            }

            //Attention on ne crée pas une nouvelle instance mais on modifie l instace existante car c une requete commune
            IterationParametersBase suppPlotActionFarmParam;
            // The farm-level variant gets the same status and period filter and keeps the parent's
            // plot selection and harvest year.
            if (IterationParametersDic.TryGetValue(SupplyPlotActionFarmIterationRequest.StaticName, out suppPlotActionFarmParam))
            {
                ((SupplyPlotActionFarmIterationParameters)suppPlotActionFarmParam).ActionStatus = status;
                ((SupplyPlotActionFarmIterationParameters)suppPlotActionFarmParam).PeriodKindId = specificParams.PeriodKindId;
                ((SupplyPlotActionFarmIterationParameters)suppPlotActionFarmParam).StartingDate = specificParams.StartingDate;
                ((SupplyPlotActionFarmIterationParameters)suppPlotActionFarmParam).EndingDate = specificParams.EndingDate;
            }
            else
            {
                IterationParametersDic.Add(SupplyPlotActionFarmIterationRequest.StaticName,
                    new SupplyPlotActionFarmIterationParameters()
                    {
                        ActionStatus = status,
                        PeriodKindId = specificParams.PeriodKindId,
                        StartingDate = specificParams.StartingDate,
                        EndingDate = specificParams.EndingDate
                    });
            }
            
            //Attention on ne crée pas une nouvelle instance mais on modifie l instace existante car c une requete commune
            IterationParametersBase inOutMovementsSupplyParam;
            // Unlike the three keys above, this key is not registered by
            // PlotSelectionWithActionReportingRequest, so it exists here only if an earlier step
            // added it. Both branches also copy the harvest year from the default filter settings,
            // which none of the other three entries receive here.
            if (IterationParametersDic.TryGetValue(InOutMovementsSupplyIterationRequest.StaticName, out inOutMovementsSupplyParam))
            {
                ((InOutMovementsSupplyIterationParameters)inOutMovementsSupplyParam).ActionStatus = status;
                ((InOutMovementsSupplyIterationParameters)inOutMovementsSupplyParam).PeriodKindId = specificParams.PeriodKindId;
                ((InOutMovementsSupplyIterationParameters)inOutMovementsSupplyParam).StartingDate = specificParams.StartingDate;
                ((InOutMovementsSupplyIterationParameters)inOutMovementsSupplyParam).EndingDate = specificParams.EndingDate;
                ((InOutMovementsSupplyIterationParameters)inOutMovementsSupplyParam).HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId;
            }
            else
            {
                IterationParametersDic.Add(InOutMovementsSupplyIterationRequest.StaticName,
                    new InOutMovementsSupplyIterationParameters()
                    {
                        ActionStatus = status,
                        PeriodKindId = specificParams.PeriodKindId,
                        StartingDate = specificParams.StartingDate,
                        EndingDate = specificParams.EndingDate,
                        HarvestYearId =  DocumentParameters.DefaultFilterSettings.HarvestYearId,
                    });
            }

        }
        
        /// <summary>
        /// Initialise les paramètres du reporting
        /// </summary>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            // The parent runs first. Its SpecificParameters object is then replaced as a whole
            // below, so the value the parent assigned there is discarded.
            base.InitParameters(documentParameters);
            // Defaults used when no context settings are saved: period kind 2, open-ended start
            // and end dates, realized actions only, and cost displayed.
            int periodKindId = 2;
            DateTime? startDate = null;
            DateTime? endDate = null;
            short plannedAction = 0;
            short realizedAction = 1;
            short displayCost = 1;
            // Loads the settings saved for this document at the requested context level. The ?.
            // test below treats a null result and a null Value the same way, as nothing saved.
            BusinessResult<ConsumptionReportPrintingSettings> contextSettingsResult = new PrintingSettingsService.PrintingSettingsService().LoadConsumptionReportPrintingSettings(CurrentDocumentId, documentParameters.PrintingSettingContextLevel);
            // The out BusinessResult is not examined. Only a null settings object makes the supply
            // cost kind keep its default of 1.
            var userPrintingSettings = (PrintingEconomicUserSettings)new PrintingEconomicUserSettingsDalService().LoadSettings(PVContextLevel.Current, out BusinessResult result);
            
            int supplyCostKindId = 1;
            // A saved settings object overrides all six fields together, so it cannot leave one of
            // them at its default.
            if (contextSettingsResult?.Value != null)
            {
                periodKindId = contextSettingsResult.Value.PeriodKindId;
                startDate = contextSettingsResult.Value.StartingDate;
                endDate = contextSettingsResult.Value.EndingDate;
                plannedAction = contextSettingsResult.Value.IsPlannedAction;
                realizedAction = contextSettingsResult.Value.IsRealizedAction;
                displayCost = contextSettingsResult.Value.DisplayCost;               
            }
            if (userPrintingSettings != null)
            {
                supplyCostKindId = userPrintingSettings.SupplyCostKindId;
            }
            // InitIterationParametersDic later casts and reads this object. Its SupplyCostKindId
            // also reaches the support-supply entry, because the parent checks for this type.
            this.SpecificParameters = new ConsumptionReportDocumentParameters()
            {
                PeriodKindId = periodKindId,
                StartingDate = startDate,
                EndingDate = endDate,
                IsPlannedAction = plannedAction,
                IsRealizedAction = realizedAction,
                SupplyCostKindId = supplyCostKindId,
                DisplayCost = displayCost,
            };

            
        }

        #endregion Méthodes
    }
}
