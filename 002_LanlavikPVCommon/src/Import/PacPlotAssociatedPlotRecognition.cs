using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported PacPlotAssociatedPlot label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class PacPlotAssociatedPlotRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public Guid? FarmId { get; set; }

        public Guid? HarvestYearId { get; set; }

        public string IsletCode { get; set; }

        public string PacPlotCode { get; set; }
    }
}
