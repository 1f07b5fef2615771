namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Equipment, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Equipment
    {
        public const string FK_Equipment_Company_CompanyId = "FK_Equipment_Company_CompanyId";
        public const string FK_Equipment_FarmGroup_FarmGroupId = "FK_Equipment_FarmGroup_FarmGroupId";
        public const string FK_Equipment_Image_ImageId = "FK_Equipment_Image_ImageId";
        public const string FK_Equipment_Unit_CapacityUnitId = "FK_Equipment_Unit_CapacityUnitId";
    }
}
