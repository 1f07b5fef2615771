namespace Lanlavik.PV.Common.Import
{
    /// <summary>Filter of the imports: those selected for a concept (None: all), the user's computed rights applied or not.</summary>
    public class LookupImportFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public Concept ConceptId { get; set; }

        public bool ApplyRights { get; set; }
    }
}
