namespace Lanlavik.PV.Common
{
    /// <summary>Names of the database constraints, as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class DatabaseConstraint
    {
        public static class UserRole
        {
            public const string FK_UserRole_Domain_DomainId = "FK_UserRole_Domain_DomainId";
        }

        public static class UserRole_Third
        {
            public const string FK_UserRole_Third_Third_ThirdId = "FK_UserRole_Third_Third_ThirdId";
            public const string FK_UserRole_Third_UserRole_UserRoleId = "FK_UserRole_Third_UserRole_UserRoleId";
        }

        public static class Image
        {
            public const string FK_Image_Domain_DomainId = "FK_Image_Domain_DomainId";
        }

        public static class Image_ImageKind
        {
            public const string FK_Image_ImageKind_Domain_DomainId = "FK_Image_ImageKind_Domain_DomainId";
            public const string FK_Image_ImageKind_Image_ImageId = "FK_Image_ImageKind_Image_ImageId";
        }
    }
}
