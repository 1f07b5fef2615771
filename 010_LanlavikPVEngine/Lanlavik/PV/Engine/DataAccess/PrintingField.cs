namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Names of the fields the norm-crop and sales prints ask for (a filter's UsedFields) and of the columns their
    /// loaders return: each constant is its own name.
    /// </summary>
    public static class PrintingField
    {
        public const string CULT_NORME_BES_P = "CULT_NORME_BES_P";
        public const string CULT_NORME_BES_PLOT_PER_N = "CULT_NORME_BES_PLOT_PER_N";
        public const string CULT_NORME_BES_PLOT_PER_P = "CULT_NORME_BES_PLOT_PER_P";
        public const string CULT_NORME_BES_PPF_N = "CULT_NORME_BES_PPF_N";
        public const string CULT_NORME_MEME_VAL = "CULT_NORME_MEME_VAL";
        public const string CULT_NORME_RDT_OBJ_PPF = "CULT_NORME_RDT_OBJ_PPF";
        public const string CULT_NORME_RDT_PERSO = "CULT_NORME_RDT_PERSO";
        public const string CULT_NORME_RDT_STD = "CULT_NORME_RDT_STD";
        public const string CULT_NORME_SURF = "CULT_NORME_SURF";
        public const string PR_FACTURE_VENTE_CONV_UNITE_PLUS_IMPORTANTE = "PR_FACTURE_VENTE_CONV_UNITE_PLUS_IMPORTANTE";
        public const string PR_FACTURE_VENTE_UNITE_PLUS_IMPORTANTE = "PR_FACTURE_VENTE_UNITE_PLUS_IMPORTANTE";
        public const string PR_NBRE_FACTURE_VENTE = "PR_NBRE_FACTURE_VENTE";
    }
}
