namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table ActionHarvest, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class ActionHarvest
    {
        public const string FK_ActionHarvest_Harvest_HarvestId = "FK_ActionHarvest_Harvest_HarvestId";
    }
}
