namespace Lanlavik.PV.Engine.Diagnosis
{
    /// <summary>Where a diagnosis is asked from (screen, save, print); it chooses the settings that switch
    /// diagnoses on and the wording of the phyto messages.</summary>
    public enum DiagnosisContext
    {
        None = 0,
        Action,
        ActionList,
        ActionPlanning,
        AllTabSameScale,
        Application,
        Assolement,
        FieldList,
        GridSearchResult,
        Input,
        InputPane,
        InputPlot,
        MethodsSummary,
        PhytoInterventionPlotZnt,
        Plot,
        PlotCrop,
        PlotWindow,
        PrintingDiagnosis,
        Save,
        Total,
        UICore,
        ValidateActionView
    }
}
