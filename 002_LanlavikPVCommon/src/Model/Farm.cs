namespace Lanlavik.PV.Common.Model
{
    /// <summary>A farm (PV.Farm) as the queries name its columns.</summary>
    public class Farm
    {
        public System.Guid? FarmGroupId { get; set; }

        public System.Guid? FarmId { get; set; }
    }
}
