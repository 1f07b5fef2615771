/*
 * Describes a farm by identity and name, with a settable consent flag.
 */
namespace Lanlavik.PV.GeofoliaConsent.Farms;

public class Farm
{
    public Guid Id { get; init; }

    public string? Name { get; init; }

    public bool IsConsented { get; set; }
}
