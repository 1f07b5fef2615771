/*
 * Fertilizer as exchanged with the web layer; the farm group may be absent and the kind travels as
 * a plain integer.
 */
using Lanlavik.PV.ParcelActivity.Orchestrator.Supplies;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Supplies;

public class FertilizerWebDto
{
    public Guid Id { get; set; }

    public string? Name { get; set; }

    public Guid? FarmGroupId { get; set; }

    /// <summary>
    /// Gets or sets the fertilizer kind.
    /// </summary>
    public int FertilizerKind { get; set; }
}
