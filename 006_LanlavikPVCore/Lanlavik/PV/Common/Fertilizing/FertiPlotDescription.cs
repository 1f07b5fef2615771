using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Fertilizing data of a plot: the crops, the start of the nitrogen balance (per crop family: cereals, canola,
    /// lin), the soil's CEC, and the result of each element.
    /// </summary>
    public class FertiPlotDescription
    {
        /// <summary>Ferti crop code the plot had before its crop was changed.</summary>
        public string OldCropCode { get; set; }

        public decimal? CEC { get; set; }

        #region Start of the nitrogen balance

        /// <summary>Development level at the start of the balance (a FertiNBalanceStartDevelopmentLevel data value).</summary>
        public int? NBalanceStartDevelopmentId { get; set; }

        public FertiDataSourceKind CerealsNBalanceStartNAbsKind { get; set; }

        public FertiDataSourceKind CanolaNBalanceStartNAbsKind { get; set; }

        public FertiDataSourceKind LinNBalanceStartNAbsKind { get; set; }

        public decimal? NAbsorbedCereals { get; set; }

        public int? NumberOfTillersId { get; set; }

        public decimal? NBalanceStartDensity { get; set; }

        public decimal? NAbsorbedCanola { get; set; }

        public decimal? CanolaFreshWeightBegWinter { get; set; }

        public decimal? CanolaFreshWeightEndWinter { get; set; }

        public decimal? NAbsorbedLin { get; set; }

        public int? LinNBalanceStartDevelopmentId { get; set; }

        #endregion

        #region Results per element

        public FertiPlotNResult FertiPlotNResult { get; set; }

        public FertiPlotPResult FertiPlotPResult { get; set; }

        public FertiPlotKResult FertiPlotKResult { get; set; }

        public FertiPlotMGResult FertiPlotMGResult { get; set; }

        public FertiPlotSResult FertiPlotSResult { get; set; }

        public FertiPlotCaOResult FertiPlotCaOResult { get; set; }

        #endregion

        // Crops of the plot at each level (PlotCropInfoLevels), as the fertilizing helper collects them.
        public Guid? CropId { get; set; }

        public Guid? PreviousCropId { get; set; }

        public Guid? PenultimateCropId { get; set; }

        public Guid? UndersownCropId { get; set; }

        public Guid? PreviousUndersownCropId { get; set; }

        public Guid? NextCropId { get; set; }

        public Guid? PostNextCropId { get; set; }

        public Guid? NextUndersownCropId { get; set; }

        public Guid? PlotCropId { get; set; }
    }
}
