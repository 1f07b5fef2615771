namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Where the monthly rainfall of a fertilizing plot comes from (PV.FertiPlot.PluvioDataSourceKindId). UndefinedSource is
    /// stored as NULL.
    /// </summary>
    public enum PluvioDataSourceKind
    {
        None = 0,
        NotInitialized = 1,
        Manual = 2,
        Anonymized = 3,
        ArvalisMeteoFrance20022017 = 4,
        ArvalisMeteoFrance20022022 = 5,
        GlobalDefaultValue = 6,
        PreviousFertiPlot = 7,
        TeleIrrigationPlot = 8,
        RMT = 9,
        UndefinedSource = 10
    }
}
