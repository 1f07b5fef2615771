namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table EffluentStock, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class EffluentStock
    {
        public const string FK_EffluentStock_Farm_FarmId = "FK_EffluentStock_Farm_FarmId";
        public const string FK_EffluentStock_Fertilizer_FertilizerId = "FK_EffluentStock_Fertilizer_FertilizerId";
        public const string FK_EffluentStock_HarvestYear_HarvestYearId = "FK_EffluentStock_HarvestYear_HarvestYearId";
    }
}
