namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Crop, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Crop
    {
        public const string FK_Crop_Crop_NationalCropId = "FK_Crop_Crop_NationalCropId";
        public const string FK_Crop_Unit_UnitId = "FK_Crop_Unit_UnitId";
    }
}
