namespace Lanlavik.PV.ParcelActivity.Fields.Entities;

/// <summary>
/// A crop grown on the farms' fields (read from raw SQL only, keyless).
/// </summary>
public class CropReadModel
{
    public Guid? Id { get; init; }

    public string Name { get; init; } = string.Empty;
}
