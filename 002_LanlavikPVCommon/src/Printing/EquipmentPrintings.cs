namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The printings of equipments the equipment print screens offer (sheets, cost and maintenance reports). The numbers are chosen (the first commit gives none): the names in alphabetical order
    /// from 1.
    /// </summary>
    public enum EquipmentPrintings
    {
        Equipment = 1,
        EquipmentAdvancedReport = 2,
        EquipmentCostDetailReport = 3,
        EquipmentCostReport = 4,
        EquipmentMaintenanceReceipt = 5,
        EquipmentMaintenanceTechEcoManager = 6,
        EquipmentReport = 7,
        EquipmentSheet = 8,
        Session = 9,
        UserSpecificRanksIndexing = 10,
        UserSpecificRanksIndexingSpecific = 11,
        UserSpecificRanksIndexingWithDetail = 12
    }
}
