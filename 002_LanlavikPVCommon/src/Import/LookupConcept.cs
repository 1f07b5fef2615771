namespace Lanlavik.PV.Common.Import
{
    /// <summary>A concept an import/export can be customised for (PV_System.IEConcept), as a lookup list shows it.</summary>
    public class LookupConcept
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>True when an import may update the concept's existing items.</summary>
        public bool CanIEUpdate { get; set; }
    }
}
