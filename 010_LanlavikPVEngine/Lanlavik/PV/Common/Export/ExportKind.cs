namespace Lanlavik.PV.Common.Export
{
    /// <summary>
    /// Kind of a regulatory export, kept as PV.ExportHistory.ExportKindId. The first commit does not give the
    /// numbers of the rows; they are chosen here in name order from 1.
    /// </summary>
    public enum ExportKind
    {
        Undefined = 0,
        ExportMeteo = 1,
        ExportPlotElmid = 2,
        GenericXMLPAC = 3,
        PAC_BIO = 4,
        PAC_Concordance_Cultures = 5,
        PAC_Intra_Parcelles = 6,
        PAC_Resultats_Parcelles = 7,
        PAC_Resultats_Parcelles_Cultures = 8,
        PAC_Resultats_ozzl = 9,
        PARC_ASC_InputActions = 10,
        PARC_ASC_InputWorkPlan = 11,
        PARC_ASC_OutputFarmExploitation = 12,
        PARC_SC3_PRO = 13
    }
}
