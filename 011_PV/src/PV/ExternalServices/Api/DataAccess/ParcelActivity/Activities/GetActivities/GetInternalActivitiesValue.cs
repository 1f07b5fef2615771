namespace PV.ExternalServices.Api.DataAccess.ParcelActivity.Activities.GetActivities
{
    /// <summary>
    /// Internal activities service request value
    /// </summary>
    internal sealed record GetInternalActivitiesValue
    {
        /// <summary>
        /// Harvest year id to filter
        /// </summary>
        public Guid HarvestYearId { get; init; }

        /// <summary>
        /// Related field ids to search
        /// </summary>
        public HashSet<Guid> FieldIds { get; init; } = [];

        /// <summary>
        /// Related farm ids to search
        /// </summary>
        public HashSet<Guid> FarmIds { get; init; } = [];

        /// <summary>
        /// Related operation ids to search
        /// </summary>
        public HashSet<Guid> OperationIds { get; init; } = [];

        /// <summary>
        /// Related activity ids to search
        /// </summary>
        public HashSet<Guid> ActivityIds { get; init; } = [];

        /// <summary>
        /// Given status to filter
        /// </summary>
        public int Status { get; init; }
    }
}
