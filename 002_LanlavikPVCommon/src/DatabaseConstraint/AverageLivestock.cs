namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table AverageLivestock, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class AverageLivestock
    {
        public const string FK_AverageLivestock_AnimalCategory_AnimalCategoryId = "FK_AverageLivestock_AnimalCategory_AnimalCategoryId";
        public const string FK_AverageLivestock_Farm_FarmId = "FK_AverageLivestock_Farm_FarmId";
        public const string FK_AverageLivestock_HarvestYear_HarvestYearId = "FK_AverageLivestock_HarvestYear_HarvestYearId";
    }
}
