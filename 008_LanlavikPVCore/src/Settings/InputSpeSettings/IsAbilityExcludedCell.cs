/*
 * Binds an ability view's IsExcluded flag to a Boolean grid cell, reading and writing that one
 * property directly with no conversion.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Settings.InputSpeSettings
{
    public class IsAbilityExcludedCell : DynamicCellBase<ExclusionAbilityParameterView>
    {

        public IsAbilityExcludedCell(ExclusionAbilityParameterView reference) : base(reference, DynamicDataType.Boolean)
        {
        }

        protected override string GetValuePropertyName()
        {
            return ExclusionAbilityParameterView.IsExcludedProperty.Name;
        }

        protected override object GetValue()
        {
            return this.ReferenceObject.IsExcluded;
        }

        protected override void SetValue(object value)
        {
            // The value is unboxed to a plain bool, so a null from the cell throws here rather
            // than being stored.
            this.ReferenceObject.IsExcluded = (Boolean)value;
        }
    }
}
