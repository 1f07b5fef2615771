namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// A fertilizer on one worked field, with its nutrient intakes (v2).
/// </summary>
public sealed record WorkedFieldFertiDetailGetDTOV2 : WorkedFieldDetailGetDTOV2
{
    public decimal? N { get; init; }
    public decimal? P2o5 { get; init; }
    public decimal? K2o { get; init; }
    public decimal? Cao { get; init; }
    public decimal? Mgo { get; init; }
    public decimal? So3 { get; init; }
    public decimal? NMineralEquivalenceRatio { get; init; }
    public decimal? RawNMineralEquivalenceRatio { get; init; }
    public decimal? P2o5MineralEquivalenceRatio { get; init; }
    public decimal? K2oMineralEquivalenceRatio { get; init; }
    public decimal? MgoMineralEquivalenceRatio { get; init; }
    public decimal? RawNAutumnal { get; init; }
}
