namespace Lanlavik.PV.Common.Export
{
    /// <summary>A concept an export writes (a row of PV.IE_Concept).</summary>
    public class ExportConcept
    {
        public Concept Concept { get; set; }
    }
}
