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
        NonBlocking = 6,
        /// <summary>A PAC finding shown as a fatal alert.</summary>
        FatalAlert = 7,
        /// <summary>A PAC finding shown as an informative alert.</summary>
        InformativeAlert = 8,
        /// <summary>A decision-tool finding on the farm rather than on a plot field.</summary>
        Farm = 9,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        None = 10,
        Attention = 15,
        DiagnosticVisitUnAchieved = 11,
        DiagnosticVisitUnvalidated = 12,
        True = 14,
        /// <summary>The plot's phyto diagnosis of an excluded use (the number past the others).</summary>
        Exclusion = 16
    }
}
