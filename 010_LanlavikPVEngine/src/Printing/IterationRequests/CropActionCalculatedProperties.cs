/*
 * Carries one crop action's computed report values: drench volume per hectare, maximum DAR and
 * that value plus one, and three joined order lists.
 */
namespace Lanlavik.PV.Engine.Printing.IterationRequests;

public class CropActionCalculatedProperties
{
    public decimal DrenchVolumeByHa { get; set; }

    public int MaxDar { get; set; }

    public int MaxDar1 { get; set; }

    public string FarmLaborOrder { get; set; }

    public string EquipmentOrder { get; set; }

    public string CadastralPlotOrder { get; set; }
}
