namespace Lanlavik.PV.ExternalServices.Infrastructure.Phytos;

/// <summary>
/// Body of the request creating a phyto from the referential: the referential's single id code and
/// the name to give the product.
/// </summary>
internal sealed class CreatePhytoFromReferentialRequest
{
    public string Name { get; init; } = null!;

    public string SingleIdCode { get; init; } = null!;
}
