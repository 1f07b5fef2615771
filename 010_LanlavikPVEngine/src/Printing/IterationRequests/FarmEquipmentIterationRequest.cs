/*
 * Loads equipment cost rows for one equipment kind within one farm. NeedIterationData walks up
 * from the current iteration to the enclosing equipment-kind iteration for its "ID_FAMILLE" value,
 * then from there to the farm iteration for "EXPLOIT_IDT". It merges both with the period, dates,
 * harvest year, selected equipment, depreciation and supply-cost settings of
 * FarmEquipmentIterationParameters and passes them to EquipmentMaintenanceDAL.LoadEquipmentCosts.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Engine.DataAccess.Equipment;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public sealed class FarmEquipmentIterationRequest : IterationRequestBase
    {
        #region Attributes
        #endregion
        #region Properties

        public override string Name { get { return StaticName; } }

        public static string StaticName { get { return "Exploitation_materiel"; } }

        #endregion
        #region Methods

        /// <summary>
        /// No cycle state is prepared; both ids are read from parent records when the data is
        /// requested.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
        }

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                // The equipment kind is an int read from the parent kind iteration's current
                // record.
                var iterationFarmKind = GetParentIterationInTree(FarmEquipmentKindIterationRequest.StaticName, e.Iteration);
                var equipmentKindId = (int)iterationFarmKind.CurrentDataRecord["ID_FAMILLE"];
                // The farm is searched from the equipment-kind iteration, not from the current
                // one, so the tree must nest farm, equipment kind and equipment.
                var farmId = (Guid)GetParentIterationInTree(FarmIterationRequest.StaticName, iterationFarmKind).CurrentDataRecord["EXPLOIT_IDT"];
                var farmEquipmentKindParameters = (FarmEquipmentIterationParameters)IterationParameters;
                // The stored PeriodKindId is cast directly to the PeriodKind enum.
                PeriodKind periodKind = (PeriodKind)farmEquipmentKindParameters.PeriodKindId;
                DateTime? startingDate = farmEquipmentKindParameters.StartingDate;
                DateTime? endingDate = farmEquipmentKindParameters.EndingDate;
                Guid harvestYearId = farmEquipmentKindParameters.HarvestYearId;
                List<Guid> equipmentsIdList = farmEquipmentKindParameters.SelectedIds;
                bool displayDepreciation = farmEquipmentKindParameters.DisplayDepreciation;
                SupplyCostKind supplyCostKind = farmEquipmentKindParameters.SupplyCostKind;
                var equipmentMaintenanceDal = new EquipmentMaintenanceDAL();
                var loadEquipmentCostsParams = new LoadEquipmentCostsParameters()
                {EquipmentIds = equipmentsIdList, EquipmentKindId = equipmentKindId, FarmId = farmId, PeriodKind = periodKind, HarvestYearId = harvestYearId, StartingDate = startingDate, EndingDate = endingDate, DisplayDepreciation = displayDepreciation, SupplyCostKind = supplyCostKind};
                e.DataSource = equipmentMaintenanceDal.LoadEquipmentCosts(loadEquipmentCostsParams);
                // The result is the DAL's own success flag, so a failed cost load returns false,
                // while requests for other names return true.
                return equipmentMaintenanceDal.BR.IsSuccess;
            }

            // Requests for iterations with another name are handed on.
            NeedOtherIteration(Name, sender, e);
            return true;
        }

        #endregion
    }
}
