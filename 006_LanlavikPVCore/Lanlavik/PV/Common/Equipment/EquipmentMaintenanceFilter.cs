namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>Filter of the equipment maintenances: the maintenances are the filter's Ids.</summary>
    public class EquipmentMaintenanceFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {

        public Guid? EquipmentId { get; set; }
    }
}
