/*
 * Shared base for plot selection reports that include actions. InitParameters sets
 * SpecificParameters to PlotSelectionWithActionDocumentParameters with undersown actions excluded.
 * Subclasses call it and then replace that object with their own type, which must still cast to
 * PlotSelectionWithActionDocumentParameters here. InitIterationParametersDic, called after
 * InitParameters, adds 22 action, supply, active substance and cost entries keyed by iteration
 * request name. Most are filtered by the harvest year from the default filter settings and by the
 * current plot selection, and subclasses then adjust or replace some of them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PV.Engine.Entities.Printing.IterationParameters;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using IterationParametersBase = Lanlavik.PV.Engine.Printing.IterationParameters.IterationParametersBase;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection
{
    /// <summary>
    /// Classe du rapport basé sur un tri de la sélection avec facturation hors action
    /// </summary>

    public abstract class PlotSelectionWithActionReportingRequest : PlotSelectionReportingRequest
    {
        #region Méthodes

        /// <summary>
        /// Initialise les paramètres des iterations
        /// </summary>
        public override void InitIterationParametersDic()
        {
            // The grandparent's entries are registered first. Every key below goes through
            // Dictionary.Add, which throws if that key is already present, so the dictionary must
            // not contain any of these keys yet.
            base.InitIterationParametersDic();

          
          
            // The action entry is limited to validated actions. The string value of Valide is
            // parsed as an integer with the invariant culture, so Convert.ToInt32 throws if that
            // string is not numeric.
            IterationParametersDic.Add(PlotActionIterationRequest.StaticName,
                    new PlotActionIterationParameters()
                    {
                        ActionStatusIds =
                        new List<int> { Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Valide), CultureInfo.InvariantCulture) },
                        //Attention il faut aller chercher ce paramètre de la Spec car la request est commune à d'autres rapports pas forcemment basés sur ce type de requête
                        IsUndersownActionIncluded = ((PlotSelectionWithActionDocumentParameters)SpecificParameters).IsUndersownActionIncluded
                    });
                    

            // The supply entry is filtered by harvest year only, not by the selection.
            IterationParametersDic.Add(SupplyIterationRequest.StaticName,
                new SupplyIterationParameters() { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId });

            // Only the consumption report passes its SupplyCostKindId into the support-supply
            // entry; other reports get the same entry without it. Neither branch sets SelectedIds,
            // which subclasses add when they need the selection.
            if(SpecificParameters is ConsumptionReportDocumentParameters)
            {
                IterationParametersDic.Add(PlotActionSupportSupplyIterationRequest.StaticName,
                    new PlotActionSupportSupplyIterationParameters()
                    {
                        IsUndersownActionIncluded = ((PlotSelectionWithActionDocumentParameters)SpecificParameters).IsUndersownActionIncluded,
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                        SupplyCostKindId = ((ConsumptionReportDocumentParameters)SpecificParameters).SupplyCostKindId
                    });

            }
            else
            {
                IterationParametersDic.Add(PlotActionSupportSupplyIterationRequest.StaticName,
                    new PlotActionSupportSupplyIterationParameters()
                    {
                        IsUndersownActionIncluded = ((PlotSelectionWithActionDocumentParameters)SpecificParameters).IsUndersownActionIncluded,
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                    });

            }
        
        
            // The harvest variant carries only the undersown switch, with no harvest year.
            IterationParametersDic.Add(PlotActionSupportHarvestIterationRequest.StaticName,
                   new PlotActionSupportHarvestIterationParameters() { IsUndersownActionIncluded = ((PlotSelectionWithActionDocumentParameters)SpecificParameters).IsUndersownActionIncluded });

            IterationParametersDic.Add(PlotActionSupportSupplyCalculatedPropertiesIterationRequest.StaticName,
                new PlotActionSupportSupplyCalculatedPropertiesIterationParameters()
                {
                    HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                    IsUndersownActionIncluded = ((PlotSelectionWithActionDocumentParameters)SpecificParameters).IsUndersownActionIncluded
                });

            // Besides the harvest year and undersown switch, this entry carries the drench volume
            // unit conversion from the unique fields parameters.
            IterationParametersDic.Add(PlotActionCalculatedPropertiesIterationRequest.StaticName,
                new PlotActionCalculatedPropertiesIterationParameters()
                {
                    DrenchVolumeUnitConversion = DocumentParameters.UniqueFieldsParameters.DrenchVolumeUnitConversion,
                    HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                    IsUndersownActionIncluded = ((PlotSelectionWithActionDocumentParameters)SpecificParameters).IsUndersownActionIncluded
                });
            
            IterationParametersDic.Add(SupplyFertiPlotActionIterationRequest.StaticName,
                    new SupplyFertiPlotActionIterationParameters()
                    {
                        SelectedPlotIds = CurrentSelectedIds,
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                    });
            
            // IsGroupedByFarm is true only when IsGrouped is 1 and the grouping concept is
            // Exploitation. For example, IsGrouped 1 with any other concept gives false.
            IterationParametersDic.Add(SupplyPlotActionIterationRequest.StaticName,
                    new SupplyPlotActionIterationParameters()
                    {
                        SelectedPlotIds = CurrentSelectedIds,
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                        SelectedFarmNumber = DocumentParameters.UniqueFieldsParameters.SelectedFarmNumber,
                        IsGroupedByFarm = DocumentParameters.IsGrouped == 1 && DocumentParameters.GroupingConcept == ReportConceptKinds.Exploitation
                    });
            
            IterationParametersDic.Add(SupplyPlotActionFarmIterationRequest.StaticName,
                    new SupplyPlotActionFarmIterationParameters()
                    {
                        SelectedPlotIds = CurrentSelectedIds,
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId
                    });

            IterationParametersDic.Add(ActionIterationRequest.StaticName,
            new ActionIterationParameters() { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId, SelectedPlotIds = CurrentSelectedIds });

            IterationParametersDic.Add(ActionPlotIterationRequest.StaticName,
            new ActionPlotIterationParameters() { SelectedPlotIds = CurrentSelectedIds });

            // Uses the same validated-only status list as the action entry, applied to the active
            // substances of the selected plots.
            IterationParametersDic.Add(PlotActiveSubstancesIterationRequest.StaticName,
            new PlotActiveSubstancesIterationParameters()
            {
                ActionStatusIds =
                    new List<int> { Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Valide), CultureInfo.InvariantCulture) },
                SelectedPlotIds = CurrentSelectedIds
            });

            // The calculated-properties key reuses PlotActiveSubstancesIterationParameters with
            // only the selection set, so no status list is passed.
            IterationParametersDic.Add(PlotActiveSubstancesCalculatedPropertiesIterationRequest.StaticName,
            new PlotActiveSubstancesIterationParameters() { SelectedPlotIds = CurrentSelectedIds });

            IterationParametersDic.Add(BlockNumberActionIterationRequest.StaticName,
            new BlockNumberActionIterationParameters()
            {
                SelectedPlotIds = CurrentSelectedIds,
                HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId
            });

            // The plot, crop and variety cost entries each use their own comparison parameter type
            // but receive the same harvest year and selection.
            IterationParametersDic.Add(PlotOperationKindCostIterationRequest.StaticName,
            new PlotComparisonOperationKindCostIterationParameters()
            {
                HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                SelectedPlotIds = CurrentSelectedIds
            });

            IterationParametersDic.Add(CropOperationKindCostIterationRequest.StaticName,
            new CropComparisonOperationKindCostIterationParameters()
            {
                HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                SelectedPlotIds = CurrentSelectedIds
            });

            IterationParametersDic.Add(VarietyOperationKindCostIterationRequest.StaticName,
            new VarietyComparisonOperationKindCostIterationParameters()
            {
                HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                SelectedPlotIds = CurrentSelectedIds
            });

            IterationParametersDic.Add(OperationKindIterationRequest.StaticName,
            new OperationKindIterationParameters()
            {
                HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                SelectedPlotIds = CurrentSelectedIds
            });

            IterationParametersDic.Add(OperationDetailIterationRequest.StaticName,
            new OperationDetailIterationParameters()
            {
                HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                SelectedPlotIds = CurrentSelectedIds
            });

            // The total-supply entry has only the harvest year; its calculated-properties
            // counterpart below also carries the undersown switch.
            IterationParametersDic.Add(ActionTotalSupplyIterationRequest.StaticName,
            new ActionTotalSupplyIterationParameters()
            {
                HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
            });

            IterationParametersDic.Add(ActionTotalSupplyCalculatedPropertiesIterationRequest.StaticName,
            new ActionTotalSupplyCalculatedPropertiesIterationParameters()
            {
                HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                IsUndersownActionIncluded = ((PlotSelectionWithActionDocumentParameters)SpecificParameters).IsUndersownActionIncluded
            });

            // Registered with default parameters; nothing is taken from the document.
            IterationParametersDic.Add(PlotActionMainSecondaryUndersownIterationRequest.StaticName,
                new PlotActionMainSecondaryUndersownIterationParameters());
        }

        /// <summary>
        /// Initialise les paramètres du reporting
        /// </summary>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            // Default for subclasses that keep this object: IsUndersownActionIncluded is 0, which
            // the iteration entries above copy.
            base.InitParameters(documentParameters);
            this.SpecificParameters = new PlotSelectionWithActionDocumentParameters { IsUndersownActionIncluded = 0 };
        }
        #endregion Méthodes
    }

}
