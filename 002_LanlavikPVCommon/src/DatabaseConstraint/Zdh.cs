namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Zdh, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Zdh
    {
        public const string FK_Zdh_Farm_FarmId = "FK_Zdh_Farm_FarmId";
    }
}
