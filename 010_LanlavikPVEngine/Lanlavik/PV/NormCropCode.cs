namespace Lanlavik.PV
{
    /// <summary>
    /// The norm crops of the PER synthesis (table PV.NormCrop, read and written by its Code); 010's PER farm loader and
    /// 007's PER synthesis both name it with no namespace but the root they share.
    /// </summary>
    public enum NormCropCode
    {
        Undefined = 0,
        AlpinePasture,
        AnnualRerybGrassAlone,
        AnnualRerybSorghoAlone,
        ArtichokePlanting,
        Cmp,
        Csm,
        DesertedMeadow,
        FiveYearsClover,
        FiveYearsTrefoilPure,
        FlowerFields,
        FodderMaize,
        Idle,
        Marare,
        MarareVegetable,
        MeadowGrassAndEphemeral,
        MeiliureDeoched,
        MixedVegetableFlower,
        Montagneule,
        OtherFlower,
        OtherNursery,
        OtherVegetable,
        Pacage,
        Pasture,
        Pea,
        PreDairClover,
        PreDairCommunalMeadow,
        PreDairExcellentLocality,
        PreDairMixedPreRairie,
        PreDairNaturalMeadow,
        PreDairRerybGrassPure,
        PreDairTreeLine,
        Pumpkin,
        RerybGrassAlone,
        SaleFlowering,
        SaleNursery,
        SixYearsTrefoilGrassPure,
        Sunflower,
        TemporaryCrop,
        Temporaryage,
        Upland,
        Vegetable,
        WallowPasture
    }
}
