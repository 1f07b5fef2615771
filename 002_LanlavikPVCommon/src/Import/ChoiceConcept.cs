namespace Lanlavik.PV.Common.Import
{
    /// <summary>A concept of an import/export task and whether the settings choose it (PV.IEConceptSettingsData).</summary>
    public class ChoiceConcept
    {
        public Concept IEConcept { get; set; }

        public bool IsChosen { get; set; }
    }
}
