namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>What a load of sheet business kinds reads (flags): their information, their object kinds, or both.</summary>
    /// <remarks>The DAL names the two blocks GeneralInfos and Relations, the input screen Header and ObjectBusinessKinds.</remarks>
    [System.Flags]
    public enum SheetBusinessKindInfoLevels
    {
        Info = 1,
        ObjectBusinessKinds = 2,
        Full = Info | ObjectBusinessKinds,
        Header = Info,
        GeneralInfos = Info,
        Relations = ObjectBusinessKinds
    }
}
