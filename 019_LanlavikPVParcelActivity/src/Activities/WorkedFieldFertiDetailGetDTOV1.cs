namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// A fertilizer on one worked field, with its nutrient intakes (v1).
/// </summary>
public class WorkedFieldFertiDetailGetDTOV1 : WorkedFieldDetailGetDTOV1
{
    public decimal? N { get; set; }
    public decimal? P2O5 { get; set; }
    public decimal? K2O { get; set; }
    public decimal? CAO { get; set; }
    public decimal? MGO { get; set; }
    public decimal? SO3 { get; set; }
    public decimal? NMineralEquivalenceRatio { get; set; }
    public decimal? P2O5MineralEquivalenceRatio { get; set; }
    public decimal? K2OMineralEquivalenceRatio { get; set; }
    public decimal? MGOMineralEquivalenceRatio { get; set; }
    public decimal? RawNAutumnal { get; set; }
}
