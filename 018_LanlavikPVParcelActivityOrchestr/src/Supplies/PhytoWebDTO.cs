/*
 * Web transfer shape for a phyto product with Id, Name and optional SingleIdCode.
 */
using Lanlavik.PV.ParcelActivity.Orchestrator.Supplies;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Supplies;

public class PhytoWebDTO
{
    public Guid Id { get; set; }

    public string? Name { get; set; }

    public string? SingleIdCode { get; set; }
}
