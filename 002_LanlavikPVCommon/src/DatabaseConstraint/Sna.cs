namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Sna, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Sna
    {
        public const string FK_Sna_Farm_FarmId = "FK_Sna_Farm_FarmId";
    }
}
