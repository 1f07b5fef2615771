/*
 * Binds the excluded view's nullable IsExcluded flag to a Boolean grid cell, with no conversion
 * either way.
 */
using System;
using System.Resources;
using Lanlavik.Data;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Settings.InputSpeSettings
{
    public class IsExcludedCell : DynamicCellBase<ExclusionParameterExcludedView>
    {

        public IsExcludedCell(ExclusionParameterExcludedView reference) : base(reference, DynamicDataType.Boolean)
        {
        }

        protected override string GetValuePropertyName()
        {
            return ExclusionParameterExcludedView.IsExcludedProperty.Name;
        }

        protected override object GetValue()
        {
            // Returns the nullable flag as it is, so an unset flag reaches the cell as null.
            return this.ReferenceObject.IsExcluded;
        }

        protected override void SetValue(object value)
        {
            // Unboxing to bool means this path never writes null, and a null from the cell throws.
            this.ReferenceObject.IsExcluded = (Boolean)value;
        }
    }
}
