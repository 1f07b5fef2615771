/*
 * Configures the external technical itinerary report. InitParameters turns the stored itinerary
 * settings into an ExternalTechnicalItineraryDocumentParameters holding a period, date bounds, a
 * list of action status ids and cost options. InitIterationParametersDic then copies the period
 * and statuses into seven iteration entries, updating each one the base setup created and adding
 * the rest. Supply entries take statuses as a combined ActionStatuses value from
 * ConvertIntListToActionStatuses, while the others take the id list itself.
 * InitMainIterationConcept clears the data-context iteration name after the base setup.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FieldSelection
{
    public class ExternalTechnicalItineraryReportingRequest : PlotSelectionWithActionReportingRequest
    {
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();

            IterationParametersBase iparam;

            // Both casts read the object InitParameters stored. It must be an
            // ExternalTechnicalItineraryDocumentParameters that is also a
            // PlotSelectionWithActionDocumentParameters, or the cast throws.
            ExternalTechnicalItineraryDocumentParameters ettracSpeParam = (ExternalTechnicalItineraryDocumentParameters)SpecificParameters;
            PlotSelectionWithActionDocumentParameters plotSelectionWithActionParameters = (PlotSelectionWithActionDocumentParameters)SpecificParameters;

            // Only the plot-action entry receives the undersown-action flag; the other six entries
            // get period and status values alone.
            if (IterationParametersDic.TryGetValue(PlotActionIterationRequest.StaticName, out iparam))
            {
                ((PlotActionIterationParameters)iparam).ActionStatusIds = ettracSpeParam.ActionStatusIds;
                ((PlotActionIterationParameters)iparam).PeriodKindId = ettracSpeParam.PeriodKindId;
                ((PlotActionIterationParameters)iparam).StartingDate = ettracSpeParam.StartingDate;
                ((PlotActionIterationParameters)iparam).EndingDate = ettracSpeParam.EndingDate;
                ((PlotActionIterationParameters)iparam).IsUndersownActionIncluded = plotSelectionWithActionParameters.IsUndersownActionIncluded;
            }
            else
            {
                // The new entry gets the same five values as the update branch. Add cannot meet a
                // duplicate key here because TryGetValue just found none.
                IterationParametersDic.Add(PlotActionIterationRequest.StaticName, new PlotActionIterationParameters
                {
                    ActionStatusIds = ettracSpeParam.ActionStatusIds,
                    PeriodKindId = ettracSpeParam.PeriodKindId,
                    StartingDate = ettracSpeParam.StartingDate,
                    EndingDate = ettracSpeParam.EndingDate,
                    IsUndersownActionIncluded = plotSelectionWithActionParameters.IsUndersownActionIncluded
                });
            }
            IterationParametersBase iparamB;

            IterationParametersBase iparamC;

            IterationParametersBase iparamD;

            IterationParametersBase iparamE;
            // The action entry has no period kind, and its date bounds are kept only when
            // PeriodKindId is 1. With period kind 2 and dates set, this entry gets null dates
            // while the other entries keep them.
            if (IterationParametersDic.TryGetValue(ActionIterationRequest.StaticName, out iparam))
            {
                ((ActionIterationParameters)iparam).ActionStatusIds = ettracSpeParam.ActionStatusIds;
                ((ActionIterationParameters)iparam).StartingDate = ettracSpeParam.PeriodKindId.Equals(1) ? ettracSpeParam.StartingDate : null;
                ((ActionIterationParameters)iparam).EndingDate = ettracSpeParam.PeriodKindId.Equals(1) ? ettracSpeParam.EndingDate : null;
            }
            else
            {
                IterationParametersDic.Add(ActionIterationRequest.StaticName, new ActionIterationParameters
                {
                    ActionStatusIds = ettracSpeParam.ActionStatusIds,
                    StartingDate = ettracSpeParam.PeriodKindId.Equals(1) ? ettracSpeParam.StartingDate : null,
                    EndingDate = ettracSpeParam.PeriodKindId.Equals(1) ? ettracSpeParam.EndingDate : null
                });
            }
            // Every entry that takes ActionStatusIds is given the same List instance. A later
            // change to the list through one entry is therefore seen by all of them and by
            // SpecificParameters.
            if (IterationParametersDic.TryGetValue(PlotActionMainSecondaryUndersownIterationRequest.StaticName, out iparam))
            {
                ((PlotActionMainSecondaryUndersownIterationParameters)iparam).ActionStatusIds = ettracSpeParam.ActionStatusIds;
                ((PlotActionMainSecondaryUndersownIterationParameters)iparam).PeriodKindId = ettracSpeParam.PeriodKindId;
                ((PlotActionMainSecondaryUndersownIterationParameters)iparam).StartingDate = ettracSpeParam.StartingDate;
                ((PlotActionMainSecondaryUndersownIterationParameters)iparam).EndingDate = ettracSpeParam.EndingDate;
            }
            else
            {
                IterationParametersDic.Add(PlotActionMainSecondaryUndersownIterationRequest.StaticName, new PlotActionMainSecondaryUndersownIterationParameters
                {
                    ActionStatusIds = ettracSpeParam.ActionStatusIds,
                    PeriodKindId = ettracSpeParam.PeriodKindId,
                    StartingDate = ettracSpeParam.StartingDate,
                    EndingDate = ettracSpeParam.EndingDate
                });
            }
            // Supply entries hold a single ActionStatuses value rather than a list; the conversion
            // maps a list of Plan and Performed ids to Plan | Performed.
            if (IterationParametersDic.TryGetValue(SupplyPlotActionIterationRequest.StaticName, out iparamB))
            {
                ((SupplyPlotActionIterationParameters)iparamB).ActionStatus = ConvertIntListToActionStatuses(ettracSpeParam.ActionStatusIds);
                ((SupplyPlotActionIterationParameters)iparamB).PeriodKindId = ettracSpeParam.PeriodKindId;
                ((SupplyPlotActionIterationParameters)iparamB).StartingDate = ettracSpeParam.StartingDate;
                ((SupplyPlotActionIterationParameters)iparamB).EndingDate = ettracSpeParam.EndingDate;
            }
            else
            {
                IterationParametersDic.Add(
                    SupplyPlotActionIterationRequest.StaticName,
                    new SupplyPlotActionIterationParameters
                    {
                        ActionStatus = ConvertIntListToActionStatuses(ettracSpeParam.ActionStatusIds),
                        PeriodKindId = ettracSpeParam.PeriodKindId,
                        StartingDate = ettracSpeParam.StartingDate,
                        EndingDate = ettracSpeParam.EndingDate
                    });
            }

            // Harvest and harvest-plot entries follow the same update-or-add pattern with the four
            // period and status values.
            if (IterationParametersDic.TryGetValue(HarvestIterationRequest.StaticName, out iparamC))
            {
                ((HarvestIterationParameters)iparamC).ActionStatusIds = ettracSpeParam.ActionStatusIds;
                ((HarvestIterationParameters)iparamC).PeriodKindId = ettracSpeParam.PeriodKindId;
                ((HarvestIterationParameters)iparamC).StartingDate = ettracSpeParam.StartingDate;
                ((HarvestIterationParameters)iparamC).EndingDate = ettracSpeParam.EndingDate;
            }
            else
            {
                IterationParametersDic.Add(
                    HarvestIterationRequest.StaticName,
                    new HarvestIterationParameters
                    {
                        ActionStatusIds = ettracSpeParam.ActionStatusIds,
                        PeriodKindId = ettracSpeParam.PeriodKindId,
                        StartingDate = ettracSpeParam.StartingDate,
                        EndingDate = ettracSpeParam.EndingDate
                    });
            }
            if (IterationParametersDic.TryGetValue(HarvestPlotsIterationRequest.StaticName, out iparamD))
            {
                ((HarvestPlotsIterationParameters)iparamD).ActionStatusIds = ettracSpeParam.ActionStatusIds;
                ((HarvestPlotsIterationParameters)iparamD).PeriodKindId = ettracSpeParam.PeriodKindId;
                ((HarvestPlotsIterationParameters)iparamD).StartingDate = ettracSpeParam.StartingDate;
                ((HarvestPlotsIterationParameters)iparamD).EndingDate = ettracSpeParam.EndingDate;
            }
            else
            {
                IterationParametersDic.Add(
                    HarvestPlotsIterationRequest.StaticName,
                    new HarvestPlotsIterationParameters
                    {
                        ActionStatusIds = ettracSpeParam.ActionStatusIds,
                        PeriodKindId = ettracSpeParam.PeriodKindId,
                        StartingDate = ettracSpeParam.StartingDate,
                        EndingDate = ettracSpeParam.EndingDate
                    });

            }
            // The farm-level supply entry mirrors the plot-level supply entry above.
            if (IterationParametersDic.TryGetValue(SupplyPlotActionFarmIterationRequest.StaticName, out iparamE))
            {
                ((SupplyPlotActionFarmIterationParameters)iparamE).ActionStatus = ConvertIntListToActionStatuses(ettracSpeParam.ActionStatusIds);
                ((SupplyPlotActionFarmIterationParameters)iparamE).PeriodKindId = ettracSpeParam.PeriodKindId;
                ((SupplyPlotActionFarmIterationParameters)iparamE).StartingDate = ettracSpeParam.StartingDate;
                ((SupplyPlotActionFarmIterationParameters)iparamE).EndingDate = ettracSpeParam.EndingDate;
            }
            else
            {
                IterationParametersDic.Add(
                    SupplyPlotActionFarmIterationRequest.StaticName,
                    new SupplyPlotActionFarmIterationParameters
                    {
                        ActionStatus = ConvertIntListToActionStatuses(ettracSpeParam.ActionStatusIds),
                        PeriodKindId = ettracSpeParam.PeriodKindId,
                        StartingDate = ettracSpeParam.StartingDate,
                        EndingDate = ettracSpeParam.EndingDate
                    });

            }
        }

        /// <summary>
        /// Folds a list of status ids into a combined ActionStatuses value, checking only for the
        /// integer values of Plan and Performed. Any other id is ignored, so [Plan] gives Plan and
        /// an id matching neither gives None.
        /// </summary>
        private static ActionStatuses ConvertIntListToActionStatuses(List<int> actionStatusIds)
        {
            // Lists rejected by the IsNullOrEmpty check yield None without inspecting any ids.
            if (!actionStatusIds.IsNullOrEmpty())
            {
                ActionStatuses actionStatuses = ActionStatuses.None;

                // Membership is tested by the enum's integer value, while InitParameters builds
                // ids by parsing the StringValueOf text. The two must give the same number for a
                // status to carry across.
                if (actionStatusIds.Contains((int)ActionStatuses.Plan))
                {
                    actionStatuses |= ActionStatuses.Plan;
                }

                if (actionStatusIds.Contains((int)ActionStatuses.Performed))
                {
                    actionStatuses |= ActionStatuses.Performed;
                }

                return actionStatuses;
            }
            else
            {
                return ActionStatuses.None;
            }
        }

        /// <summary>
        /// Replaces SpecificParameters after the base initialisation with values taken from the
        /// stored external itinerary settings for this document and context level.
        /// </summary>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);

            var settings = new PrintingSettingsService.PrintingSettingsService().LoadExternalTechnicalItineraryPrintingSettings(this.CurrentDocumentId, documentParameters.PrintingSettingContextLevel);

            // Defaults when no settings Value exists: period kind 2, no date bounds, neither
            // planned nor realized actions (so an empty status list), cost hidden and supply cost
            // kind 1.
            var periodKindId = 2;
            DateTime? startingDate = null;
            DateTime? endingDate = null;
            var actionStatusIds = new List<int>();
            var isPlannedAction = false;
            var isRealizedAction = false;
            bool displayCost = false;
            int supplyCostKindId = 1;

            if (settings?.Value != null)
            {
                periodKindId = settings.Value.PeriodKindId;
                startingDate = settings.Value.StartingDate;
                endingDate = settings.Value.EndingDate;
                isPlannedAction = settings.Value.IsPlannedAction;
                isRealizedAction = settings.Value.IsRealizedAction;
                displayCost = settings.Value.IsCostDisplayed;
                // The supply cost kind comes from the economic user settings nested in the
                // itinerary settings, and stays 1 when that object is null.
                if (settings.Value.PrintingEconomicUserSettings != null)
                {
                    supplyCostKindId = settings.Value.PrintingEconomicUserSettings.SupplyCostKindId;
                }
            }

            // Status ids are the invariant-culture integer parse of each status's StringValueOf
            // text, added Plan first and then Performed.
            if (isPlannedAction) { actionStatusIds.Add(Convert.ToInt32(((ActionStatuses.Plan).StringValueOf()), CultureInfo.InvariantCulture)); }
            if (isRealizedAction) { actionStatusIds.Add(Convert.ToInt32(((ActionStatuses.Performed).StringValueOf()), CultureInfo.InvariantCulture)); }

            // IsCostDisplayed keeps the bool from settings, unlike the short DisplayCost flag used
            // by the actions-by-plot request.
            this.SpecificParameters = new ExternalTechnicalItineraryDocumentParameters
            {
                PeriodKindId = periodKindId,
                StartingDate = startingDate,
                EndingDate = endingDate,
                ActionStatusIds = actionStatusIds,
                IsCostDisplayed = displayCost,
                SupplyCostKindId = supplyCostKindId

            };
        }

        /// <summary>
        /// Runs the base main-iteration setup, then sets DataContextIterationName to null,
        /// discarding any value the base call assigned.
        /// </summary>
        public override void InitMainIterationConcept(Lanlavik.Reporting.Data.ReportDescription.Iteration iteration)
        {
            base.InitMainIterationConcept(iteration);
            this.DataContextIterationName = null;
        }
    }
}
