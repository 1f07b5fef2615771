/*
 * Names the foreign keys of table FertiPlot, each string equal to its constant's name. A reported
 * constraint name can therefore be matched exactly and traced to the column it guards, which is
 * the last part of the name. The list runs alphabetically by referenced table, then by column.
 */
namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table FertiPlot, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class FertiPlot
    {
        public const string FK_FertiPlot_City_CityId = "FK_FertiPlot_City_CityId";
        /// <summary>
        /// Eight keys point at Crop: current, next, next undersown, penultimate, post-next,
        /// previous, previous undersown and undersown crop. Only the column part of the name tells
        /// them apart.
        /// </summary>
        public const string FK_FertiPlot_Crop_CropId = "FK_FertiPlot_Crop_CropId";
        public const string FK_FertiPlot_Crop_NextCropId = "FK_FertiPlot_Crop_NextCropId";
        public const string FK_FertiPlot_Crop_NextUndersownCropId = "FK_FertiPlot_Crop_NextUndersownCropId";
        public const string FK_FertiPlot_Crop_PenultimateCropId = "FK_FertiPlot_Crop_PenultimateCropId";
        public const string FK_FertiPlot_Crop_PostNextCropId = "FK_FertiPlot_Crop_PostNextCropId";
        public const string FK_FertiPlot_Crop_PreviousCropId = "FK_FertiPlot_Crop_PreviousCropId";
        public const string FK_FertiPlot_Crop_PreviousUndersownCropId = "FK_FertiPlot_Crop_PreviousUndersownCropId";
        public const string FK_FertiPlot_Crop_UndersownCropId = "FK_FertiPlot_Crop_UndersownCropId";
        public const string FK_FertiPlot_Farm_FarmId = "FK_FertiPlot_Farm_FarmId";
        public const string FK_FertiPlot_HarvestYear_HarvestYearId = "FK_FertiPlot_HarvestYear_HarvestYearId";
        public const string FK_FertiPlot_Plot_PlotId = "FK_FertiPlot_Plot_PlotId";
        public const string FK_FertiPlot_SoilAnalysis_SoilAnalysisId = "FK_FertiPlot_SoilAnalysis_SoilAnalysisId";
        public const string FK_FertiPlot_SoilKind_SoilKindId = "FK_FertiPlot_SoilKind_SoilKindId";
        /// <summary>
        /// Four keys point at Unit, for the penultimate, previous, residue and main yield units;
        /// again the column names the field.
        /// </summary>
        public const string FK_FertiPlot_Unit_PenultimateYieldUnitId = "FK_FertiPlot_Unit_PenultimateYieldUnitId";
        public const string FK_FertiPlot_Unit_PreviousYieldUnitId = "FK_FertiPlot_Unit_PreviousYieldUnitId";
        public const string FK_FertiPlot_Unit_ResidueYieldUnitId = "FK_FertiPlot_Unit_ResidueYieldUnitId";
        public const string FK_FertiPlot_Unit_YieldUnitId = "FK_FertiPlot_Unit_YieldUnitId";
        public const string FK_FertiPlot_Variety_VarietyId = "FK_FertiPlot_Variety_VarietyId";
    }
}
