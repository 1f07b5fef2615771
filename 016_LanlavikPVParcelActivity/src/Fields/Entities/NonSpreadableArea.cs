/*
 * Data-only class holding the id, name, ZNT kind, integer distance and decimal spreading surface
 * of a non-spreadable area.
 */
using Lanlavik.PV.ParcelActivity.Fields.Enums;

namespace Lanlavik.PV.ParcelActivity.Fields.Entities;

public class NonSpreadableArea
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public ZntKindKind ZNTKind { get; set; }
    public int Distance { get; set; }
    public decimal SpreadingSurface { get; set; }
}
