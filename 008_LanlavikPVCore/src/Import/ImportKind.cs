namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// The fixed imports the import command offers (its parameter, besides a concept): each opens the import wizard on a
    /// concept with a fixed import task (IECommand.ChoiceConcept: PAC, ASC and XML declarations, farm and plot
    /// information, owners, reference and weather data, invoices, the eLMID map import...). The numbers are chosen here.
    /// </summary>
    public enum ImportKind
    {
        None = 0,
        ActionPac = 1,
        IntraPlotPac = 2,
        FarmPac = 3,
        IntraPAC_IntraSecteurPAC = 4,
        ActionASC = 5,
        ActionPacWithPacKp = 6,
        FarmAsc = 7,
        FarmInfo = 8,
        IntraPAC_IntraSecteurPAC_ASC = 9,
        Owner = 10,
        ReferenceData = 11,
        Meteorological = 12,
        FarmInformationPlots_OADFertilizingIssue = 13,
        ActionWithIntraPlot = 14,
        ActionXmlPac = 15,
        FarmXmlPac = 16,
        XmlPAC_Generic = 17,
        XmlPAC_Generic_Kupuna = 18,
        XmlBIO = 19,
        IntraPlotData = 20,
        IntraPlotValorizations = 21,
        InvoiceInformation = 22,
        BillComputerGenerated = 23,
        BillComputerGeneratedFull = 24,
        ELMID = 25,
        ALRARIXFarm = 26,
        ALRARIXPlot = 27,
        SYCLAProductCatalog = 28,
        SYCLAdataTranslation = 29
    }
}
