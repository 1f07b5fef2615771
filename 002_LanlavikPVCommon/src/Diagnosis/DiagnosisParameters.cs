namespace Lanlavik.PV.Common.Diagnosis
{
    /// <summary>How the diagnosis of an action input runs: whether the specification diagnosis is active on the screen
    /// it was opened from, and which screen that is.</summary>
    public class DiagnosisParameters
    {
        public bool IsSpecificationDiagnosisActive { get; set; }

        public ModuleOrigin Origin { get; set; }
    }
}
