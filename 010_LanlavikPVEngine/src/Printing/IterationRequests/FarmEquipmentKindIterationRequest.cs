/*
 * Loads the equipment kinds of one farm for the equipment report. NeedIterationData reads the farm
 * id from the enclosing farm iteration's "EXPLOIT_IDT" column and combines it with the period,
 * dates, harvest year, selected equipment and depreciation flag of
 * FarmEquipmentKindIterationParameters. It then asks EquipmentMaintenanceDAL.LoadEquipmentKinds
 * for the rows, whose "ID_FAMILLE" column FarmEquipmentIterationRequest reads to load costs per
 * kind.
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
    public sealed class FarmEquipmentKindIterationRequest : IterationRequestBase
    {
        #region Attributes
        #endregion
        #region Properties

        public override string Name { get { return StaticName; } }

        public static string StaticName { get { return "Exploitation_Famille_materiel"; } }

        #endregion
        #region Methods

        /// <summary>
        /// Nothing is prepared per cycle; the farm id is resolved at data-request time.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
        }

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                // A farm iteration must enclose this one; its current record supplies the farm id.
                var farmId = (Guid)GetParentIterationInTree(FarmIterationRequest.StaticName, e.Iteration).CurrentDataRecord["EXPLOIT_IDT"];
                var farmEquipmentKindParameters = (FarmEquipmentKindIterationParameters) IterationParameters;
                PeriodKind periodKind = (PeriodKind)farmEquipmentKindParameters.PeriodKindId;
                DateTime? startingDate = farmEquipmentKindParameters.StartingDate;
                DateTime? endingDate = farmEquipmentKindParameters.EndingDate;
                Guid harvestYearId = farmEquipmentKindParameters.HarvestYearId;
                List<Guid> equipmentsIdList = farmEquipmentKindParameters.SelectedIds;
                bool displayDepreciation = farmEquipmentKindParameters.DisplayDepreciation;
                var equipmentMaintenanceDal = new EquipmentMaintenanceDAL();
                // Unlike the cost request, no equipment kind id or supply cost kind is passed.
                var loadEquipmentKindsParams = new LoadEquipmentKindsParameters()
                {EquipmentIds = equipmentsIdList, FarmId = farmId, PeriodKind = periodKind, HarvestYearId = harvestYearId, StartingDate = startingDate, EndingDate = endingDate, DisplayDepreciation = displayDepreciation};
                e.DataSource = equipmentMaintenanceDal.LoadEquipmentKinds(loadEquipmentKindsParams);
                // Returns the DAL's success flag, so a failed load reports false.
                return equipmentMaintenanceDal.BR.IsSuccess;
            }

            // Other iteration names are handed on and answered with true.
            NeedOtherIteration(Name, sender, e);
            return true;
        }

        #endregion
    }
}
