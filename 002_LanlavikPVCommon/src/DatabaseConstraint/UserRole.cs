namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table UserRole, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class UserRole
    {
        public const string FK_UserRole_Domain_DomainId = "FK_UserRole_Domain_DomainId";
    }
}
