namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>An operation kind in the legend of the operation synthesis, with its colour.</summary>
    public class OperationItemLegend
    {
        public int OperationKindId { get; set; }

        public string OperationName { get; set; }

        public int Color { get; set; }
    }
}
