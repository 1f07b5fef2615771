using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported PreviousUndersownPlot label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class PreviousUndersownPlotRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public Guid? FarmId { get; set; }

        public Guid? HarvestYearId { get; set; }

        public Guid? PlotId { get; set; }
    }
}
