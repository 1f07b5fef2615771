namespace Lanlavik.PV.Common.Assistance
{
    /// <summary>The action chosen on the assistance screen; each one but None shows its block of <see cref="AssistanceActionData"/>.</summary>
    public enum AssistanceAction
    {
        None = 0,

        RenameUser = 1,

        RenameFarmGroup = 2,

        UpdateThreshold = 3,

        UpdateActionThreshold = 4,

        ActionPlotHarvestYearMismatch = 5,

        AssociatePreviousPlot = 6,

        DeletePhytoUse = 7,

        UpdateOldRefPhyto = 8,

        UpdateNonRecImportDriftDose = 9
    }
}
