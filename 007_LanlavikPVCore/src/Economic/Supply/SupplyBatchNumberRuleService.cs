/*
 * Validates a supply batch number by returning a BusinessResult that carries an input-format
 * error, with the code as its argument, when the code is longer than 35 characters.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.List.SupplyBatchNumber;

namespace Lanlavik.PV.Core.Economic.Supply
{
    public static class SupplyBatchNumberRuleService
    {
        public static BusinessResult CheckSupplyBatchNumber(SupplyBatchNumber supplyBatchNumber)
        {
            var businessResult = new BusinessResult();

            // A 36-character code fails and one of exactly 35 passes; a null Code throws here.
            if (supplyBatchNumber.Code.Length > 35)
            {
                businessResult.AddError(BusinessErrorKinds.FieldRef.InputFormat, "Core.Economic.SupplyBatchNumber.Message.Code", new object[] { supplyBatchNumber.Code });
            }

            return businessResult;
        }
    }
}
