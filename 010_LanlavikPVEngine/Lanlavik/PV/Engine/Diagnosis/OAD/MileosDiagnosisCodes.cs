namespace Lanlavik.PV.Engine.Diagnosis.OAD
{
    /// <summary>
    /// Codes of the Mileos diagnoses (Diagnosis.Code). MILEO7 and MILEO10 are checked in code, the others by their
    /// stored procedures. Imported by a global using static in the project, as MileosDiagnosisManagerService names
    /// them unqualified.
    /// </summary>
    public static class MileosDiagnosisCodes
    {
        public const string DIAGNOSIS_MILEO4 = "MILEO4";
        public const string DIAGNOSIS_MILEO7 = "MILEO7";
        public const string DIAGNOSIS_MILEO10 = "MILEO10";
        public const string DIAGNOSIS_MILEO12 = "MILEO12";
        public const string DIAGNOSIS_MILEO13 = "MILEO13";
        public const string DIAGNOSIS_MILEO14 = "MILEO14";
        public const string DIAGNOSIS_MILEO15 = "MILEO15";
        public const string DIAGNOSIS_MILEO16 = "MILEO16";
        public const string DIAGNOSIS_MILEO17 = "MILEO17";
        public const string DIAGNOSIS_MILEO28 = "MILEO28";
    }
}
