/*
 * Describes a harvest year; Id and Name are required, so every object initializer must set both.
 */
using CSharpFunctionalExtensions;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared;

namespace Lanlavik.PV.GeofoliaConsent
{
    public class HarvestYear
    {
        public required Guid Id { get; set; }

        public required string Name { get; set; }
    }
}
