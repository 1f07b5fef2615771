using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported Support label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class SupportRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public Guid? FarmId { get; set; }

        public Guid? HarvestYearId { get; set; }

        public string PlotCode { get; set; }

        public Guid? PlotId { get; set; }

        public Guid? SupportId { get; set; }
    }
}
