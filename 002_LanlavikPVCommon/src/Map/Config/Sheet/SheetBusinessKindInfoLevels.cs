namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>What a load of sheet business kinds reads: their information alone or with their object kinds.</summary>
    public enum SheetBusinessKindInfoLevels
    {
        Info = 1,
        Full = 2
    }
}
