/*
 * Names the foreign keys of table Plot, each string equal to its constant's name, for exact
 * comparison with a reported constraint name.
 */
namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Plot, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Plot
    {
        public const string FK_Plot_City_CityId = "FK_Plot_City_CityId";
        /// <summary>
        /// Crop is referenced twice, by CropId and by NextCropId.
        /// </summary>
        public const string FK_Plot_Crop_CropId = "FK_Plot_Crop_CropId";
        public const string FK_Plot_Crop_NextCropId = "FK_Plot_Crop_NextCropId";
        public const string FK_Plot_Farm_FarmId = "FK_Plot_Farm_FarmId";
        public const string FK_Plot_Image_ImageId = "FK_Plot_Image_ImageId";
        public const string FK_Plot_Islet_IsletId = "FK_Plot_Islet_IsletId";
        /// <summary>
        /// Two keys refer back to Plot itself, through MainPlotId and PreviousPlotId.
        /// </summary>
        public const string FK_Plot_Plot_MainPlotId = "FK_Plot_Plot_MainPlotId";
        public const string FK_Plot_Plot_PreviousPlotId = "FK_Plot_Plot_PreviousPlotId";
        public const string FK_Plot_SoilAnalysis_SoilAnalysisId = "FK_Plot_SoilAnalysis_SoilAnalysisId";
        public const string FK_Plot_SoilKind_SoilKindId = "FK_Plot_SoilKind_SoilKindId";
        /// <summary>
        /// Unit is referenced twice, once for the surface unit and once for the yield unit.
        /// </summary>
        public const string FK_Plot_Unit_SurfaceUnitId = "FK_Plot_Unit_SurfaceUnitId";
        public const string FK_Plot_Unit_YieldUnitId = "FK_Plot_Unit_YieldUnitId";
        public const string FK_Plot_Variety_VarietyId = "FK_Plot_Variety_VarietyId";
    }
}
