namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table ActiveSubstanceCeiling, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class ActiveSubstanceCeiling
    {
        public const string FK_ActiveSubstanceCeiling_Crop_CropId = "FK_ActiveSubstanceCeiling_Crop_CropId";
    }
}
