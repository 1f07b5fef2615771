using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using System;

namespace Lanlavik.PV.Core.Parcels.Plot.OverlapCorrection
{
    /// <summary>
    /// Impossible means no correction can be applied; Uncorrected and Corrected follow whether the
    /// correction has been accepted.
    /// </summary>
    public enum CorrectionStates
    {
        Impossible,
        Uncorrected,
        Corrected,
        /// <summary>Not yet decided (the islet extension leaves such plots out of its validation and save).</summary>
        Undetermined
    }

    /// <summary>
    /// A plot geometry going through overlap correction: the original geometry and label position
    /// are kept so the change can be reverted, and Proposed is the suggestion before it is accepted
    /// into Corrected.
    /// </summary>
    public interface IOverlapCorrectable
    {
        Guid MapObjectId { get; }
        bool IsSelected { get; }

        bool Updated { get; set; }

        GeometryBase Original { get; set; }
        LabelPosition OriginalLabelPosition{ get; set; }

        GeometryBase Corrected { get; set; }
        GeometryBase Proposed { get; set; }

        CorrectionStates State { get; set; }

        /// <summary>
        /// Area of the corrected geometry.
        /// </summary>
        double CorrectedArea { get; set; }
    }  
}
