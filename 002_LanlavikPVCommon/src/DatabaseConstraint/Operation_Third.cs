namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Operation_Third, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Operation_Third
    {
        public const string FK_Operation_Third_Third_ThirdId = "FK_Operation_Third_Third_ThirdId";
    }
}
