namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Phyto, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Phyto
    {
        public const string FK_Phyto_Domain_DomainId = "FK_Phyto_Domain_DomainId";
        public const string FK_Phyto_Supply_PhytoId = "FK_Phyto_Supply_PhytoId";
    }
}
