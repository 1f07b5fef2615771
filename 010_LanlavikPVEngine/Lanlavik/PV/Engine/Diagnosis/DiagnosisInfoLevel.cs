namespace Lanlavik.PV.Engine.Diagnosis
{
    /// <summary>The level of a diagnosis message (PV.Diagnosis.DiagnosisInfoLevelId).</summary>
    public enum DiagnosisInfoLevel
    {
        Information = 1,
        Warning = 2,
        Error = 3,
        Precision = 4
    }
}
