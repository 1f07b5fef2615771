namespace Lanlavik.PV.Common
{
    /// <summary>The plot as a table of the database: what the DALs and syncs name it by.</summary>
    public static class PlotEntity
    {
        /// <summary>The table of the plots.</summary>
        public const string EntityName = "PV.Plot";
    }
}
