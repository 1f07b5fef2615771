namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table RestrictionActiveSubstanceGroup, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class RestrictionActiveSubstanceGroup
    {
        public const string FK_RestrictionActiveSubstanceGroup_Crop_CropId = "FK_RestrictionActiveSubstanceGroup_Crop_CropId";
    }
}
