using System;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The display settings of the plot synthesis of a third (PV.PlotSynthesisSettings).</summary>
    public class PlotSynthesisSettings
    {
        public Guid Id { get; set; }

        public AmountKind AmountKind { get; set; }

        public ChartKind ChartKind { get; set; }

        public OperationGroupingKind OperationGroupingKind { get; set; } = OperationGroupingKind.OperationKind;

        public OperationDisplayedDataKind OperationDisplayedDataKind { get; set; } = OperationDisplayedDataKind.Time;
    }
}
