using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported Plot label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class PlotRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string CadastralPlotDGC { get; set; }

        public string Code { get; set; }

        public string CodeSiexCrop { get; set; }

        public short? CuadernoPlotKind { get; set; }

        public DateTime? DGCCropBeginDate { get; set; }

        public string ExternalId { get; set; }

        /// <summary>The farm of the plot (Guid.Empty: not given; the association then takes the plot's).</summary>
        public Guid FarmId { get; set; }

        public Guid? HarvestYearId { get; set; }

        public DateTime? HarvestingDate { get; set; }

        public string IsletCode { get; set; }

        public string Name { get; set; }

        public string PACNumber { get; set; }

        public Guid? PlotId { get; set; }

        public DateTime? SowingDate { get; set; }

        public string Traceability { get; set; }

        public Guid? VarietyId { get; set; }
    }
}
