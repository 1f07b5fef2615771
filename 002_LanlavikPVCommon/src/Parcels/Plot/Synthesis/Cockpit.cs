namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The plot synthesis cockpit: the crops' economics, the harvests and the operations.</summary>
    public class Cockpit
    {
        public CropEconomic CropEconomic { get; set; }

        public HarvestCockpit HarvestCockpit { get; set; }

        public OperationItem OperationItem { get; set; }
    }
}
