namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A kind of agro-ecological infrastructure (IAE) a plot can be declared as in its PAC data.</summary>
    public class LookupIAEKind
    {
        public int Id { get; set; }

        /// <summary>False when the kind is hidden (no longer offered).</summary>
        public bool IsVisible { get; set; }

        public string Name { get; set; }

        /// <summary>Coefficient applied to the element's length or surface.</summary>
        public decimal Coefficient { get; set; }

        public Lanlavik.PV.Common.Map.ObjectKind ObjectKind { get; set; }

        public SIEKindSheet SIEKindSheet { get; set; }

        public System.Guid UnitId { get; set; }
    }
}
