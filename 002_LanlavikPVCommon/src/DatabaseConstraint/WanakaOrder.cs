namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table WanakaOrder, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class WanakaOrder
    {
        public const string FK_WanakaOrder_Farm_FarmId = "FK_WanakaOrder_Farm_FarmId";
    }
}
