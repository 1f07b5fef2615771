namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table PhytoComposition, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class PhytoComposition
    {
        public const string FK_PhytoComposition_ActiveSubstance_ActiveSubstanceId = "FK_PhytoComposition_ActiveSubstance_ActiveSubstanceId";
        public const string FK_PhytoComposition_Phyto_PhytoId = "FK_PhytoComposition_Phyto_PhytoId";
    }
}
