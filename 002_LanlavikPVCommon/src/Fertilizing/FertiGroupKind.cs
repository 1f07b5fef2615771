namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Kinds of the fertilization groups (PV.FertiGroup.FertiGroupKindId): meadow ages, growth stage groups...</summary>
    public enum FertiGroupKind
    {
        NotUsed = 0,
        CultivatedPastureLastPenultimateYear = 1,
        CultivatedPastureLastYear = 2,
        CultivatedPasturePreviousPreviousYear = 3,
        FertiNeutral = 4,
        GrowthStageGroup = 5,
        LammasShootStop = 6,
        Meadow = 7,
        MeadowBrokenIntoLammasShootOrStopGrowth = 8,
        PastureAge = 9,
        PenultimatePastureAge = 10,
        PrairieAgeGP = 11,
        PrairieAgeGPRET = 12,
        PreviousPastureAge = 13,
        ShootStop = 14,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        CoeffAdjustment = 15,
        CropList = 16,
        GroupCut = 17,
        GroupGrazing = 18,
        PenultimateCropGroupGrazing = 19,
        PreviousCropGroupGrazing = 20,
        Region = 21,
        Soil = 22
    }
}
