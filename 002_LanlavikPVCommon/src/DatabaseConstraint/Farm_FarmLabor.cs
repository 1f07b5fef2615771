namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Farm_FarmLabor, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Farm_FarmLabor
    {
        public const string FK_Farm_FarmLabor_FarmLabor_FarmLaborId = "FK_Farm_FarmLabor_FarmLabor_FarmLaborId";
        public const string FK_Farm_FarmLabor_Farm_FarmId = "FK_Farm_FarmLabor_Farm_FarmId";
    }
}
