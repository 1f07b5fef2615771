namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A kind of area where spreading is prohibited.</summary>
    public class SPEKind
    {
        public SPEKinds Kind { get; set; }

        public System.Guid SPEKindId { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }
    }
}
