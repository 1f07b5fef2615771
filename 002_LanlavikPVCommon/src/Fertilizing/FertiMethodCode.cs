namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Codes of the fertilization calculation methods (PV.FertiMethod.Code), as the prints and the rules compare
    /// them with the codes read from the database.
    /// </summary>
    public static class FertiMethodCode
    {
        public const string Autre_F = "Autre_F";

        public const string Autre_F_CaO = "Autre_F_CaO";

        public const string Autre_F_Inter_Ca = "Autre_F_Inter_Ca";

        public const string Autre_F_Inter_K = "Autre_F_Inter_K";

        public const string Autre_F_Inter_Mg = "Autre_F_Inter_Mg";

        public const string Autre_F_Inter_N = "Autre_F_Inter_N";

        public const string Autre_F_Inter_P = "Autre_F_Inter_P";

        public const string Autre_F_Inter_S = "Autre_F_Inter_S";

        public const string Autre_F_K = "Autre_F_K";

        public const string Autre_F_MG = "Autre_F_MG";

        public const string Autre_F_P = "Autre_F_P";

        public const string Autre_F_S = "Autre_F_S";

        public const string BRET = "BRET";

        public const string CAPSW = "CAPSW";

        public const string CAUPrairieBret = "CAUPrairieBret";

        public const string CAUPrairieCER = "CAUPrairieCER";

        public const string CAUPrairieGE = "CAUPrairieGE";

        public const string CAUPrairieLor = "CAUPrairieLor";

        public const string CAUPrairieMC = "CAUPrairieMC";

        public const string CAUPrairieNSNPC = "CAUPrairieNSNPC";

        public const string CaO = "CaO";

        public const string Forfaitaire = "Forfaitaire";

        public const string ForfaitaireBRET = "ForfaitaireBRET";

        public const string GBRET_DEROBEE = "GBRET_DEROBEE";

        public const string GBRET_FORFAITAIRE = "GBRET_FORFAITAIRE";

        public const string GBRET_GC = "GBRET_GC";

        public const string GBRET_LEGINDUST = "GBRET_LEGINDUST";

        public const string GBRET_PRAIRIE = "GBRET_PRAIRIE";

        public const string HNORMANDIE = "HNORMANDIE";

        public const string LOR = "LOR";

        public const string MRA = "MRA";

        public const string MSW = "MSW";

        public const string NF = "NF";

        public const string PCN = "PCN";

        public const string UnknownMethod = "UnknownMethod";

        /// <summary>
        /// The label of a method code shown with the ferti results: the application's text of the key
        /// "Core.Fertilizing.FertiMethod." followed by the code (none without a code); where the inclusive (flat) dose
        /// was modified by the user, the text of "Core.Fertilizing.FertiMethod.InclusiveDoseModified" follows it.
        /// </summary>
        public static string GetFertiMethodName(string methodCode, bool? isInclusiveDoseModified = null)
        {
            if (string.IsNullOrEmpty(methodCode))
                return string.Empty;

            string name = Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.FertiMethod." + methodCode);
            if (isInclusiveDoseModified == true)
                name += " " + Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.FertiMethod.InclusiveDoseModified");
            return name;
        }
    }
}
