/*
 * Builds the internal filter for looking up specifications from a strategy filter plus either a
 * list query or a single-specification query. Both Create overloads copy the strategy's company
 * ids and ask DetermineAttachmentLevels for the domain and company loading levels. The list
 * overload then adds paging and sort, and the single overload adds the specification id. Instances
 * can only come from these factories, since the constructor and setters are private.
 */
using System.Text.Json.Serialization;
using Lanlavik.PV.ExternalServices.Specification.GetSpecification;
using Lanlavik.PV.ExternalServices.Specification.GetSpecifications;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.Specification;

public sealed record InternalSpecificationsFilters : IPaginationRequest, ISortRequest
{
    /// <summary>
    /// Private so callers must go through Create; the object initializers inside the class can
    /// still use the private setters.
    /// </summary>
    private InternalSpecificationsFilters()
    {
    }

    public IReadOnlyList<Guid> CompanyIds { get; private set; } = null!;

    [JsonConverter(typeof(LoadingLevelJsonConverter))]
    public LoadingLevel DomainAttachmentLevel { get; private set; }

    [JsonConverter(typeof(LoadingLevelJsonConverter))]
    public LoadingLevel CompanyAttachmentLevel { get; private set; }

    public Guid? SpecificationId { get; private set; }

    /// <summary>
    /// These defaults of 1, 50 and an empty Sort stay in place for the single-specification
    /// overload, which sets none of them.
    /// </summary>
    public int Page { get; private set; } = 1;

    public int Limit { get; private set; } = 50;

    public string Sort { get; private set; } = string.Empty;

    public static InternalSpecificationsFilters Create(
        StrategyFilter strategyFilter,
        GetSpecificationsQuery query)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(strategyFilter);

        var (domainAttachmentLevel, companyAttachmentLevel) = DetermineAttachmentLevels(
            query.DomainId,
            strategyFilter);

        return new()
        {
            CompanyIds = strategyFilter.CompanyIds,
            DomainAttachmentLevel = domainAttachmentLevel,
            CompanyAttachmentLevel = companyAttachmentLevel,
            Page = query.Page,
            Limit = query.Limit,
            Sort = query.Sort
        };
    }

    public static InternalSpecificationsFilters Create(
        StrategyFilter strategyFilter,
        GetSpecificationQuery query)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(strategyFilter);

        var (domainAttachmentLevel, companyAttachmentLevel) = DetermineAttachmentLevels(
            query.DomainId,
            strategyFilter);

        return new()
        {
            CompanyIds = strategyFilter.CompanyIds,
            DomainAttachmentLevel = domainAttachmentLevel,
            CompanyAttachmentLevel = companyAttachmentLevel,
            SpecificationId = query.SpecificationId
        };
    }

    private static (LoadingLevel DomainAttachmentLevel, LoadingLevel CompanyAttachmentLevel)
        DetermineAttachmentLevels(int currentDomainId, StrategyFilter strategyFilter)
    {
        ArgumentNullException.ThrowIfNull(strategyFilter);

        // The domain level is WithAttachmentOnly only when the strategy's DomainIds include the
        // query's domain, and a null list compares as not true. For example, DomainIds [3, 7] with
        // DomainId 7 gives WithAttachmentOnly, while DomainId 5 gives WithoutAttachment.
        var domainAttachmentLevel = GetLoadingLevelOf(
            strategyFilter.DomainIds?.Contains(currentDomainId) == true);
        // A null or empty CompanyIds list yields WithoutAttachment, because a null count makes the
        // comparison false.
        var companyAttachmentLevel = GetLoadingLevelOf(strategyFilter.CompanyIds?.Count > 0);

        return (domainAttachmentLevel, companyAttachmentLevel);
    }

    private static LoadingLevel GetLoadingLevelOf(bool attachmentLevel) =>
        attachmentLevel ? LoadingLevel.WithAttachmentOnly : LoadingLevel.WithoutAttachment;
}
