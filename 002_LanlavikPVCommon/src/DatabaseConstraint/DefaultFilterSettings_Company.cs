namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table DefaultFilterSettings_Company, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class DefaultFilterSettings_Company
    {
        public const string FK_DefaultFilterSettings_Company_Company_CompanyId = "FK_DefaultFilterSettings_Company_Company_CompanyId";
    }
}
