using System;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.Business.Phytos
{
    /// <summary>
    /// Phyto returned by <code>GetPhytosQuery</code>
    /// </summary>
    public sealed record GetPhytoResponse
    {
        /// <summary>
        /// Phyto unique identifier
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Phyto name
        /// </summary>
        public string? Name { get; set; }
        /// <summary>
        /// phyto FI code
        /// </summary>
        public string? SingleIdCode { get; set; }
        /// <summary>
        /// phyto referrence code at supplier product catalogue
        /// </summary>
        public string? SupplyCode { get; set; }
        /// <summary>
        /// Referential Id
        /// </summary>
        public Guid? ReferentialId { get; set; }
        /// <summary>
        /// Referential name
        /// </summary>
        public string? ReferentialName { get; set; }

        /// <summary>
        /// Init-only, unlike the other properties, so it can be assigned only while the object is
        /// created, such as in an object initializer.
        /// </summary>
        public string? FamilyName { get; init; }

        public Guid UnitId { get; set; }
        /// <summary>
        /// indicator if the phyto is visible
        /// </summary>
        public bool IsVisible { get; set; }
    }

    /// <summary>
    /// Holds the same paging, sort and start filter fields as GetPhytosQuery, but no user, domain
    /// or contract code.
    /// </summary>
    public sealed record PhytosFilter : IPaginationRequest, ISortRequest
    {
        /// <summary>
        /// From date & time filter
        /// </summary>
        public string? FromDateTime { get; init; }
        /// <summary>
        /// The page number to get
        /// </summary>
        public int Page { get; init; }

        /// <summary>
        /// The page size. Numer of maximum items per page
        /// </summary>
        public int Limit { get; init; }

        /// <summary>
        /// The sort to apply
        /// </summary>
        public string? Sort { get; init; }

        public PhytosFilter()
        {
            // Object initializers run after this constructor, so these are only defaults that any
            // Page, Limit or Sort a caller sets will replace.
            Page = IPaginationRequest.MinimumPageValue;
            Limit = IPaginationRequest.DefaultLimit;
            // Empty rather than null, so Sort stays non-null unless a caller assigns null.
            Sort = string.Empty;
        }
    }
}

namespace Lanlavik.PV.ExternalServices.Business.Phytos.GetPhytos
{
    /// <summary>
    /// Action query parameters
    /// </summary>
    public sealed record GetPhytosQuery : IObjectParameter, IHaveContractCode

    {
        /// <summary>
        /// Required members must be set in every object initializer, even though a parameterless
        /// constructor exists.
        /// </summary>
        public required Guid AuthenticatedUserId { get; init; }

        /// <summary>
        /// From date & time filter
        /// </summary>
        public string? FromDateTime { get; init; }
        /// <summary>
        /// domain identifier that determines the crop list for which phytos are to be returned
        /// </summary>
        /// <example>2</example>
        public required int DomainId { get; init; }

        public required string ContractCode { get; init; } 

        /// <summary>
        /// The page number to get
        /// </summary>
        public int Page { get; init; }

        /// <summary>
        /// The page size. Numer of maximum items per page
        /// </summary>
        public int Limit { get; init; }

        /// <summary>
        /// The sort to apply
        /// </summary>
        public string? Sort { get; init; }

        /// <summary>
        /// GetPhytosQuery Parameterless constructor
        /// </summary>
        public GetPhytosQuery()
        {
            // Same defaults as PhytosFilter, from the shared IPaginationRequest constants, so both
            // start on identical paging.
            Page = IPaginationRequest.MinimumPageValue;
            Limit = IPaginationRequest.DefaultLimit;
            Sort = string.Empty;
        }
    }
}
