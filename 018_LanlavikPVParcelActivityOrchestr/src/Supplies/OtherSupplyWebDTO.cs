/*
 * Web transfer shape for another supply, with a name and optional farm group.
 */
using Lanlavik.PV.ParcelActivity.Orchestrator.Supplies;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Supplies;

public class OtherSupplyWebDTO
{
    public Guid Id { get; set; }

    public string? Name { get; set; }

    public Guid? FarmGroupId { get; set; }
}
