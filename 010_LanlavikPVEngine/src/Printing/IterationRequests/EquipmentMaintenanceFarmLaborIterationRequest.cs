/*
 * Supplies farm labor rows for one equipment maintenance entry. It walks up from its iteration
 * through the maintenance, farm group equipment and farm iterations. It then reads the equipment
 * id and farm id from their current records and asks EquipmentMaintenanceDAL for labors filtered
 * by the supply cost kind parameter.
 */
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.DataAccess.Equipment;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

using System;

namespace Lanlavik.PV.Engine.Printing.IterationRequests;

public class EquipmentMaintenanceFarmLaborIterationRequest : IterationRequestBase
{
    public override string Name => StaticName;
    public static string StaticName => "Entretien_materiel_maindoeuvre";

    public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
    {
        idForDataContext = null;
    }

    public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
    {
        if (e.Iteration.Name == Name)
        {
            // Nothing here checks for nulls or catches errors, so a missing ancestor, record or
            // Guid value throws out of the method.
            var iteration = GetParentIterationInTree(EquipmentMaintenanceIterationRequest.StaticName, e.Iteration);
            var iteration2 = GetParentIterationInTree(FarmGroupEquipmentIterationRequest.StaticName, iteration);
            var iteration3 = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration2);
            var equipmentId = (Guid)iteration.CurrentDataRecord["ID"];
            var farmID = (Guid)iteration3.CurrentDataRecord["EXPLOIT_IDT"];
            var supplyCostKind = ((EquipmentMaintenanceFarmLaborIterationParameters)IterationParameters).SupplyCostKind;
            var equipmentMaintenanceDAL = new EquipmentMaintenanceDAL();
            e.DataSource = equipmentMaintenanceDAL.LoadFarmLabors(equipmentId, farmID, supplyCostKind);

            // The DAL's business result becomes the return value, so a failed load reports false.
            // Forwarded requests always return true.
            return equipmentMaintenanceDAL.BR.IsSuccess;
        }

        NeedOtherIteration(Name, sender, e);

        return true;
    }
}
