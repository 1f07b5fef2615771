namespace Lanlavik.PV.Common.Export
{
    /// <summary>
    /// Kind of a regulatory export, kept as PV.ExportHistory.ExportKindId. The first commit does not give the
    /// numbers of the rows; they are chosen here.
    /// </summary>
    public enum ExportKind
    {
        Empty = 0,
        Undefined = Empty,
        PAC = 1,
        PARC = 2,
        GenericXMLPAC = 3,
        ZNT = 4,
        LOADPhyto = 5,
        FOADPhyto = 6,
        ExportPlotElmid = 7,
        ExportMeteo = 8,
        PAC_BIO = 9,
        PAC_Concordance_Cultures = 10,
        PAC_Intra_Parcelles = 11,
        PAC_Resultats_Parcelles = 12,
        PAC_Resultats_Parcelles_Cultures = 13,
        PAC_Resultats_ozzl = 14,
        PARC_ASC_InputActions = 15,
        PARC_ASC_InputWorkPlan = 16,
        PARC_ASC_OutputFarmExploitation = 17,
        PARC_SC3_PRO = 18
    }
}
