using Lanlavik.PV.Common.Parcels.Plot;

namespace PV.ExternalServices.Api.DataAccess.ParcelActivity.Fields.GetInternalFields.Values
{
    /// <summary>
    /// Internal fields service request value
    /// </summary>
    internal sealed record GetInternalFieldsValue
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
        /// Given plot kind to filter
        /// </summary>
        public PVPlotKinds FieldKind { get; init; }
    }
}
