namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Parts of the fertilisation plots a load brings (one bit a part). The first commit names the parts but gives no
    /// numbers: one bit each is chosen here; the upper-case names of the fertilisation printing are the same parts.
    /// </summary>
    [System.Flags]
    public enum FertiPlotInfoLevels
    {
        None = 0,
        Description = 1 << 0,
        FertiPlotDescription = 1 << 1,
        Light = 1 << 2,
        Plot = 1 << 3,
        PlotsBase = 1 << 4,
        PlotCrop = 1 << 5,
        PlotActions = 1 << 6,
        Actions = 1 << 7,
        ActionsLight = 1 << 8,
        ActionStatistics = 1 << 9,
        ActionDiagnosis = 1 << 10,
        Results = 1 << 11,
        OAD = 1 << 12,
        MainInfo = 1 << 13,
        LoadPlotData = 1 << 14,
        LoadDiagnosisData = 1 << 15,
        LoadAgronomicData = 1 << 16,
        FertiPlotAdviceInfo = 1 << 17,
        FertiPlotCropList = 1 << 18,
        FertiPlotAndResidues = 1 << 19,
        FertiPlot = 1 << 20,
        Element = 1 << 21,
        Surface = 1 << 22,
        Comment = 1 << 23,
        Basic = 1 << 24,
        Base = 1 << 25,
        Alrarix = 1 << 26,
        FERTIPLOTDESCRIPTIONISLET = 1 << 27,
        FERTIPLOTDESCRIPTIONEXPLOITFARM = 1 << 28,
        FERTIPLOTDESCRIPTIONCROPS = 1 << 29,
        FERTIPLOTDESCRIPTION = FertiPlotDescription,
        ACTIONS = Actions,
        All = Description | FertiPlotDescription | Light | Plot | PlotsBase | PlotCrop | PlotActions | Actions | ActionsLight | ActionStatistics | ActionDiagnosis | Results | OAD | MainInfo | LoadPlotData | LoadDiagnosisData | LoadAgronomicData | FertiPlotAdviceInfo | FertiPlotCropList | FertiPlotAndResidues | FertiPlot | Element | Surface | Comment | Basic | Base | Alrarix | FERTIPLOTDESCRIPTIONISLET | FERTIPLOTDESCRIPTIONEXPLOITFARM | FERTIPLOTDESCRIPTIONCROPS
    }
}
