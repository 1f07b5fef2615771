namespace Lanlavik.PV.Engine.Diagnosis
{
    /// <summary>The level of a diagnosis message (PV.Diagnosis.DiagnosisInfoLevelId).</summary>
    public enum DiagnosisInfoLevel
    {
        Information = 1,
        Warning = 2,
        Error = 3,
        Precision = 4,
        /// <summary>A finding that stops the decision tool (Mileos) from being used.</summary>
        Blocking = 5,
        /// <summary>A finding that lets the decision tool (Mileos) run.</summary>
        NonBlocking = 6
    }
}
