namespace Lanlavik.PV.Common.Import
{
    /// <summary>A concept whose items an import associates with the file's labels, as a lookup list shows it.</summary>
    public class LookupAssociableConcept
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
