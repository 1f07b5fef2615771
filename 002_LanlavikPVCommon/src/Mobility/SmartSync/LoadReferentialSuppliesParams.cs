namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>A smartphone's search in the referential supplies.</summary>
    public class LoadReferentialSuppliesParams
    {
        public LoadReferentialSuppliesSpecificParams SpecificParams { get; set; }
    }
}
