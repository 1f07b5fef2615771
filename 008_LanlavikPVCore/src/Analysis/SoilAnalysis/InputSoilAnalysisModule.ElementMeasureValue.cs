/*
 * Reacts to edits, delete requests and validation for soil analysis input. A changed element value
 * clears the violations on that element's matching unit-id property. A changed granulometry value
 * or unit clears the whole row's business result. A delete request takes its message from
 * SoilAnalysisDeleteManager. Validation loads every lookup unit with its languages and runs
 * SoilAnalysisRule over the entity being updated, then merges the unit-load result into the
 * event's business result.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
    /// <summary>
    /// The Module for the InputSoilAnalysis.
    /// </summary>
    public partial class InputSoilAnalysisModule : PVModule<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView>
    {
        private void ElementMeasureValueProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SoilAnalysisElements, SoilAnalysisElementsView, decimal?> e)
        {
            // The cast throws InvalidCastException if the property descriptor is not an
            // InputPropertyDescriptorBase. Any name not listed below matches no case, so nothing
            // is cleared.
            switch (((InputPropertyDescriptorBase)e.Property).Name)
            {
                case "Phosphorus":
                    // Each case pairs a value property with the unit-id property of the same name.
                    // For example, a changed Phosphorus value removes the violations recorded on
                    // PhosphorusUnitId for the same row view.
                    SoilAnalysisElementsView.PhosphorusUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "Potassium":
                    SoilAnalysisElementsView.PotassiumUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "Calcium":
                    SoilAnalysisElementsView.CalciumUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "Magnesium":
                    SoilAnalysisElementsView.MagnesiumUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "Sodium":
                    SoilAnalysisElementsView.SodiumUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "Sulfur":
                    SoilAnalysisElementsView.SulfurUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "TotalCaCO3":
                    SoilAnalysisElementsView.TotalCaCO3UnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "CEC":
                    SoilAnalysisElementsView.CECUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "CECSaturation":
                    SoilAnalysisElementsView.CECSaturationUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "FreeCaCO3":
                    SoilAnalysisElementsView.FreeCaCO3UnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "TotalCarbon":
                    SoilAnalysisElementsView.TotalCarbonUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "TotalNitrogen":
                    SoilAnalysisElementsView.TotalNitrogenUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "OrganicMatter":
                    SoilAnalysisElementsView.OrganicMatterUnitIdProperty.ClearViolations(e.EntityView);
                    break;
            }
        }

        private void GranulometryMeasureUnitIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid> e)
        {          
            // A unit change and a value change both reset the row's entire business result, not
            // only the messages for the edited field.
            e.EntityView.ClearBusinessResult();
        }
        
        private void GranulometryMeasureValueProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, decimal?> e)
        {            
            e.EntityView.ClearBusinessResult();
        }        
        
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<SoilAnalysisView> e)
        {
            // The message is built fresh for each request from the current state of this module.
            e.Message = new SoilAnalysisDeleteManager(this).GetDeleteRequestMessage(false);
        }

        private void SoilAnalysisViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView> e)
        {
            // Validation is skipped while any entity is pending deletion, or when
            // IsNotNeededToValidate is set.
            if (DeletedEntities.Count == 0 && !IsNotNeededToValidate)
            {
                SoilAnalysisRule rule = new SoilAnalysisRule();
                
                LookupUnitDataProvider provider = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
                var filter = new LookupUnitFilter { LoadingLevel = LoadingLevel.WithLanguages };
                Data.BusinessResult listredenUnitsLoadResult;
                // ToList loads the units once into a fixed list for the rule to read. The out
                // parameter receives the status of the load.
                IEnumerable<LookupUnit> allUnits = provider.GetEntities(filter, out listredenUnitsLoadResult).ToList();
                // Only the FarmGroupResourceKind from this display info is used, as an argument to
                // the rule.
                var farmGourpResource = FunctionManagerClientHelper.GetFarmGroupDisplayInfo(Windows.Rights.FunctionManager.Instance, "6");
                rule.CheckSoilAnalysis(e.EntityView.UpdatingEntity, allUnits, this.AnalysisDatas, farmGourpResource.FarmGroupResourceKind, listredenUnitsLoadResult);
                // The merge puts any unit-loading problems into the same business result the
                // validation reports through.
                e.BusinessResult.Merge(listredenUnitsLoadResult);
            }
        }


    }
}
