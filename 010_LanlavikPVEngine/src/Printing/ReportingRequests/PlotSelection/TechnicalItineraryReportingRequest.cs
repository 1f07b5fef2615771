/*
 * Prepares the technical itinerary report. InitParameters turns saved itinerary printing settings,
 * or defaults, into a TechnicalItineraryDocumentParameters holding a period kind, dates and the
 * action status ids to print. InitIterationParametersDic then copies those values into the plot
 * action, action and main/secondary/undersown iteration entries. It updates entries already
 * present and adds the plot action and undersown ones when missing. InitParameters must run first,
 * since the dictionary step casts SpecificParameters to the itinerary type.
 */
namespace Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Engine.Printing.IterationParameters;
    using Lanlavik.PV.Engine.Printing.IterationRequests;
    using Lanlavik.PV.Engine.Printing.PrintingSettingsService;

    public class TechnicalItineraryReportingRequest : PlotSelectionWithActionReportingRequest
    {
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();

            IterationParametersBase iterationParameters;

            // Both casts are of the same object, so SpecificParameters must be a
            // TechnicalItineraryDocumentParameters that is also a
            // PlotSelectionWithActionDocumentParameters. The second view supplies the undersown
            // flag.
            TechnicalItineraryDocumentParameters itineraryParameters = (TechnicalItineraryDocumentParameters)SpecificParameters;
            PlotSelectionWithActionDocumentParameters withActionParameters = (PlotSelectionWithActionDocumentParameters)SpecificParameters;

            // An existing plot action entry is updated in place with status, period, dates and the
            // undersown flag.
            if (IterationParametersDic.TryGetValue(PlotActionIterationRequest.StaticName, out iterationParameters))
            {
                PlotActionIterationParameters plotActionParameters = (PlotActionIterationParameters)iterationParameters;
                plotActionParameters.ActionStatusIds = itineraryParameters.ActionStatusIds;
                plotActionParameters.PeriodKindId = itineraryParameters.PeriodKindId;
                plotActionParameters.StartingDate = itineraryParameters.StartingDate;
                plotActionParameters.EndingDate = itineraryParameters.EndingDate;
                plotActionParameters.IsUndersownActionIncluded = withActionParameters.IsUndersownActionIncluded;
            }
            else
            {
                IterationParametersDic.Add(PlotActionIterationRequest.StaticName, CreatePlotActionIterationParameters(itineraryParameters, withActionParameters));
            }

            if (IterationParametersDic.TryGetValue(ActionIterationRequest.StaticName, out iterationParameters))
            {
                ActionIterationParameters actionParameters = (ActionIterationParameters)iterationParameters;

                //Les dates ne sont appliquées que pour le type de période 1
                if (itineraryParameters.PeriodKindId == 1)
                {
                    actionParameters.StartingDate = itineraryParameters.StartingDate;
                    actionParameters.EndingDate = itineraryParameters.EndingDate;
                }
                else
                {
                    // Any other period kind, such as the default 2 from InitParameters, clears the
                    // action entry's dates even when saved settings hold them.
                    actionParameters.StartingDate = null;
                    actionParameters.EndingDate = null;
                }
            }
            else
            {
                IterationParametersDic.Add(PlotActionIterationRequest.StaticName, CreatePlotActionIterationParameters(itineraryParameters, withActionParameters));
            }

            // The main/secondary/undersown entry gets statuses, period and dates but no undersown
            // flag; it is created when missing.
            if (IterationParametersDic.TryGetValue(PlotActionMainSecondaryUndersownIterationRequest.StaticName, out iterationParameters))
            {
                PlotActionMainSecondaryUndersownIterationParameters undersownParameters = (PlotActionMainSecondaryUndersownIterationParameters)iterationParameters;
                undersownParameters.ActionStatusIds = itineraryParameters.ActionStatusIds;
                undersownParameters.PeriodKindId = itineraryParameters.PeriodKindId;
                undersownParameters.StartingDate = itineraryParameters.StartingDate;
                undersownParameters.EndingDate = itineraryParameters.EndingDate;
            }
            else
            {
                IterationParametersDic.Add(PlotActionMainSecondaryUndersownIterationRequest.StaticName, new PlotActionMainSecondaryUndersownIterationParameters
                {
                    ActionStatusIds = itineraryParameters.ActionStatusIds,
                    PeriodKindId = itineraryParameters.PeriodKindId,
                    StartingDate = itineraryParameters.StartingDate,
                    EndingDate = itineraryParameters.EndingDate,
                });
            }
        }

        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            // Base setup runs first; SpecificParameters is replaced at the end, after the saved
            // settings or defaults are read.
            base.InitParameters(documentParameters);

            //Chargement des paramètres de type impression itinéraire technique si existants
            BusinessResult<TechnicalItineraryPrintingSettings> result = new PrintingSettingsService().LoadTechnicalItineraryPrintingSettings(CurrentDocumentId, documentParameters.PrintingSettingContextLevel);

            //Initialisation des paramètres
            int periodKindId = 2;
            DateTime? startingDate = null;
            DateTime? endingDate = null;
            // Defaults without saved settings: period kind 2, no dates, realized actions only.
            short isPlannedAction = 0;
            short isRealizedAction = 1;
            List<int> actionStatusIds = new List<int>();

            if (result?.Value != null)
            {
                periodKindId = result.Value.PeriodKindId;
                startingDate = result.Value.StartingDate;
                endingDate = result.Value.EndingDate;
                isPlannedAction = result.Value.IsPlannedAction;
                isRealizedAction = result.Value.IsRealizedAction;
            }

            // Only a flag equal to 1 adds its status. For example, planned 1 and realized 1 give
            // [planned, realized], and two zeros give an empty list.
            if (isPlannedAction == 1)
            {
                // Each status id is the integer parsed, with the invariant culture, from the
                // status's string value.
                actionStatusIds.Add(Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Planned), CultureInfo.InvariantCulture));
            }

            if (isRealizedAction == 1)
            {
                actionStatusIds.Add(Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Realized), CultureInfo.InvariantCulture));
            }

            // IsUndersownActionIncluded is not set here, so it keeps whatever the type initialises
            // it to.
            SpecificParameters = new TechnicalItineraryDocumentParameters
            {
                PeriodKindId = periodKindId,
                StartingDate = startingDate,
                EndingDate = endingDate,
                ActionStatusIds = actionStatusIds,
            };
        }

        /// <summary>
        /// Builds a plot action entry with the same five values the update path writes into an
        /// existing one.
        /// </summary>
        private static PlotActionIterationParameters CreatePlotActionIterationParameters(TechnicalItineraryDocumentParameters itineraryParameters, PlotSelectionWithActionDocumentParameters withActionParameters)
        {
            return new PlotActionIterationParameters
            {
                ActionStatusIds = itineraryParameters.ActionStatusIds,
                PeriodKindId = itineraryParameters.PeriodKindId,
                StartingDate = itineraryParameters.StartingDate,
                EndingDate = itineraryParameters.EndingDate,
                IsUndersownActionIncluded = withActionParameters.IsUndersownActionIncluded,
            };
        }
    }
}
