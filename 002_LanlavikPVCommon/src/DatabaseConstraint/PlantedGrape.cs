namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table PlantedGrape, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class PlantedGrape
    {
        public const string FK_PlantedGrape_Claim_ClaimId = "FK_PlantedGrape_Claim_ClaimId";
        public const string FK_PlantedGrape_Naming_NamingId = "FK_PlantedGrape_Naming_NamingId";
        public const string FK_PlantedGrape_Plot_PlotId = "FK_PlantedGrape_Plot_PlotId";
        public const string FK_PlantedGrape_Rootstock_RootstockId = "FK_PlantedGrape_Rootstock_RootstockId";
    }
}
