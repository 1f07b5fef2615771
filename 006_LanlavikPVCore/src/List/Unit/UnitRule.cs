namespace Lanlavik.PV.Core.List.Unit
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.List.Unit;

    /// <summary>Provides rules relative to <see cref="Unit" /> </summary>
    public class UnitRule
    {
        /// <summary> Checks required fields.</summary>
        /// <param name="productUnit">The product unit.</param>
        /// <param name="businessResult">The result of the rules on the <see cref="Unit" />.</param>
        public void CheckUnitRequiredFields(Unit productUnit, BusinessResult businessResult)
        {
            // The parameter name passed here is "Unit", not the argument name.
            ParameterHelper.CheckNullParameter(productUnit, "Unit");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (string.IsNullOrEmpty(productUnit.Name))
            {
                businessResult.EntitiesRef[productUnit].PropertiesRef["Name"].Violations.Add(BusinessErrorKinds.FieldRef.Required, BusinessViolationLevel.Fatal, "Core.List.Unit.Message.DataNameRequired");
            }

            // The enum's default value counts as unset.
            if (productUnit.UnitKind == default(UnitKinds))
            {
                businessResult.EntitiesRef[productUnit].PropertiesRef["UnitKind"].Violations.Add(BusinessErrorKinds.FieldRef.Required, BusinessViolationLevel.Fatal, "Core.List.Unit.Message.DataUnitKindRequired");
            }

            // A symbol made only of spaces is rejected, as is a null one.
            if (productUnit.Symbol == null || string.IsNullOrEmpty(productUnit.Symbol.Trim()))
            {
                businessResult.EntitiesRef[productUnit].PropertiesRef["Symbol"].Violations.Add(BusinessErrorKinds.FieldRef.Required, BusinessViolationLevel.Fatal, "Core.List.Unit.Message.DataSymbolRequired");
            }

            // Zero or negative factors are rejected because the helpers divide by the factor and
            // turn zero into a null result.
            if (productUnit.Conversion <= 0)
            {
                businessResult.EntitiesRef[productUnit].PropertiesRef["Conversion"].Violations.Add(BusinessErrorKinds.FieldRef.Required, BusinessViolationLevel.Fatal, "Core.List.Unit.Message.UnitConvertionError");
            }
        }

        /// <summary>
        /// Initialize default values when new unit is created from the net server
        /// </summary>
        /// <param name="unit">The unit</param>
        /// <param name="unitKinds">The unit kinds</param>
        public void InitializeDefaultValues(Unit unit, UnitKinds? unitKinds)
        {
            if (unit == null)
            {
                // A unit created here is local, so the caller never sees the values set below.
                unit = new Unit();
            }

            if (unitKinds.HasValue && (unitKinds != default(UnitKinds)))
            {
                UnitKinds unitKind = unitKinds.Value;

                // test if unitKind value is a power of 2, in such case set the single flag
                if ((unitKind & (unitKind - 1)) == 0)
                {
                    unit.UnitKind = unitKinds.Value;

                    if (unitKinds.Value == UnitKinds.ProductPlant)
                    {
                        // A ProductPlant unit is used only for plots; the other usage flags are
                        // cleared.
                        unit.IsEquipmentUsed = 0;
                        unit.IsHarvestUsed = 0;
                        unit.IsSupplyUsed = 0;
                        unit.IsPlotUsed = 1;
                    }
                }
            }
        }
    }
}
