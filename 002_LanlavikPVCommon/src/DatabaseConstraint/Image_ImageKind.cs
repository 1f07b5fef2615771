namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Image_ImageKind, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Image_ImageKind
    {
        public const string FK_Image_ImageKind_Domain_DomainId = "FK_Image_ImageKind_Domain_DomainId";
        public const string FK_Image_ImageKind_Image_ImageId = "FK_Image_ImageKind_Image_ImageId";
    }
}
