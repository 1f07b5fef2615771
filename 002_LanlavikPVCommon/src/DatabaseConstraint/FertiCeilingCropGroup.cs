namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table FertiCeilingCropGroup, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class FertiCeilingCropGroup
    {
        public const string FK_FertiCeilingCropGroup_FertiCeiling_FertiCeilingId = "FK_FertiCeilingCropGroup_FertiCeiling_FertiCeilingId";
    }
}
