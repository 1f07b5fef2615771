namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Motivation, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Motivation
    {
        public const string FK_Motivation_Motivation_ReferentialMotivationId = "FK_Motivation_Motivation_ReferentialMotivationId";
    }
}
