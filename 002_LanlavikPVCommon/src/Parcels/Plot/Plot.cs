namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A plot (PV.Plot) as the queries name its columns.</summary>
    public class Plot
    {
        public System.Guid? FarmId { get; set; }

        public System.Guid? HarvestYearId { get; set; }

        public System.Guid Id { get; set; }

        public System.Guid? VarietyId { get; set; }
    }
}
