/*
 * Keeps the validation state of paired value and unit fields on the soil analysis form in step:
 * when one half of a pair changes, violations shown on the other half are cleared. The
 * micronutrient handler gets a nullable decimal value change and clears the matching unit field.
 * The element handler gets a Guid unit change and clears the matching value field. Both pick the
 * field by the changed property's name string, using static property descriptors of the view
 * types, and act on the entity view carried by the event.
 */
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data.PropertyDescription;
using System;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
    public partial class InputSoilAnalysisModule : PVModule<Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView>
    {
        /// <summary> Déclenche lrorsque la valeur d'une zone de micronutrients est modifiée </summary>
        /// <param name="sender"> L'entité </param>
        /// <param name="e"> Les évènements </param>
        private void MicronutrientMeasureValueProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?> e)
        {
            // Matching uses the exact property name string. If a property on
            // SoilAnalysisMicronutrients is renamed, it stops matching without any compile error,
            // and its unit's violations are no longer cleared. Names with no case fall through,
            // and nothing is cleared.
            switch (e.Property.Name)
            {
                // Example: changing Zinc from 1.2 to 3.4, or to null since the value is decimal?,
                // clears violations on the zinc unit property of the same view, not on Zinc
                // itself.
                case "Zinc":
                    SoilAnalysisMicronutrientsView.ZincUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "Manganese":
                    SoilAnalysisMicronutrientsView.ManganeseUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "Copper":
                    SoilAnalysisMicronutrientsView.CopperUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "Iron":
                    SoilAnalysisMicronutrientsView.IronUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "Boron":
                    SoilAnalysisMicronutrientsView.BoronUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "Aluminum":
                    SoilAnalysisMicronutrientsView.AluminumUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "Molybdenum":
                    SoilAnalysisMicronutrientsView.MolybdenumUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "Arsenic":
                    SoilAnalysisMicronutrientsView.ArsenicUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "Cadmium":
                    SoilAnalysisMicronutrientsView.CadmiumUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "Chromium":
                    SoilAnalysisMicronutrientsView.ChromiumUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "Mercury":
                    SoilAnalysisMicronutrientsView.MercuryUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "Nickel":
                    SoilAnalysisMicronutrientsView.NickelUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "Lead":
                    SoilAnalysisMicronutrientsView.LeadUnitIdProperty.ClearViolations(e.EntityView);
                    break;
                case "Selenium":
                    SoilAnalysisMicronutrientsView.SeleniumUnitIdProperty.ClearViolations(e.EntityView);
                    // Each of the fourteen cases touches only its one paired unit property.
                    // Violations on other elements of the same view stay as they are.
                    break;
            }
        }

        /// <summary> Déclenche lrorsque la valeur d'une zone de elements est modifiée </summary>
        /// <param name="sender"> L'entité </param>
        /// <param name="e"> Les évènements </param>
        private void ElementMeasureUnitIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid> e)
        {
            // This is the reverse of the micronutrient handler: here the unit identifier changed,
            // and the value field's violations are cleared. Cases match names with the UnitId
            // suffix because the event names the unit property, not the value.
            switch (e.Property.Name)
            {
                // Example: choosing a new unit for phosphorus raises PhosphorusUnitId and clears
                // violations on Phosphorus. The new Guid is never read, so every identifier chosen
                // has the same effect.
                case "PhosphorusUnitId":
                    SoilAnalysisElementsView.PhosphorusProperty.ClearViolations(e.EntityView);
                    break;
                case "PotassiumUnitId":
                    SoilAnalysisElementsView.PotassiumProperty.ClearViolations(e.EntityView);
                    break;
                case "CalciumUnitId":
                    SoilAnalysisElementsView.CalciumProperty.ClearViolations(e.EntityView);
                    break;
                case "MagnesiumUnitId":
                    SoilAnalysisElementsView.MagnesiumProperty.ClearViolations(e.EntityView);
                    break;
                case "SodiumUnitId":
                    SoilAnalysisElementsView.SodiumProperty.ClearViolations(e.EntityView);
                    break;
                case "SulfurUnitId":
                    SoilAnalysisElementsView.SulfurProperty.ClearViolations(e.EntityView);
                    break;
                case "TotalCaCO3UnitId":
                    SoilAnalysisElementsView.TotalCaCO3Property.ClearViolations(e.EntityView);
                    break;
                case "CECUnitId":
                    SoilAnalysisElementsView.CECProperty.ClearViolations(e.EntityView);
                    break;
                case "CECSaturationUnitId":
                    SoilAnalysisElementsView.CECSaturationProperty.ClearViolations(e.EntityView);
                    break;
                case "FreeCaCO3UnitId":
                    SoilAnalysisElementsView.FreeCaCO3Property.ClearViolations(e.EntityView);
                    break;
                case "TotalCarbonUnitId":
                    SoilAnalysisElementsView.TotalCarbonProperty.ClearViolations(e.EntityView);
                    break;
                case "TotalNitrogenUnitId":
                    SoilAnalysisElementsView.TotalNitrogenProperty.ClearViolations(e.EntityView);
                    break;
                // This is the last of the thirteen handled names. Any other name reported by the
                // event matches no case and is ignored.
                case "OrganicMatterUnitId":
                    SoilAnalysisElementsView.OrganicMatterProperty.ClearViolations(e.EntityView);
                    break;
            }
        }
    }
}
