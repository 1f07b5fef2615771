using Lanlavik.PV.Common.Economic;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the EquipmentMaintenanceFarmLabor iteration, set by the reporting request before the print.
    /// </summary>
    public class EquipmentMaintenanceFarmLaborIterationParameters : IterationParametersBase
    {

        public SupplyCostKind SupplyCostKind { get; set; }
    }
}
