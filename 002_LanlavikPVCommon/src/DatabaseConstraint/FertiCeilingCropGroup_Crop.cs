namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table FertiCeilingCropGroup_Crop, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class FertiCeilingCropGroup_Crop
    {
        public const string FK_FertiCeilingCropGroup_Crop_Crop_CropId = "FK_FertiCeilingCropGroup_Crop_Crop_CropId";
        public const string FK_FertiCeilingCropGroup_Crop_FertiCeilingCropGroup_FertiCeilingCropGroupId = "FK_FertiCeilingCropGroup_Crop_FertiCeilingCropGroup_FertiCeilingCropGroupId";
    }
}
