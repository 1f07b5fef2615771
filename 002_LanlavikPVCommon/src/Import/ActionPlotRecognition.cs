using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported ActionPlot label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class ActionPlotRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }
    }
}
