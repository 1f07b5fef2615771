/*
 * Batch number transfer shape linking one supply to one farm group; Id and Code may be null.
 */
using Lanlavik.PV.ParcelActivity.Orchestrator.Supplies;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Supplies;

public sealed class BatchNumberWebDto
{
    public Guid? Id { get; set; }

    public string? Code { get; set; }

    public Guid FarmGroupId { get; set; }

    public Guid SupplyId { get; set; }
}
