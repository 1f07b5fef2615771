/*
 * Sets defaults for new operations, checks them and their supply-kind, third and equipment links,
 * and derives screen rights from a national lookup operation. InitializeDefaultValues chooses
 * which optional fields are displayed from the operation kind. CheckOperation later reports a name
 * left empty by the initializer and a kind id that is zero or negative. The static helpers turn
 * the lookup operation, and whether a particular right is held, into Full, ReadOnly or Hidden.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Supply;
using Lanlavik.Rights;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.List.Operation
{
    public class OperationRule
    {
        #region InitializeDefaultValues(newOperation, operationKindId, businessResult)
        public void InitializeDefaultValues(Common.List.Operation.Operation newOperation, int lastOperationKindId, int order, Data.BusinessResult businessResult)
        {
            // A null operation is ignored rather than reported.
            if(newOperation != null)
            {
                newOperation.Id = Guid.NewGuid();
                newOperation.Name = "";
                newOperation.OperationKindId = lastOperationKindId;
                newOperation.NationalId = null;

                // Empty child collections let callers add supply kinds, equipment and thirds
                // without null checks.
                OperationSupplyKindCollection osks = new OperationSupplyKindCollection();
                OperationEquipmentCollection oes = new OperationEquipmentCollection();
                OperationThirdCollection ots = new OperationThirdCollection();

                newOperation.OperationSupplyKinds = osks;
                newOperation.OperationEquipments = oes;
                newOperation.OperationThirds = ots;
                newOperation.Order = order;

                newOperation.IsVisible = 1; //short
                newOperation.IsMovable = false;
                newOperation.IsDepreciable = false;

                // The kind id is turned into invariant-culture text and looked up as an
                // OperationKinds value. Each case sets all six display flags, while a kind outside
                // these cases leaves them as they were. For example, Seeding shows target, PMG and
                // batch number, and TreatmentApplication shows target, drench volume and batch
                // number.
                switch (EnumHelperPV.EnumValueOf<OperationKinds>(newOperation.OperationKindId.ToString(CultureInfo.InvariantCulture)))
                {
                    case OperationKinds.Tillage:
                    case OperationKinds.Maintenance:
                    case OperationKinds.Other:
                        newOperation.DisplayTarget = 0; //short
                        newOperation.DisplayDrenchVolume = 0;
                        newOperation.DisplayPMG = 0;
                        newOperation.IsHarvestVisible = 0;
                        newOperation.IsFertilizerQuantityVisible = 0;

                        newOperation.DisplayBatchNumber = 0;
                        break;
                    case OperationKinds.Seeding:
                        newOperation.DisplayTarget = 1;
                        newOperation.DisplayDrenchVolume = 0;
                        newOperation.DisplayPMG = 1;
                        newOperation.IsHarvestVisible = 0;
                        newOperation.IsFertilizerQuantityVisible = 0;

                        newOperation.DisplayBatchNumber = 1;
                        break;
                    case OperationKinds.SupplyApplication:
                        newOperation.DisplayTarget = 0;
                        newOperation.DisplayDrenchVolume = 0;
                        newOperation.DisplayPMG = 0;
                        newOperation.IsHarvestVisible = 0;
                        newOperation.IsFertilizerQuantityVisible = 1;

                        newOperation.DisplayBatchNumber = 0;
                        break;
                    case OperationKinds.TreatmentApplication:
                        newOperation.DisplayTarget = 1;
                        newOperation.DisplayDrenchVolume = 1;
                        newOperation.DisplayPMG = 0;
                        newOperation.IsHarvestVisible = 0;
                        newOperation.IsFertilizerQuantityVisible = 0;

                        newOperation.DisplayBatchNumber = 1;
                        break;
                    case OperationKinds.Harvest:
                        newOperation.DisplayTarget = 0;
                        newOperation.DisplayDrenchVolume = 0;
                        newOperation.DisplayPMG = 0;
                        newOperation.IsHarvestVisible = 1;
                        newOperation.IsFertilizerQuantityVisible = 0;

                        newOperation.DisplayBatchNumber = 0;
                        break;
                }
            }
        }
        #endregion

        #region CheckOperation(operation, businessResult)
        public void CheckOperation(Common.List.Operation.Operation operation, Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(operation, "Operation");
            if (businessResult == null)
            {
                businessResult = new Data.BusinessResult();
            }

            // Only the required-field check runs here. A result created above is passed on, so
            // both methods share it.
            CheckRequiredFields(operation, businessResult);
        }

        #region CheckRequiredFields(operation, businessResult)
        public void CheckRequiredFields(Common.List.Operation.Operation operation, Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(operation, "operation");
            if (businessResult == null)
            {
                businessResult = new Data.BusinessResult();
            }

            // The empty Name set by InitializeDefaultValues fails here until the user enters one.
            if(string.IsNullOrEmpty(operation.Name))
            {
                businessResult.EntitiesRef[operation].PropertiesRef["Name"].Violations.Add(Data.BusinessErrorKinds.FieldRef.Required, Data.BusinessViolationLevel.Error, "Core.List.Operation.Message.OperationNameRequired");
            }

            // Zero and negative kind ids count as missing.
            if (operation.OperationKindId <= 0)
            {
                businessResult.EntitiesRef[operation].PropertiesRef["OperationKindId"].Violations.Add(Data.BusinessErrorKinds.FieldRef.Required, Data.BusinessViolationLevel.Error, "Core.List.Operation.Message.OperationKindRequired");
            }
        }
        #endregion

        #region CheckRequiredOperationSupplyKind(osk, businessResult)
        public void CheckRequiredOperationSupplyKind(OperationSupplyKind operationSupplyKind, Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(operationSupplyKind, "operationSupplyKind");

            if(businessResult == null)
            {
                businessResult = new Data.BusinessResult();
            }

            // An Id of 0 means no supply kind has been chosen. The same message key is used for
            // thirds and equipment.
            if(operationSupplyKind.Id == 0)
            {
                businessResult.EntitiesRef[operationSupplyKind].PropertiesRef["Id"].Violations.Add(Data.BusinessErrorKindsPV.FieldRef.Required, Data.BusinessViolationLevel.Error, "Core.List.Operation.Message.NameRequired");
            }
        }
        #endregion

        #region CheckRequiredOperationThirdie(ot, businessResult)
        public void CheckRequiredOperationThird(OperationThird operationThird, Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(operationThird, "operationThird");

            if (businessResult == null)
            {
                businessResult = new Data.BusinessResult();
            }

            // Whether the link is missing is decided by GuidHelper.IsNullOrEmpty on its Id.
            if (GuidHelper.IsNullOrEmpty(operationThird.Id))
            {
                businessResult.EntitiesRef[operationThird].PropertiesRef["Id"].Violations.Add(Data.BusinessErrorKindsPV.FieldRef.Required, Data.BusinessViolationLevel.Error, "Core.List.Operation.Message.NameRequired");
            }
        }
        #endregion

        #region CheckRequiredOperationEquipement(oe, businessResult)
        public void CheckRequiredOperationEquipment(OperationEquipment operationEquipment, Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(operationEquipment, "operationEquipment");

            if (businessResult == null)
            {
                businessResult = new Data.BusinessResult();
            }

            // Equipment links follow the same rule as thirds.
            if (GuidHelper.IsNullOrEmpty(operationEquipment.Id))
            {
                businessResult.EntitiesRef[operationEquipment].PropertiesRef["Id"].Violations.Add(Data.BusinessErrorKindsPV.FieldRef.Required, Data.BusinessViolationLevel.Error, "Core.List.Operation.Message.NameRequired");
            }
        }


        #endregion



        #endregion



        #region DrenchVolumeRightType

        public static RightType IsSiexIrrigationRightType(bool hasSiexRight, LookupOperation lookupNationalOperation)
        {
            // The result is Full only when the right is held and the lookup is an irrigation
            // operation. Any other combination, including a null lookup, gives Hidden.
            if (hasSiexRight && IsIrrigationOperation(lookupNationalOperation))
            {
                return RightType.Full;
            }
            return RightType.Hidden;
        }

        public static RightType DrenchVolumeRightType(LookupOperation lookupNationalOperation)
        {
            // No lookup, or one that is not post-treatment, leaves drench volume editable. A
            // post-treatment lookup makes it read-only.
            if (lookupNationalOperation is null || lookupNationalOperation.IsPostTreatment == false)
            {
                return RightType.Full;
            }
            return RightType.ReadOnly;
        }

        public static Boolean IsIrrigationOperation(LookupOperation lookupOperation)
        {
            // Null-conditional access plus the comparison with true returns false for a null
            // operation or a null supply-kind list. Otherwise the operation counts as irrigation
            // when any supply kind's Id equals the number parsed by Convert.ToInt32 from the
            // string value of SupplyKinds.Irrigation_2023, parsed again for each item compared.
            return lookupOperation?.OperationSupplyKinds?.Any(item => item.Id.Equals(Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyKinds.Irrigation_2023)))) == true;
        }
        #endregion
    }
}
