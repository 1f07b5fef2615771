namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table ExternalThird, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class ExternalThird
    {
        public const string FK_ExternalThird_Company_CompanyId = "FK_ExternalThird_Company_CompanyId";
        public const string FK_ExternalThird_FarmGroup_FarmGroupId = "FK_ExternalThird_FarmGroup_FarmGroupId";
        public const string FK_ExternalThird_Third_ExternalThirdId = "FK_ExternalThird_Third_ExternalThirdId";
    }
}
