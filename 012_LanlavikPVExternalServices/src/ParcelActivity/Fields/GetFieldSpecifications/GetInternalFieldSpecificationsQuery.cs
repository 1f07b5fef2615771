using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldSpecifications;

/// <summary>
/// Query sent to the ParcelActivity API for the specifications of one field, paged and sorted.
/// </summary>
public sealed record GetInternalFieldSpecificationsQuery : IObjectParameter
{
    public Guid FieldId { get; init; }

    public int Page { get; init; } = 1;

    public int Limit { get; init; } = 50;

    public string Sort { get; init; } = string.Empty;
}
