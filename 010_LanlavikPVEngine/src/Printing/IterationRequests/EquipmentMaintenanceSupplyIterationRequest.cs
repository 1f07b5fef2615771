/*
 * Supplies the supply rows of one equipment maintenance entry. It walks up through the
 * maintenance, farm group equipment and farm iterations, takes the equipment id and farm id from
 * their current records, and calls EquipmentMaintenanceDAL.LoadSupplies with the supply cost kind
 * parameter.
 */
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.DataAccess.Equipment;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

using System;

namespace Lanlavik.PV.Engine.Printing.IterationRequests;

public class EquipmentMaintenanceSupplyIterationRequest : IterationRequestBase
{
    public override string Name => StaticName;
    public static string StaticName => "Entretien_materiel_appro";

    public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
    {
        idForDataContext = null;
    }

    public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
    {
        if (e.Iteration.Name == Name)
        {
            // Each lookup starts from the previous result with no null check, so a missing
            // ancestor or record throws out of the method.
            var iteration = GetParentIterationInTree(EquipmentMaintenanceIterationRequest.StaticName, e.Iteration);
            var iteration2 = GetParentIterationInTree(FarmGroupEquipmentIterationRequest.StaticName, iteration);
            var iteration3 = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration2);
            var equipmentId = (Guid)iteration.CurrentDataRecord["ID"];
            var farmID = (Guid)iteration3.CurrentDataRecord["EXPLOIT_IDT"];
            var supplyCostKind = ((EquipmentMaintenanceSupplyIterationParameters)IterationParameters).SupplyCostKind;
            var equipmentMaintenanceDAL = new EquipmentMaintenanceDAL();
            e.DataSource = equipmentMaintenanceDAL.LoadSupplies(equipmentId, farmID, supplyCostKind);

            // The DAL's business result decides the return value, so a failed load reports false.
            return equipmentMaintenanceDAL.BR.IsSuccess;
        }

        NeedOtherIteration(Name, sender, e);

        return true;
    }
}
