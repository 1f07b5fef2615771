/*
 * Immutable record tying a third party to a field, with an optional duration.
 */
namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared
{
    public sealed record GetActivityAgriculturalContractor
    {
        /// <summary>
        /// Both ids are required, so creating the record without either fails to compile.
        /// </summary>
        public required Guid ThirdPartyId { get; init; }
        public required Guid FieldId { get; init; }
        public decimal? Duration { get; init; }
    }
}
