namespace Lanlavik.PV.Common.Third.MergeFarmGroup
{
    /// <summary>
    /// The concepts a merge of farm groups carries over to the destination group, in the order they are merged (the
    /// merge goes through the values in their order; Plot, with the farms, is merged last, after every concept that
    /// references plots). The first commit gives no numbers: they follow the order of the merge's switch.
    /// </summary>
    public enum MergeFarmGroupConcept
    {
        None = 0,
        Action = 1,
        Equipment = 2,
        ExclusionCause = 3,
        ExternalThird = 4,
        FarmLabor = 5,
        Fertilizer = 6,
        Seed = 7,
        OtherSupply = 8,
        ReferencePoint = 9,
        SecondaryObject = 10,
        SoilAnalysis = 11,
        LeafAnalysis = 12,
        IrrigationWaterAnalysis = 13,
        Plot = 14,
        FertilizerDeliveryNote = 15,
        SupplyBatchNumber = 16,
        FarmLaborTeam = 17
    }
}
