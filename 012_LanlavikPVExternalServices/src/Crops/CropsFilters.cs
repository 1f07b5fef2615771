namespace Lanlavik.PV.ExternalServices.Crops
{
    public record CropsFilters
    {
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

        public CropsFilters()
        {
            // Literal defaults rather than the IPaginationRequest constants, so changing those
            // constants leaves crop paging unchanged.
            Page = 1;
            Limit = 50;
            Sort = string.Empty;
        }
    }
}
