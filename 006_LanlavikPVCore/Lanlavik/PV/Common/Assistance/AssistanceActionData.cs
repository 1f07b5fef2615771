namespace Lanlavik.PV.Common.Assistance
{
    /// <summary>The data of the assistance screen, one block per assistance action. The blocks the service fills in place
    /// (the mismatched actions, the action thresholds) are never null.</summary>
    public class AssistanceActionData
    {
        public ActionPlotHarvestYearMismatch ActionPlotHarvestYearMismatch { get; set; } = new ActionPlotHarvestYearMismatch();

        public RenameUser RenameUser { get; set; }

        public RenameFarmGroup RenameFarmGroup { get; set; }

        public DeletePhytoUse DeletePhytoUse { get; set; }

        public UpdateActionThreshold UpdateActionThreshold { get; set; } = new UpdateActionThreshold();

        public UpdateThreshold UpdateThreshold { get; set; } = new UpdateThreshold();

        public AssociatePreviousPlot AssociatePreviousPlot { get; set; } = new AssociatePreviousPlot();

        public UpdateOldRefPhyto UpdateOldRefPhyto { get; set; } = new UpdateOldRefPhyto();
    }
}
