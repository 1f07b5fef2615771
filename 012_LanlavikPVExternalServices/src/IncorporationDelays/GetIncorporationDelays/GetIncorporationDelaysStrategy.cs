/*
 * Reads the incorporation delays of the query's domain through the internal adapter once
 * Initialize has stored the query and parsed its contract code into ContractId. When the consent
 * filter forbids the domain, Execute yields an empty list rather than an error.
 */
using Lanlavik.PV.ExternalServices.IncorporationDelays.Abstractions;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.IncorporationDelays.GetIncorporationDelays;

internal class GetIncorporationDelaysStrategy(IInternalIncorporationDelaysAdapter apiIncorporationDelaysAdapter) : IGetIncorporationDelaysStrategy
{
	private GetIncorporationDelaysQuery _query;
	private const global::Lanlavik.PV.Shared.Enums.Concept _concepId = global::Lanlavik.PV.Shared.Enums.Concept.IncorporationDelays;

	public void Initialize(GetIncorporationDelaysQuery query)
	{
		_query = query ?? throw new ArgumentNullException(nameof(query));
		ContractId = Guid.Parse(query.ContractCode);
	}

	public Guid ContractId { get; private set; }
	public Concept Concept => _concepId;

	public ActionStrategy ActionToRealize => ActionStrategy.Read;

	public Strategies.IObjectParameter ObjectParameter => _query;

	public PaginationParameter PaginationParameter => throw new NotImplementedException();

	public async Task<Result<IReadOnlyList<GetIncorporationDelayResponse>>> Execute(Strategies.StrategyFilter filter, CancellationToken cancellationToken = default)
	{
		if (_query == null)
			throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");

		// The empty list comes back as a success value, whereas the single lookup returns
		// Error.Forbidden for the same condition.
		if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
			return new List<GetIncorporationDelayResponse>();

		// Only the domain id reaches the adapter; the contract and user shape the consent check
		// alone.
		var incorporationDelayFilters = new GetIncorporationDelaysFilters
		{
			DomainId = _query.DomainId
		};

		return await apiIncorporationDelaysAdapter.GetIncorporationDelaysAsync(incorporationDelayFilters, cancellationToken);
	}
}
