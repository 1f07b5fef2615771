namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// The functions (rights) the smartphone diagnoses ask the function manager for, known by their name as the computed
    /// functions are (FunctionManagerConstants): whether the specification diagnosis may use the values it is started
    /// with (a user without the right in write skips the specification diagnosis).
    /// </summary>
    public static class DiagnosisFunctionsCode
    {
        public const string SpecificationDiagnosisValuesINI = "SpecificationDiagnosisValuesINI";
    }
}
