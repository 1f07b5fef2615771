namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table DefaultFilterSettings_Farm, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class DefaultFilterSettings_Farm
    {
        public const string FK_DefaultFilterSettings_Farm_Farm_FarmId = "FK_DefaultFilterSettings_Farm_Farm_FarmId";
    }
}
