using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported PlotCadastralPlot label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class PlotCadastralPlotRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public Guid? CadastralPlotId { get; set; }

        public string CodeDGC { get; set; }

        public Guid? FarmId { get; set; }

        public Guid? PlotId { get; set; }
    }
}
