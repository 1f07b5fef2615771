namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Supply, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Supply
    {
        public const string FK_Supply_Image_ImageId = "FK_Supply_Image_ImageId";
        public const string FK_Supply_Supply_NationalSupplyId = "FK_Supply_Supply_NationalSupplyId";
        public const string FK_Supply_Unit_PurchaseUnitId = "FK_Supply_Unit_PurchaseUnitId";
        public const string FK_Supply_Unit_UnitId = "FK_Supply_Unit_UnitId";
    }
}
