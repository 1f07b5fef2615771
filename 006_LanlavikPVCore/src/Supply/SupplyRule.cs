using System;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Supply;

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// Supply rules
    /// </summary>
    /// <typeparam name="TSupply">type of supply</typeparam>
    public class SupplyRule<TSupply> where TSupply : Common.Supply.Supply
    {
        /// <summary>
        /// Check required supply fields
        /// </summary>
        /// <param name="supply">The supply</param>
        /// <returns>
        /// Busines errors are :
        /// 1. Supply name is mandatory. User must inform supply name
        /// 2. Suppÿly kind is mandatory. User must inform a supply kind
        /// 3. Supply unit is mamdatory. User must inform a unit
        /// 4. Purchase unit converion is mandatory when a purchase unit is informed
        /// </returns>
        public BusinessResult CheckRequiredFields(TSupply supply)
        {
            // Both the supply and its description must be non-null, since every check below reads
            // the description.
            ParameterHelper.CheckNullParameter(supply, "supply");
            ParameterHelper.CheckNullParameter(supply.SupplyDescription, "supply.SupplyDescription");

            var br = new BusinessResult();

            if (string.IsNullOrEmpty(supply.SupplyDescription.Name))
            {
                br.EntitiesRef[supply].PropertiesRef["SupplyDescription"].EntityChildRef[supply.SupplyDescription].PropertiesRef["Name"].Violations.Add(
                    BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error,
                    "Core.Supply.Message.SupplyNameRequiredError");
            }

            // A kind id of zero or below counts as missing.
            if (supply.SupplyDescription.SupplyKindId <= 0)
            {
                br.EntitiesRef[supply].PropertiesRef["SupplyDescription"].EntityChildRef[supply.SupplyDescription].PropertiesRef["SupplyKindId"].Violations.Add(
                    BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error,
                    "Core.Supply.Message.SupplyKindRequiredError");
            }

            // Only Guid.Empty counts as missing here; the purchase unit check below also accepts a
            // null id through GuidHelper.
            if (supply.SupplyDescription.UnitId == Guid.Empty)
            {
                br.EntitiesRef[supply].PropertiesRef["SupplyDescription"].EntityChildRef[supply.SupplyDescription].PropertiesRef["UnitId"].Violations.Add(
                    BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error,
                    "Core.Supply.Message.SupplyUnitRequiredError");
            }

            // A conversion is needed only once a purchase unit is chosen; without a purchase unit
            // a null conversion is allowed.
            if (!GuidHelper.IsNullOrEmpty(supply.SupplyDescription.PurchaseUnitId))
            {
                if (!supply.SupplyDescription.PurchaseUnitConversion.HasValue)
                {
                    br.EntitiesRef[supply].PropertiesRef["SupplyDescription"].EntityChildRef[supply.SupplyDescription].PropertiesRef["PurchaseUnitConversion"].Violations.Add(
                        BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error,
                        "Core.Supply.Message.PurchaseUnitConversionRequiredError");
                }
            }

            return br;
        }

        /// <summary>Check units consitency in supply care : if supply unit and purchase unit is the same, an error is added
        /// in Business Result</summary>
        /// <param name="supply">The supply to check</param>
        /// <returns>Business Result with at least one error or without error</returns>
        public BusinessResult CheckUnitsConsistency(TSupply supply)
        {
            ParameterHelper.CheckNullParameter(supply, "supply");
            ParameterHelper.CheckNullParameter(supply.SupplyDescription, "supply.SupplyDescription");

            var br = new BusinessResult();

            // The same error is put on both unit fields so that each input shows it. An empty
            // purchase unit never clashes, even when UnitId is empty too.
            if (!GuidHelper.IsNullOrEmpty(supply.SupplyDescription.PurchaseUnitId)
                && supply.SupplyDescription.PurchaseUnitId == supply.SupplyDescription.UnitId)
            {
                br.EntitiesRef[supply].PropertiesRef["SupplyDescription"].EntityChildRef[supply.SupplyDescription].PropertiesRef["UnitId"].Violations.Add(
                    BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error,
                    "Core.Supply.Message.SupplyUnitsConsistencyError");

                br.EntitiesRef[supply].PropertiesRef["SupplyDescription"].EntityChildRef[supply.SupplyDescription].PropertiesRef["PurchaseUnitId"].Violations.Add(
                    BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error,
                    "Core.Supply.Message.SupplyUnitsConsistencyError");
            }

            return br;
        }

        /// <summary>Check if an error matches the specified supply</summary>
        /// <param name="br">Business Result</param>
        /// <param name="supply">The supply</param>
        public static bool HasSupplyViolation(BusinessResult br, TSupply supply)
        {
            if (br == null || supply == null)
            {
                return false;
            }

            // Direct entity ids are compared with the supply Id. A null IdEntity is skipped, and
            // an entry whose Id is not a Guid would fail the cast.
            foreach (var item in br.EntitiesRef.Select(item => item.IdEntity))
            {
                if (item != null && Equals((Guid)item["Id"], supply.Id))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Update purchase unit conversion depending of supply unit and purchase unit</summary>
        /// <param name="oldPurchaseUnitConversionValue">Old converion (3 l bottle for example)</param>
        /// <param name="oldUnit">Old unit selected (l here)</param>
        /// <param name="newUnit">New unit selected (kg here)</param>
        /// <param name="supplyUnitKind">1 : oldUnit is supply one, 2 : oldUnit is purchase unit</param>
        /// <returns>New purchase unit conversion (3 kg bottle for example)</returns>
        public decimal? UpdatePurchaseUnitConversion(decimal? oldPurchaseUnitConversionValue, LookupUnit oldUnit, LookupUnit newUnit, SupplyUnitKind supplyUnitKind)
        {
            var result = oldPurchaseUnitConversionValue;

            // A missing value or unit gives null, meaning the conversion has to be entered again.
            if (!oldPurchaseUnitConversionValue.HasValue || oldUnit == null || newUnit == null)
            {
                result = null;
            }
            else if (oldUnit.UnitKinds == newUnit.UnitKinds)
            {
                // Units of different kinds, such as volume and mass, cannot be converted, so the
                // old value is returned unchanged.
                switch (supplyUnitKind)
                {
                    case SupplyUnitKind.SupplyUnit:
                        // When the supply unit changes, the factor scales by old over new. For
                        // example, 3 with l at 1 changed to ml at 0.001 gives 3 * (1 / 0.001) =
                        // 3000.
                        result = oldPurchaseUnitConversionValue * (oldUnit.Conversion / newUnit.Conversion);
                        break;

                    case (SupplyUnitKind.PurchaseUnit):
                        // When the purchase unit changes, the ratio is inverted. For example, 3
                        // with a purchase unit at 1 changed to one at 0.001 gives 3 * (0.001 / 1)
                        // = 0.003.
                        result = oldPurchaseUnitConversionValue * (newUnit.Conversion / oldUnit.Conversion);
                        break;

                    default:
                        result = null;
                        break;
                }
            }
            return result;
        }
    }
}
