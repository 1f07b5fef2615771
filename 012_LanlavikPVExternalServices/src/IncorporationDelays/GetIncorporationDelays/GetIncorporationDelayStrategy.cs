/*
 * Reads one incorporation delay by id through the internal adapter once Initialize has stored the
 * query and parsed its contract code. Execute returns a forbidden error when the consent filter
 * rules out the query's domain, and it throws if Initialize was never called.
 */
using Lanlavik.PV.ExternalServices.IncorporationDelays.Abstractions;
using Lanlavik.PV.ExternalServices.IncorporationDelays.GetIncorporationDelay;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.IncorporationDelays.GetIncorporationDelays;

internal class GetIncorporationDelayStrategy(IInternalIncorporationDelaysAdapter apiIncorporationDelaysAdapter) : IGetIncorporationDelayStrategy
{
	private GetIncorporationDelayQuery _query;
	private const global::Lanlavik.PV.Shared.Enums.Concept _concepId = global::Lanlavik.PV.Shared.Enums.Concept.IncorporationDelays;

	public void Initialize(GetIncorporationDelayQuery query)
	{
		_query = query ?? throw new ArgumentNullException(nameof(query));
		// Guid.Parse throws on a null or malformed contract code, so Initialize fails unless the
		// code is a valid Guid string.
		ContractId = Guid.Parse(query.ContractCode);
	}

	public Guid ContractId { get; private set; }
	public Concept Concept => _concepId;

	public ActionStrategy ActionToRealize => ActionStrategy.Read;

	/// <summary>
	/// The stored query itself serves as the object parameter, and it is null until Initialize
	/// runs.
	/// </summary>
	public Strategies.IObjectParameter ObjectParameter => _query;

	public PaginationParameter PaginationParameter => throw new NotImplementedException();

	public async Task<Result<GetIncorporationDelayResponse>> Execute(Strategies.StrategyFilter filter, CancellationToken cancellationToken = default)
	{
		if (_query == null)
			throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");

		if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
			return Error.Forbidden();

		return await apiIncorporationDelaysAdapter.GetIncorporationDelayByIdAsync(_query.IncorporationDelayId, cancellationToken);
	}
}
