namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// The ids of the functions (rights) a plot copy asks the function manager for, as the other plot services give them:
    /// the PAC data (138), the PER data (275), the specifications (223) and the AN code of islets, blocks and plots (239).
    /// </summary>
    public static class FunctionCode
    {
        public const string Pac = "138";
        public const string AurergesVentilationRequest = "275";
        public const string Specification = "223";
        public const string ANObligationForIsletAndBlockAndPlot = "239";
    }
}
