namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table CompanyLabor, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class CompanyLabor
    {
        public const string FK_CompanyLabor_Company_CompanyId = "FK_CompanyLabor_Company_CompanyId";
    }
}
