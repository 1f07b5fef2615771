namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Specification_Plot, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Specification_Plot
    {
        public const string FK_Specification_Plot_Specification_SpecificationId = "FK_Specification_Plot_Specification_SpecificationId";
    }
}
