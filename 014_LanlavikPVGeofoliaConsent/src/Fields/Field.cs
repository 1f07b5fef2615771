/*
 * Describes a field within a harvest year and farm, with optional crop, surface area and a
 * settable consent flag.
 */
namespace Lanlavik.PV.GeofoliaConsent.Fields;

public class Field
{
    public Guid Id { get; set; }

    public string? Name { get; set; }

    public Guid HarvestYearId { get; set; }
    
    public Guid FarmId { get; set; }

    public string? FarmName { get; set; }

    public Guid? CropId { get; set; }

    public string? CropName { get; set; }

    public decimal Surface { get; set; }

    public bool IsConsented { get; set; }
}
