/*
 * Links a cadastral plot label read from an import, along with its register fields, to an optional
 * cadastral plot, business and plot harvest year.
 */
using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported CadastralPlot label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class CadastralPlotRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string CadastralOrder { get; set; }

        public Guid? CadastralPlotId { get; set; }

        public string CodeDGC { get; set; }

        public string Enclosure { get; set; }

        public string Locality { get; set; }

        public string PlanNumber { get; set; }

        public Guid? PlotHarvestYearId { get; set; }

        public string ProvincialRegisterNumber { get; set; }

        public string Section { get; set; }

        public string TaxSubsystem { get; set; }
    }
}
