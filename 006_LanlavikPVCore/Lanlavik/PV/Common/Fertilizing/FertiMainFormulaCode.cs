namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Codes of the main formulas of the fertilizing methods (PV_System.FertiMainFormula.Code) the rules compare with.
    /// The list's rows are not in the first commit: each code the callers name stands here for itself.
    /// </summary>
    public static class FertiMainFormulaCode
    {
        public const string F_X_Autre_F = "F_X_Autre_F";

        public const string F_X_Autre_F_Ca = "F_X_Autre_F_Ca";

        public const string F_X_Autre_F_Inter_Ca = "F_X_Autre_F_Inter_Ca";

        public const string F_X_Autre_F_Inter_K = "F_X_Autre_F_Inter_K";

        public const string F_X_Autre_F_Inter_Mg = "F_X_Autre_F_Inter_Mg";

        public const string F_X_Autre_F_Inter_N = "F_X_Autre_F_Inter_N";

        public const string F_X_Autre_F_Inter_P = "F_X_Autre_F_Inter_P";

        public const string F_X_Autre_F_Inter_S = "F_X_Autre_F_Inter_S";

        public const string F_X_Autre_F_K = "F_X_Autre_F_K";

        public const string F_X_Autre_F_MG = "F_X_Autre_F_MG";

        public const string F_X_Autre_F_N = "F_X_Autre_F_N";

        public const string F_X_Autre_F_P = "F_X_Autre_F_P";

        public const string F_X_Autre_F_S = "F_X_Autre_F_S";

        public const string F_X_CAUCAPSW = "F_X_CAUCAPSW";

        public const string F_X_CAUMSW = "F_X_CAUMSW";

        public const string F_X_CAUPrairie = "F_X_CAUPrairie";

        public const string F_X_CaO = "F_X_CaO";

        public const string F_X_Forfaitaire = "F_X_Forfaitaire";

        public const string F_X_GBRET_DEROBEE = "F_X_GBRET_DEROBEE";

        public const string F_X_GBRET_FORFAITAIRE = "F_X_GBRET_FORFAITAIRE";

        public const string F_X_GBRET_GC = "F_X_GBRET_GC";

        public const string F_X_GBRET_LEGINDUST = "F_X_GBRET_LEGINDUST";

        public const string F_X_GBRET_PRAIRIE = "F_X_GBRET_PRAIRIE";

        public const string F_X_K = "F_X_K";

        public const string F_X_LOR = "F_X_LOR";

        public const string F_X_MG = "F_X_MG";

        public const string F_X_MRA = "F_X_MRA";

        public const string F_X_NF = "F_X_NF";

        public const string F_X_P = "F_X_P";

        public const string F_X_PCN = "F_X_PCN";

        public const string F_X_S = "F_X_S";

        /// <summary>True when the code is one of the main formulas above (a method whose formula the engine can run).</summary>
        public static bool IsAvailable(string code)
        {
            return code != null && typeof(FertiMainFormulaCode).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                .Any(field => field.IsLiteral && code.Equals(field.GetRawConstantValue()));
        }
    }
}
