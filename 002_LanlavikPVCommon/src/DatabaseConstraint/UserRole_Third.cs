namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table UserRole_Third, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class UserRole_Third
    {
        public const string FK_UserRole_Third_Third_ThirdId = "FK_UserRole_Third_Third_ThirdId";
        public const string FK_UserRole_Third_UserRole_UserRoleId = "FK_UserRole_Third_UserRole_UserRoleId";
    }
}
