namespace Lanlavik.PV.Common.Import
{
    /// <summary>Filter of the imports: those selected for a concept (None: all), the user's computed rights applied or not.</summary>
    public class LookupImportFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public Concept ConceptId { get; set; }

        public bool ApplyRights { get; set; }

        /// <summary>The file extension the imports must read, with its leading dot (".csv"; null: every format).</summary>
        public string Extension { get; set; }
    }
}
