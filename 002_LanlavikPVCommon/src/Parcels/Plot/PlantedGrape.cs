namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A planted grape (vine plot, PV.PlantedGrape) as the queries name its columns.</summary>
    public class PlantedGrape
    {
        public System.Guid? ClaimId { get; set; }

        public System.Guid? CutKindId { get; set; }

        public System.Guid? GrassingKindId { get; set; }

        public System.Guid? NamingId { get; set; }

        public System.Guid? PlotId { get; set; }

        public System.Guid? RootstockId { get; set; }

        public System.Guid? SituationId { get; set; }

        public System.Guid? TrellisingKindId { get; set; }
    }
}
