namespace Lanlavik.PV.Common
{
    /// <summary>Kinds of supply, by their id (the TFI treatment type reads Fungicide 19, Generic 20, GenericWithNP 1, Corrector 17).</summary>
    public enum SupplyKinds
    {
        None = 0,
        GenericWithNP = 1,
        Corrector = 17,
        Fungicide = 19,
        Generic = 20,
        Irrigation_2023 = 21,
        OrganicFertilizer,
        SemiSolidManure,
        LiquidManure,
        WastePower,
        MineralFertilizer,
        PowderCalcium,
        Lime,
        SulphuricCalcium,
        SpreadableManure,
        EpurationSludge,
        Compost
    }
}
