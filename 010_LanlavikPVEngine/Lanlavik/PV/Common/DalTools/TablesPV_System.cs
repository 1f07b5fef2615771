namespace Lanlavik.PV.Common.DalTools
{
    /// <summary>
    /// Names of the PV_System schema tables (reference data), as the queries write them.
    /// </summary>
    public static class TablesPV_System
    {
        public const string BotanicalSpecies_NAME = "PV_System.BotanicalSpecies";
    }
}
