namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Fertilizer, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Fertilizer
    {
        public const string FK_Fertilizer_FarmGroup_FarmGroupId = "FK_Fertilizer_FarmGroup_FarmGroupId";
    }
}
