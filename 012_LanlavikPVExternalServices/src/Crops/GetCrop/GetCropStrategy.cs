using Lanlavik.PV.ExternalServices.Crops.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Crops.GetCrop;

/// <summary>
/// Implémentation de la stratégie pour la combinaison de fonction "Plan de culture"/"Consulter le détail d'un plan de culture" de PWeb.
/// </summary>
/// <param name="apiCropsAdapter">Le client HTTP.</param>
internal class GetCropStrategy(IInternalCropsAdapter apiCropsAdapter) : IGetCropStrategy
{
    /// <summary>
    /// Consent for a crop is checked against the crops concept, as for the list.
    /// </summary>
    private const Concept _concept = Concept.Crops;
    private GetCropQuery? _query;

    public void Initialize(GetCropQuery query)
    {
        // Stores the query so Execute can use it; Execute throws if Initialize was never called.
        _query = query ?? throw new ArgumentNullException(nameof(query));

        // Guid.Parse throws on a malformed code, so the contract code must already be validated.
        ContractId = Guid.Parse(query.ContractCode);
    }

    /// <inheritdoc />
    public Guid ContractId { get; private set; }

    /// <inheritdoc />
    public Concept Concept => _concept;

    /// <inheritdoc />
    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    /// <inheritdoc />
    public IObjectParameter ObjectParameter => _query!;

    public async Task<Result<GetCropResponse>> Execute(StrategyFilter? filter, CancellationToken cancellationToken = default)
    {
        if (_query is null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        // Even after consent is granted, the filter can rule out this DomainId; the request then
        // gets Forbidden and the crop service is never called.
        if (CropsConsentRules.IsForbiddenConsent(filter, _query.DomainId))
        {
            return Error.Forbidden("Consent.DomainId.Forbidden", "The DomainId is not allowed.");
        }

        return await apiCropsAdapter.GetCropAsync(_query.CropId, cancellationToken);
    }
}
