namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table PrintingZone, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class PrintingZone
    {
        public const string FK_PrintingZone_Farm_FarmId = "FK_PrintingZone_Farm_FarmId";
    }
}
