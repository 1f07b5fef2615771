using FluentValidation;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldShared
{
    /// <summary>
    /// Detail returned for one field. Required members must be set in the object initializer, and
    /// init-only setters keep the record unchanged after it is built. Surface is in ares and
    /// MapSurface is in square meters, and 1 are is 100 m², so a Surface of 2.5 matches a
    /// MapSurface of 250. The two values are kept separately and do not have to agree.
    /// </summary>
    public sealed record GetFieldResponse
    {
        /// <summary>
        /// Gets or sets the id of the field.
        /// </summary>
        public required Guid Id { get; init; }

        /// <summary>
        /// Gets or sets the id of the farm of the field.
        /// </summary>
        public required Guid FarmId { get; init; }

        /// <summary>
        /// Gets or sets the id of the harvest year of the field.
        /// </summary>
        public required Guid HarvestYearId { get; init; }

        /// <summary>
        /// Gets or sets the name of the field.
        /// </summary>
        public required string Name { get; init; }

        /// <summary>
        /// Gets or sets the kind of the field. 
        /// </summary>
        /// <remarks>
        /// Subsidy --> A subsidized land or main field.
        /// NoSubsidy --> Not subsidized.
        /// Indivisible --> Undivideable. Often it is a quota field.
        /// </remarks>
        public required PVPlotKinds Kind { get; init; }

        /// <summary>
        /// Gets or sets the field code of the field. (Same as INT PARCEL_NO in PV_PLOT table).
        /// </summary>
        public string? FieldCode { get; init; }

        /// <summary>
        /// Gets or sets the id of the previous field of the field.
        /// </summary>
        public Guid? PreviousFieldId { get; init; }

        /// <summary>
        /// Gets or sets the id of the main field of the field. 
        /// </summary>
        /// <remarks>
        /// This value is the same as Id if the field is a main field. If the field is another kind of field, this value is the id of the main field.
        /// </remarks>
        public required Guid MainFieldId { get; init; }

        /// <summary>
        /// Gets or sets the surface of the field, in ares.
        /// </summary>
        public required decimal Surface { get; init; }

        /// <summary>
        /// Gets the map surface of the field, in square meters.
        /// </summary>
        public double? MapSurface { get; init; }

        /// <summary>
        /// Gets or sets the id of the city of the field.
        /// </summary>
        public required Guid CityId { get; init; }

        /// <summary>
        /// Gets or sets the external code of the field.
        /// </summary>
        public string? ExternalCode { get; init; }

        /// <summary>
        /// Gets or sets the crop id of the field. Can be null if the field is empty.
        /// </summary>
        public Guid? CropId { get; init; }

        /// <summary>
        /// Gets or sets the variety id of the field. Can be null if the field is empty.
        /// </summary>
        public Guid? VarietyId { get; init; }

        /// <summary>
        /// Gets the realized yield of the field, in seeds per ares.
        /// </summary>
        public decimal? RealizedYield { get; init; }

        /// <summary>
        /// Gets the objective yield of the field, in seeds per ares.
        /// </summary>
        public decimal? ObjectiveYield { get; init; }

        /// <summary>
        /// Gets the yield unit id of the field.
        /// </summary>
        /// <remarks>
        /// If yield are null, this value represent the default yield of the field based on the crop and the area.
        /// </remarks>
        public Guid YieldUnitId { get; init; }

        /// <summary>
        /// Gets or sets the sowing date of the field.
        /// </summary>
        public DateTime? SowingDate { get; init; }

        /// <summary>
        /// Gets or sets the harvest date of the field.
        /// </summary>
        public DateTime? HarvestDate { get; init; }

        /// <summary>
        /// Gets or sets the center point of the field.
        /// </summary>
        public GeometryWkt? CenterPoint { get; init; }

        /// <summary>
        /// Gets or sets the geometry of the field.
        /// </summary>
        public GeometryWkt? Polygon { get; init; }

        /// <summary>
        /// Gets or sets the id of the soil kind of the field.
        /// </summary>
        public Guid? SoilKindId { get; init; }

        /// <summary>
        /// Gets or sets the id of the irrigation kind of the field. Id is an int who represent the Enum.ParcelActivity.OtherTypes.IrrigationKindValue value.
        /// </summary>
        public int? IrrigationKindId { get; init; }

        /// <summary>
        /// Gets or sets the id of the residue destruction of the field. Id is an int who represent the Enum.ParcelActivity.OtherTypes.CropResidueInfo value.
        /// </summary>
        public int? ResidueDestructionId { get; init; }

        /// <summary>
        /// Gets or sets the id of the tillage kind of the field. Id is an int who represent the Enum.ParcelActivity.Plot.PlotTillage value.
        /// </summary>
        public int? TillageKindId { get; init; }

        /// <summary>
        /// Gets or sets the id of the organic status of the field. Id is an int who represent the Enum.ParcelActivity.Plot.PlotOrganicStatus value.
        /// </summary>
        public int? OrganicStatusId { get; init; }
    }
}

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldShared
{
    /// <summary>
    /// Internal query for fields, with filters and paging. FieldIds and FarmIds start as empty
    /// arrays rather than null, so they can be enumerated when the caller does not set them. Page
    /// starts at 1 and Limit at 50 unless the caller sets them.
    /// </summary>
    public sealed record GetInternalFieldsQuery : IObjectParameter
    {
        /// <summary>
        ///  Gets or sets the id of the authenticated user.
        /// </summary>
        public required Guid AuthenticatedUserId { get; init; }

        /// <summary>
        /// Gets or sets the id of the domain.
        /// </summary>
        public required int DomainId { get; init; }

        /// <summary>
        /// Gets or sets the is of the harvest year.
        /// </summary>
        public Guid HarvestYearId { get; init; }

        /// <summary>
        /// Gets or sets the list of field ids.
        /// </summary>
        public IEnumerable<Guid> FieldIds { get; init; } = Array.Empty<Guid>();

        /// <summary>
        /// Gets or sets the list of farm ids.
        /// </summary>
        public IEnumerable<Guid> FarmIds { get; init; } = Array.Empty<Guid>();

        /// <summary>
        /// Gets or sets the kind of the field. 
        /// </summary>
        /// <remarks>
        /// Subsidy --> A subsidized land or main field.
        /// NoSubsidy --> Not subsidized.
        /// Indivisible --> Undivideable. Often it is a quota field.
        /// </remarks>
        public PVPlotKinds FieldKind { get; init; }

        /// <summary>
        /// Gets or sets the date for the modification datetime filter.
        /// </summary>
        public DateTime? FromDateTime { get; init; }

        /// <summary>
        /// The current page number to be retrieved. Default is 1.
        /// </summary>
        public int Page { get; init; } = 1;

        /// <summary>
        /// The maximum number of results to be returned per page. Default is 50.
        /// </summary>
        public int Limit { get; init; } = 50;

        /// <summary>
        /// The field to use for sorting the returned results. Optional.
        /// </summary>
        public string? Sort { get; init; }
    }
}

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFields
{
    /// <summary>
    /// Validates requests for a list of fields. It is internal and sealed, so it is only used
    /// inside this assembly and nothing can extend it.
    /// </summary>
    internal sealed class GetFieldsQueryValidator : AbstractValidator<GetFieldsQuery>
    {
        /// <summary>
        /// The contract-code validator comes in through the constructor, so every validator that
        /// includes it checks the contract code the same way.
        /// </summary>
        public GetFieldsQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
            : base()
        {
            // Continue lets every rule run even after one fails, so a caller gets all the failures
            // of a request at once instead of only the first.
            ClassLevelCascadeMode = CascadeMode.Continue;
            // Include pulls in the rules of the shared contract-code validator, so GetFieldsQuery
            // has to implement IHaveContractCode. These are the only rules this validator applies;
            // it adds none of its own.
            Include(contractCodeValidator);
        }
    }

    /// <summary>
    /// Business validation rules to determine if the user has the right to retrieve the fields.
    /// </summary>
    public static class GetFieldsConsentRules
    {
        /// <summary>
        /// Rule that determines if the user has the right to retrieve the fields.
        /// </summary>
        /// <param name="filter">strategy filter requested.</param>
        public static bool HasConsent(this StrategyFilter filter) => filter?.FieldIds?.Count > 0;
    }
}
