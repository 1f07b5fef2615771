/*
 * Adds no members; the sealed subtype marks seed and plant details by their type.
 */
namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

public sealed class WorkedFieldSeedPlantDetail : WorkedFieldSupplyDetail
{
}
