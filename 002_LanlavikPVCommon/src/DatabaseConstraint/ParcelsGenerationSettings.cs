namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table ParcelsGenerationSettings, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class ParcelsGenerationSettings
    {
        public const string FK_ParcelsGenerationSettings_Domain_DomainId = "FK_ParcelsGenerationSettings_Domain_DomainId";
        public const string FK_ParcelsGenerationSettings_Third_ThirdId = "FK_ParcelsGenerationSettings_Third_ThirdId";
    }
}
