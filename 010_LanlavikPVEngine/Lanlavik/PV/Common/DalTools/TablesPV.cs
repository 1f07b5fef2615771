namespace Lanlavik.PV.Common.DalTools
{
    /// <summary>
    /// Names of the PV schema tables, as the queries write them.
    /// </summary>
    public static class TablesPV
    {
        public const string Plot_NAME = "PV.Plot";
        public const string Harvest_NAME = "PV.Harvest";
        public const string OADPhytoKind_Plot_NAME = "PV.OADPhytoKind_Plot";
    }
}
