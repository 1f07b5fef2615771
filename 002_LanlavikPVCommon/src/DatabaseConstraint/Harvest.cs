namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Harvest, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Harvest
    {
        public const string FK_Harvest_Unit_UnitId = "FK_Harvest_Unit_UnitId";
    }
}
