namespace Lanlavik.PV.Common.Diagnosis
{
    /// <summary>What started a specification diagnosis; its number is sent to the diagnosis service (DiagOrigin).</summary>
    public enum SpecificationDiagnosisOriginKinds
    {
        Action = 1,
        Execution = 2,
        FromParcelleDiag = 3,
        EverywhereInPazel = 4
    }
}
