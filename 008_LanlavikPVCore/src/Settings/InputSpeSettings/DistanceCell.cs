/*
 * Adapts an exclusion distance to an editable decimal grid cell. It shows the view's Distance in
 * the module's lookup unit and stores edits back in base units, using the same Conversion factor
 * in both directions.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Settings.InputSpeSettings
{

    public class DistanceCell : DynamicCellBase<ExclusionParameterDistanceView>
    {

        public DistanceCell(ExclusionParameterDistanceView reference) : base(reference, DynamicDataType.Decimal)
        {
        }

        protected override string GetValuePropertyName()
        {
            return ExclusionParameterDistanceView.DistanceProperty.Name;
        }

        protected override object GetValue()
        {
            IDistanceProvider module = (IDistanceProvider)this.ReferenceObject.Module;
            // The displayed value is the stored distance divided by the unit factor: with Distance
            // 50 and Conversion 10 the cell shows 5. A null Distance stays null. The cast throws
            // if Module does not implement IDistanceProvider.
            return this.ReferenceObject.Distance / (double)module.DistanceLookupUnit.Conversion;
        }

        protected override void SetValue(object value)
        {
            if (value == null)
            {
                // A cleared cell becomes 0, not null.
                this.ReferenceObject.Distance = 0;
            }
            else
            {
                IDistanceProvider module = (IDistanceProvider)this.ReferenceObject.Module;
                // The entered value is converted to double and multiplied back to base units.
                this.ReferenceObject.Distance = Convert.ToDouble(value) * (double)module.DistanceLookupUnit.Conversion;
            }
        }
    }
}
