/*
 * Supply detail extended with three optional IFT values; unlike its sibling detail types, it is
 * not sealed.
 */
namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

public class WorkedFieldPhytoDetail: WorkedFieldSupplyDetail
{
    public string? IFTSegment { get; set; }
    public decimal? IFTValue { get; set; }
    public int? IFTStatusId { get; set; }
}
