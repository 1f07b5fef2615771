using Lanlavik.PV.Common.Economic;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the EquipmentMaintenanceSupply iteration, set by the reporting request before the print.
    /// </summary>
    public class EquipmentMaintenanceSupplyIterationParameters : IterationParametersBase
    {

        public SupplyCostKind SupplyCostKind { get; set; }
    }
}
