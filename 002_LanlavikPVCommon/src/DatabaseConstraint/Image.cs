namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Image, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Image
    {
        public const string FK_Image_Domain_DomainId = "FK_Image_Domain_DomainId";
    }
}
