using System;

namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>A reference line of guidance (PV.ReferenceLine): the line the passes of a plot follow, with the widths and counts of its sequencing.</summary>
    public class ReferenceLine
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public DateTime Date { get; set; }

        public Guid MapObjectId { get; set; }

        /// <summary>Guidance the line belongs to; null for a free line.</summary>
        public Guid? GuidanceId { get; set; }

        public Guid? PlotId { get; set; }

        public Guid RefLineAcquisitionId { get; set; }

        /// <summary>1 when the line is the current one of its guidance (PV.ReferenceLine.CurrentRefLine).</summary>
        public short IsCurrentRefLine { get; set; }

        public ReferenceLineMode Mode { get; set; }

        public decimal EquipmentWidth { get; set; }

        public SequencingMode SequencingMode { get; set; }

        public int SequencingCount { get; set; }

        public int SequencingFirstNumber { get; set; }

        public decimal SequencingOffset { get; set; }

        public int SequencingOneCount { get; set; }

        public int SequencingTwoCount { get; set; }

        public decimal SequencingToolOneWidth { get; set; }

        public decimal SequencingToolTwoWidth { get; set; }
    }
}
