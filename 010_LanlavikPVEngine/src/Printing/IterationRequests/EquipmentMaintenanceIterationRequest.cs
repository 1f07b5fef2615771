/*
 * Loads maintenance cost rows for the current equipment item of a farm group over a period.
 * NeedIterationData reads the equipment id from the parent farm group equipment iteration and the
 * farm id from the farm iteration above it. It copies the period kind, harvest year, dates,
 * depreciation display and supply cost kind from the iteration parameters into a
 * LoadEquipmentCostsParameters, then passes it to EquipmentMaintenanceDAL. The labor and supply
 * requests look up this iteration as their parent.
 */
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Engine.DataAccess.Equipment;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

using System;

namespace Lanlavik.PV.Engine.Printing.IterationRequests;

public class EquipmentMaintenanceIterationRequest : IterationRequestBase
{
    public override string Name => StaticName;
    public static string StaticName => "Entretien_materiel";

    public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
    {
        idForDataContext = null;
    }

    public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
    {
        if (e.Iteration.Name == Name)
        {
            var iteration = GetParentIterationInTree(FarmGroupEquipmentIterationRequest.StaticName, e.Iteration);
            // The farm lookup is chained without null checks, so a missing farm iteration or a
            // non-Guid value throws out of the method.
            var farmId = (Guid)GetParentIterationInTree(FarmIterationRequest.StaticName, iteration).CurrentDataRecord["EXPLOIT_IDT"];
            var equipmentId = (Guid)iteration.CurrentDataRecord["ID"];
            var iterationParameters = (EquipmentMaintenanceIterationParameters)IterationParameters;
            // The numeric parameter is cast straight to PeriodKind. A value outside the enum still
            // casts without error.
            var periodKind = (PeriodKind)iterationParameters.PeriodKindId;
            var startingDate = iterationParameters.StartingDate;
            var endingDate = iterationParameters.EndingDate;
            var harvestYearId = iterationParameters.HarvestYearId;
            var displayDepreciation = iterationParameters.DisplayDepreciation;
            var supplyCostKind = iterationParameters.SupplyCostKind;

            var maintenanceDAL = new EquipmentMaintenanceDAL();

            var filter = new LoadEquipmentCostsParameters
            {
                EquipmentIds = equipmentId.Yield(),
                FarmId = farmId,
                PeriodKind = periodKind,
                HarvestYearId = harvestYearId,
                StartingDate = startingDate,
                EndingDate = endingDate,
                DisplayDepreciation = displayDepreciation,
                SupplyCostKind = supplyCostKind,
            };

            e.DataSource = maintenanceDAL.LoadEquipmentMaintenances(filter);

            // Returns the DAL's business result, so a failed load reports false. Names handled
            // elsewhere are forwarded and always return true.
            return maintenanceDAL.BR.IsSuccess;
        }

        NeedOtherIteration(Name, sender, e);

        return true;
    }
}
