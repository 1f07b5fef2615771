namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table AverageLivestock_Fertilizer, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class AverageLivestock_Fertilizer
    {
        public const string FK_AverageLivestock_Fertilizer_Fertilizer_FertilizerId = "FK_AverageLivestock_Fertilizer_Fertilizer_FertilizerId";
    }
}
