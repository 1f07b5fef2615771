/*
 * Adds no members; the sealed subtype only marks other-supply details by their type.
 */
namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

public sealed class WorkedFieldOtherSupplyDetail: WorkedFieldSupplyDetail
{
}
