/*
 * Web transfer shape for a seed plant with Id, Name and a farm group that may be null.
 */
using Lanlavik.PV.ParcelActivity.Orchestrator.Supplies;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Supplies;

public class SeedPlantWebDTO
{
    public Guid Id { get; set; }

    /// <summary>
    /// Gets or sets the variety's name given by the supplier.
    /// </summary>
    public string? Name { get; set; }

    public Guid? FarmGroupId { get; set; }
}
