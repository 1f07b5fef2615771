/*
 * Exposes field data over HTTP in two API versions: version 2.0 actions turn a service result into
 * a response with Match, sending success to Ok or OkOrNoContent and errors to Problem. Version 1.0
 * actions build up errors and payload in an ApiBusinessResult, stop at the first failed step and
 * answer through HttpGetResult. Most version 1.0 actions first call IsFieldAuthorizedAsync, which
 * needs a connected user taken from ClientContext and asks the field service which requested ids
 * that user may see. Some actions also check a right through the right adapter. Converters built
 * in the constructor map business objects to web DTOs, and the geometry action adds a serializer
 * converter that shares the injected TransformationCache.
 */
using Asp.Versioning;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.IC.Projections;
using Lanlavik.PV.ParcelActivity.Activities;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Fields.Converters;
using Lanlavik.PV.ParcelActivity.Fields.Entities;
using Lanlavik.PV.ParcelActivity.Fields.Interfaces;
using Lanlavik.PV.ParcelActivity.Fields.Requests;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Extensions;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Requests;
using Lanlavik.Web.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Lanlavik.PV.ParcelActivity.Fields
{
    /// <summary>
    /// Both API versions share this route template, and each action's MapToApiVersion picks the
    /// version that serves it. That is why the decision-tools and specifications actions can each
    /// appear twice with identical templates.
    /// </summary>
    [Route("api/parcelactivity/v{version:apiVersion}/fields/internal")]
    [ApiVersion("1.0")]
    [ApiVersion("2.0")]
    public class FieldController : PVServiceProviderController
    {
        #region fields
        private readonly IFieldService _fieldService;
        private readonly IRightAdapter _rightAdapter;
        private readonly IActivityService _activityService;
        private readonly IAuthorizedFarmAdapter _authorizedFarmAdapter;
        private readonly FieldDecisionToolConverter _fieldDecisionToolConverter;
        private readonly FieldSpecificationConverter _fieldSpecificationConverter;
        private readonly FieldGeometryConverter _fieldGeometryConverter;
        private readonly FieldPlantedGrapeConverter _fieldPlantedGrapeConverter;
        private readonly FieldCropConverter _fieldCropConverter;
        private readonly FieldConverter _fieldConverter;
        /// <summary>
        /// The filters converter is built only when GetFieldsAsync first converts a successful
        /// result. Its factory reads _transformationCache at that moment, after the constructor has
        /// already assigned it.
        /// </summary>
        private readonly Lazy<FieldFiltersConverter> _fieldFiltersConverter;
        private readonly TransformationCache _transformationCache;
        private readonly IOptions<JsonOptions> _jsonOptions;
        /// <summary>
        /// Holds the value given to the setter, or the id last parsed from ClientContext when the
        /// getter runs.
        /// </summary>
        private Guid? _userId;
        #endregion

        #region properties
        /// <summary>
        /// Represents the UserId.
        /// </summary>
        public Guid? UserId
        {
            // Each read parses ClientContext.UserId again when it is present and non-empty, and
            // that replaces any value given to the setter. When the context is null or its UserId
            // is empty, the last stored value is returned, which can be null.
            get
            {
                // Only NullReferenceException is caught, so any other exception thrown while
                // parsing reaches the caller.
                try
                {
                    if (ClientContext != null && !string.IsNullOrEmpty(ClientContext.UserId))
                        _userId = Guid.Parse(ClientContext.UserId);
                }
                catch (NullReferenceException) { }
                return _userId;
            }
            // A value set here survives only until a read finds a non-empty ClientContext.UserId.
            set => _userId = value;
        }
        #endregion

        #region ctor
        /// <summary>
        /// CTOR <see cref="FieldController"/>
        /// </summary>
        public FieldController(
            IFieldService fieldService,
            IRightAdapter rightService,
            IActivityService activityService,
            IAuthorizedFarmAdapter authorizedFarmAdapter,
            TransformationCache transformationCache,
            IOptions<JsonOptions> jsonOptions)
        {
            _fieldService = fieldService;
            _rightAdapter = rightService;
            _activityService = activityService;
            _authorizedFarmAdapter = authorizedFarmAdapter;
            // The converters take no constructor arguments and are created once for each
            // controller instance instead of being injected.
            _fieldConverter = new FieldConverter();
            _fieldDecisionToolConverter = new FieldDecisionToolConverter();
            _fieldSpecificationConverter = new FieldSpecificationConverter();
            _fieldGeometryConverter = new FieldGeometryConverter();
            _fieldPlantedGrapeConverter = new FieldPlantedGrapeConverter();
            _fieldCropConverter = new FieldCropConverter();
            _transformationCache = transformationCache;
            _jsonOptions = jsonOptions;
            _fieldFiltersConverter = new Lazy<FieldFiltersConverter>(() => new FieldFiltersConverter(_transformationCache));
        }
        #endregion

        #region public methods

        /// <summary>
        /// Get Field Decision Tool of the field with specified id.
        /// </summary>
        [HttpGet("{id:guid}/ppp-decision-tools")]
        [MapToApiVersion("2.0")]
        [ApiAccessLevel(ApiAccessLevel.External)]
        [ProducesResponseType<ApiResultWrapper<IEnumerable<FieldDecisionToolWebDto>>>(200)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        public async Task<IActionResult> GetFieldDecisionToolAsyncV2([FromRoute] Guid id, CancellationToken cancellationToken = default)
        {
            // The service outcome holds either the decision tools with warnings or a set of
            // errors, and Match picks the branch.
            var fieldDecisionTool = await _fieldService.LoadFieldDecisionToolsAsync(id, cancellationToken);

            // On success the list is converted and passed to OkOrNoContent together with the
            // warnings. Going by the declared 204 response, that can answer with no content. On
            // failure the errors go to Problem.
            return fieldDecisionTool.Match(
                (decisionToolList, warnings)  => OkOrNoContent(_fieldDecisionToolConverter.ConvertBusinessObjectsToDTO(decisionToolList), warnings),
                Problem
            );
        }


        /// <summary>
        /// Get specifications of the field with the specified id.
        /// </summary>
        [HttpGet("{id:guid}/specifications")]
        [MapToApiVersion("2.0")]
        [ApiAccessLevel(ApiAccessLevel.External)]
        [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<IPaginationOffset<FieldSpecificationWebDTO>>))]
        [SwaggerResponse(400, "BadRequest", typeof(string))]
        [SwaggerResponse(401, "Unauthorized", typeof(string))]
        [SwaggerResponse(403, "Forbidden", typeof(string))]
        [SwaggerResponse(404, "NotFound", typeof(string))]
        [SwaggerResponse(500, "InternalServerError", typeof(string))]
        public async Task<IActionResult> GetFieldSpecificationsV2(Guid id, [FromQuery] GetFieldSpecificationRequest request, CancellationToken cancellationToken = default)
        {
            // Page and limit are clamped before use. The limit defaults to 50 and is capped at
            // 200, so a request with limit=500 is treated as 200.
            request = FixPaginationRequest(request);

            // The pagination manager takes the clamped page and limit, but the sort string is
            // passed through unchanged.
            var paginationParam = new PaginationManager<FieldSpecification>(request.Page, request.Limit, request.Sort);
            var specificationResult =
                await _fieldService.LoadFieldSpecificationsAsync(id, paginationParam, cancellationToken);

            // MapSelect applies the specification converter to the paged items, and the offset
            // pagination wrapper is returned together with any warnings.
            return specificationResult.Match(
                (result, warn)  => OkOrNoContent(result.MapSelect( _fieldSpecificationConverter.ConvertBusinessObjectToDTO), warn),
                Problem
            );
        }
        
        /// <summary>
        /// Get Fields with Filters: FieldIds, FarmIds, RotationYearId, CropIds delimited by ','
        /// </summary>
        [HttpPost("filters")]
        [MapToApiVersion("2.0")]
        [ApiAccessLevel(ApiAccessLevel.External)]
        [ProducesResponseType<IPaginationOffset<GetFieldFiltersResponse>>(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        public async Task<IActionResult> GetFieldsAsync(
            [FromBody] GetFieldFiltersRequest bodyRequest,
            [FromQuery] int page = 1,
            [FromQuery] int limit = 50,
            [FromQuery, SortField(typeof(FieldWithGeometries))] string? sort = null,
            [FromQuery] string? fromDateTime = null,
            CancellationToken cancellationToken = default)
        {
            // Filter criteria from the body are merged with the page, limit, sort and fromDateTime
            // query values into one filter object. fromDateTime goes through as a raw string and
            // is not parsed in this action.
            var filters = new GetFieldsFilters()
            {
                HarvestYearId = bodyRequest.HarvestYearId,
                FarmIds = bodyRequest.FarmIds,
                FieldIds = bodyRequest.FieldIds,
                FieldKind = bodyRequest.FieldKind,
                FromDateTimeIso = fromDateTime,
                ProjectionLevel = bodyRequest.ProjectionLevel,
                CropIds = bodyRequest.CropIds,
                CropFilter = bodyRequest.CropFilter,
                Page = page,
                Limit = limit,
                Sort = sort,
            };

            var fields =
                await _fieldService.GetFieldsWithFiltersAsync(filters, cancellationToken);

            // This uses Ok instead of OkOrNoContent, so an empty page still answers 200. The first
            // success creates the lazy filters converter through .Value.
            return fields.Match(
                (result, warn)  => Ok(result.MapSelect(_fieldFiltersConverter.Value.ConvertBusinessObjectToDTO), warn),
                Problem
                );
        }

         /// <summary>
         /// Returns crop read models for the harvest year and farms in the body, limited to the
         /// caller's organization.
         /// </summary>
         [HttpPost("crops")]
         [ProducesResponseType<List<CropReadModel>>(200)]
         [ProducesResponseType(400)]
         [ProducesResponseType(500)]
         [MapToApiVersion(2.0)]
         [ApiAccessLevel(ApiAccessLevel.External)]
         public async Task<IActionResult> GetFieldCropsAsync(
             [FromBody] GetCropsFiltersRequest bodyRequest,
             CancellationToken cancellationToken = default)
        {
            var filters = new GetCropsFilters()
            {
                HarvestYearId = bodyRequest.HarvestYearId,
                FarmIds = bodyRequest.FarmIds
            };
            // The organization id comes from the authenticated principal's domain id, so the
            // request body cannot choose it.
            var organizationId = this.User.GetDomainId().Value;
            var fields = await _fieldService.GetFieldCropsAsync(filters, organizationId, cancellationToken);
            
            // The service value is passed to Ok as it is, with no DTO conversion.
            return fields.Match(
                Ok,
                Problem
                );
            
        }

        /// <summary>
        /// Get Field Decision Tool of the field with specified id.
        /// </summary>
        [HttpGet("{id:guid}/ppp-decision-tools")]
        [MapToApiVersion("1.0")]
        [ApiAccessLevel(ApiAccessLevel.External)]
        [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<List<FieldDecisionToolWebDto>>))]
        [SwaggerResponse(403, "Forbidden", typeof(string))]
        [SwaggerResponse(404, "NotFound", typeof(string))]
        [SwaggerResponse(409, "Conflict", typeof(string))]
        [SwaggerResponse(500, "InternalServerError", typeof(string))]
        public async Task<ActionResult<ApiBusinessResult<List<FieldDecisionToolWebDto>>>> GetFieldDecisionToolAsync(
            Guid id,
            CancellationToken cancellationToken = default)
        {
            // In the version 1.0 style, the response wrapper collects errors from every step and
            // receives the payload only after all of them succeed.
            var apiBr = new ApiBusinessResult<List<FieldDecisionToolWebDto>>();

            var decisionToolResult = await _fieldService.LoadFieldDecisionToolsAsync(id, cancellationToken);

            // The service outcome's errors are merged into apiBr. On failure the wrapper is
            // returned without a Result.
            apiBr.Merge(decisionToolResult, true);
            if (!apiBr.IsSuccess)
                return HttpGetResult(apiBr);

            // This line runs only after the success check, so the outcome's Value is available to
            // convert.
            apiBr.Result = _fieldDecisionToolConverter.ConvertBusinessObjectsToDTO(decisionToolResult.Value);

            return HttpGetResult(apiBr);
        }

        /// <summary>
        /// Get specifications of the field with the specified id.
        /// </summary>
        [HttpGet("{id:guid}/specifications")]
        [MapToApiVersion("1.0")]
        [ApiAccessLevel(ApiAccessLevel.External)]
        [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<List<FieldSpecificationWebDTO>>))]
        [SwaggerResponse(403, "Forbidden", typeof(string))]
        [SwaggerResponse(409, "Conflict", typeof(string))]
        [SwaggerResponse(500, "InternalServerError", typeof(string))]
        public async Task<ActionResult<ApiBusinessResult<IEnumerable<FieldSpecificationWebDTO>>>> GetFieldSpecificationsAsync(
            Guid id, int page = 1, int limit = 50, string sort = "")
        {
            var apiBr = new ApiBusinessResult<IEnumerable<FieldSpecificationWebDTO>>();

            var paginationParam = new PaginationManager<FieldSpecification>(page, limit, sort);
            // Pagination violations are merged before the load but do not stop it. They reach the
            // caller through HttpGetResult together with whatever the load adds.
            apiBr.Merge(paginationParam.BusinessResult);
            var fieldSpecificationResult =
                await _fieldService.LoadFieldSpecificationsAsync(id, paginationParam);

            if (!fieldSpecificationResult.IsSuccess)
            {
                apiBr.Merge(fieldSpecificationResult, true);
                return HttpGetResult(apiBr);
            }
            else
            {
                // Only the current page's Results are converted. The service's Total goes into the
                // metadata, so page 2 with limit 50 and a total of 120 tells the client there are
                // three pages.
                apiBr.Result = _fieldSpecificationConverter.ConvertBusinessObjectsToDTO(fieldSpecificationResult.Value.Results);
                apiBr.AddPaginationMetadata(paginationParam.Limit,
                    paginationParam.Page
                    ,fieldSpecificationResult.Value.Total
                    );
            }

            return HttpGetResult(apiBr);
        }

        /// <summary>
        /// Get geometries of the field with the specified id.
        /// </summary>
        [HttpGet("{id:guid}/geometries")]
        [MapToApiVersion("1.0")]
        [ApiAccessLevel(ApiAccessLevel.External)]
        [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<List<FieldGeometryWebDto>>))]
        [SwaggerResponse(403, "Forbidden", typeof(string))]
        [SwaggerResponse(409, "Conflict", typeof(string))]
        [SwaggerResponse(500, "InternalServerError", typeof(string))]
        public async Task<ActionResult<ApiBusinessResult<FieldGeometryWebDto>>> GetFieldGeometriesAsync(Guid id, CancellationToken cancellationToken = default)
        {
            // The steps run in a fixed order: field authorization, then the right check, then the
            // load, then the PlotId check. Each step returns as soon as the wrapper holds an
            // error.
            var apiBr = new ApiBusinessResult<FieldGeometryWebDto>();

            var apiAuthorized = await IsFieldAuthorizedAsync(new List<Guid> { id });
            apiBr.Merge(apiAuthorized);
            // This action stops on any error count from authorization instead of testing
            // IsSuccess.
            if (apiBr.Errors.Count > 0)
            {
                return HttpGetResult(apiBr);
            }

            // The right identifier and kind are passed to the adapter exactly as written here.
            var hasGetFieldGeometriesRight = new HasRightParameter
            {
                RightId = "114",
                RightKind = 2
            };

            // Each entry pairs a right with the message to report when the user lacks it, so the
            // caller sees that message when the check fails.
            var hasGetFieldGeometriesRights = new List<HasRightParameterWithErrorMessage>
            {
                new()
                {
                    HasRightParameter = hasGetFieldGeometriesRight,
                    ErrorMessage = "The user has no access to the geometries."
                }
            };

            var fieldGeometriesRightsResult =
                await _rightAdapter.CheckRightsAsync(hasGetFieldGeometriesRights, cancellationToken);
            
            apiBr.Merge(fieldGeometriesRightsResult);
            if (!apiBr.IsSuccess)
                return HttpGetResult(apiBr);

            var fieldGeometryResult =
                await _fieldService.LoadFieldGeometriesAsync(id);

            apiBr.Merge(fieldGeometryResult);
            if (!apiBr.IsSuccess)
                return HttpGetResult(apiBr);
            // A geometry with a null or empty PlotId counts as not found. The action then returns
            // a bare 404 instead of the business-result wrapper.
            if (GuidHelper.IsNullOrEmpty(fieldGeometryResult.Value?.PlotId))
            {
                return NotFound();
            }
            
            apiBr.Result = _fieldGeometryConverter.ConvertBusinessObjectToDTO(fieldGeometryResult.Value);

            // Different serialization parameters for JsonResult
            var options = new JsonSerializerOptions(_jsonOptions.Value.JsonSerializerOptions);
            // The application's JSON options are copied first, so adding the geometry converter
            // does not change the shared options used by other responses. The converter uses the
            // transformation cache to write geometries in the EPSG geometry format.
            options.Converters.Add(
                new Shared.GeometryBaseJsonConverter(
                    _transformationCache,
                    jsonFormat: GeometryBaseJsonFormats.EpsgGeometry
                )
            );
            // This success path returns a JsonResult directly and does not go through
            // HttpGetResult, because it needs these serializer options.
            return new JsonResult(apiBr, options);
        }

        /// <summary>
        /// Get planted grapes of the field with the specified id.
        /// </summary>
        [HttpGet("{id:guid}/planted-grapes")]
        [MapToApiVersion("1.0")]
        [ApiAccessLevel(ApiAccessLevel.External)]
        [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<List<FieldPlantedGrapeGetDTO>>))]
        [SwaggerResponse(403, "Forbidden", typeof(string))]
        [SwaggerResponse(409, "Conflict", typeof(string))]
        [SwaggerResponse(500, "InternalServerError", typeof(string))]
        public async Task<ActionResult<ApiBusinessResult<List<FieldPlantedGrapeGetDTO>>>> GetFieldPlantedGrapesAsync(
            Guid id,
            int page = 1,
            int limit = 50,
            string sort = "",
            CancellationToken cancellationToken = default)
        {
            var result = new ApiBusinessResult<List<FieldPlantedGrapeGetDTO>>();
            
            // Field authorization runs before the right check. A disconnected user, an unknown id
            // or a forbidden field ends the request at this point.
            result.Merge(await IsFieldAuthorizedAsync(new List<Guid> { id }));
            if (!result.IsSuccess)
                return HttpGetResult(result);

            var hasGetPlantedGrapesRights = new List<HasRightParameterWithErrorMessage>
            {
                new()
                {
                    HasRightParameter = new HasRightParameter
                    {
                        RightId = "195",
                        RightKind = 2
                    },
                    ErrorMessage = "The user has no access to the plantedGrapes."
                }
            };

            // The planted-grapes right is checked only after the field itself has passed
            // authorization.
            var rightResult = await _rightAdapter.CheckRightsAsync(hasGetPlantedGrapesRights, cancellationToken);
            
            result.Merge(rightResult);
            
            if (!result.IsSuccess)
                return HttpGetResult(result);


            // Pagination is validated after the access checks, so a bad page or sort is reported
            // only to callers who already have access.
            var paginationParam = new PaginationManager<FieldPlantedGrape>(page, limit, sort);
            result.Merge(paginationParam.BusinessResult);
            
            // The planted grapes are loaded synchronously, and the outcome is merged so that its
            // errors decide whether any conversion happens.
            var plantedGrapeRes = _fieldService.LoadFieldPlantedGrapes(id, paginationParam);
            result.Merge(plantedGrapeRes);
            
            if (result.IsSuccess)
            {
                result.Result = _fieldPlantedGrapeConverter.ConvertBusinessObjectsToDTO(plantedGrapeRes.Value);
                result.AddPaginationMetadata(paginationParam.Limit, paginationParam.Page, 0);
            }
            
            return HttpGetResult(result);
        }

        /// <summary>
        /// Returns success only when a user is connected and every requested id exists and is
        /// allowed. Errors for individual ids are collected instead of stopping at the first one.
        /// For ids A, B and C, where A is allowed, B is denied and C is unknown, the result holds
        /// one Forbidden error and one Conflict error. An empty list succeeds whenever the service
        /// call succeeds. Error values and error lists become a Result through implicit conversion.
        /// </summary>
        private async Task<Result> IsFieldAuthorizedAsync(List<Guid> fieldIds)
        {
            var errors = new List<Error>();
            //Control to check whether the user is connected.
            if (UserId.HasValue == false)
            {
                // A missing user id is reported as a Conflict, not as unauthorized, and the field
                // service is never called in that case.
                return Error.Conflict("Disconnected User", "A conflict error has occurred.");
            }

            // The service returns a map from field id to an allowed flag. A service failure passes
            // its errors through unchanged.
            var fieldsResult = await _fieldService.AreFieldsAuthorizedAsync(fieldIds);
            if (fieldsResult.IsError)
            {
                return fieldsResult.Errors;
            }
            
            foreach (var fieldId in fieldIds)
            {
                // An id missing from the map is reported as nonexistent with a Conflict error.
                if (!fieldsResult.Value.TryGetValue(fieldId, out var isAllowed))
                {
                    errors.Add(Error.Conflict("", $"Field ID '{fieldId}' does not exist."));
                }
                else if (!isAllowed)
                {
                    // An id that is present but marked false produces a Forbidden error, one for
                    // each denied field.
                    errors.Add(Error.Forbidden("", "This user is not permitted to get this field."));
                }
            }
            
            if (errors.Count > 0)
            {
                return errors;
            }

            return Result.Success();
        }

        /// <summary>
        /// Get fields by year with having potentially the specicifed farmNationalCode.
        /// </summary>
        [HttpGet]
        [MapToApiVersion("1.0")]
        [ApiAccessLevel(ApiAccessLevel.External)]
        [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<List<FieldGetDTO>>))]
        [SwaggerResponse(403, "Forbidden", typeof(string))]
        [SwaggerResponse(409, "Conflict", typeof(string))]
        [SwaggerResponse(500, "InternalServerError", typeof(string))]
        public async Task<ActionResult<ApiBusinessResult<List<FieldGetDTO>>>> GetFieldsBySiretAndYearAsync(
            int harvestYear,
            string farmNationalCode = "",
            string? fromDateTime = null,
            int page = 1,
            int limit = 50,
            string sort = "",
            ProjectionLevel projection = ProjectionLevel.Simple
        )
        {
            var result = new ApiBusinessResult<List<FieldGetDTO>>();

            // The farms the current user is authorized for set the scope, and fields are loaded
            // only for those farms.
            var organisationFarms = await _authorizedFarmAdapter.GetAuthorizedFarmsByUserIdAsync(UserId.Value, default);
            if (!string.IsNullOrEmpty(farmNationalCode))
            {
                // The filter keeps farms whose NationalCode matches exactly, by ordinal and
                // case-sensitive comparison. The sequence is lazy, so both Any and the later
                // Select evaluate it again.
                organisationFarms = organisationFarms.Where(f => string.Equals(f.NationalCode, farmNationalCode));
                if (!organisationFarms.Any())
                {
                    // A code that matches none of the user's farms is rejected with a 400 and the
                    // INVALID_FARMCODE code instead of returning an empty list.
                    result.AddBadRequest("Les Sirets sont invalides.", "INVALID_FARMCODE");
                    return HttpGetResult(result);
                }
            }

            // fromDateTime is parsed into the date passed to the service, and an unparsable value
            // answers through InvalidParameter.
            if (!DateConverter.TryConvertFromDateTime(fromDateTime, out var dateTime))
            {
                return InvalidParameter(result, "fromDateTime");
            }

            var paginationParam = new PaginationManager<Field>(page, limit, sort);
            // Only the ids of the farms that passed the filter are sent to the service, which
            // returns a tuple of the page of fields and the total count.
            var fields = await _fieldService.LoadFieldsAsync(organisationFarms.Select(f => f.Id).ToList(), harvestYear, dateTime, paginationParam, projection);

            result.Merge(fields);
            if (result.IsSuccess)
            {
                // Item1 holds the page of fields and Item2 holds the total used in the pagination
                // metadata.
                result.Result = _fieldConverter.ConvertBusinessObjectsToDTO(fields.Value.Item1);
                result.AddPaginationMetadata(paginationParam.Limit, paginationParam.Page, fields.Value.Item2);
            }

            return HttpGetResult(result);
        }

        /// <summary>
        /// Get specific field given its id with the projection specified Defaults to Simple.
        /// </summary>

        [HttpGet("{id:guid}")]
        [MapToApiVersion("1.0")]
        [ApiAccessLevel(ApiAccessLevel.External)]
        [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<FieldGetDTO>))]
        [SwaggerResponse(403, "Forbidden", typeof(string))]
        [SwaggerResponse(409, "Conflict", typeof(string))]
        [SwaggerResponse(500, "InternalServerError", typeof(string))]
        public async Task<ActionResult<ApiBusinessResult<FieldGetDTO>>> GetFieldByIdAsync(Guid id, ProjectionLevel projection = ProjectionLevel.Simple)
        {
            var result = new ApiBusinessResult<FieldGetDTO>();

            // The field must pass authorization before it is loaded, and any authorization error
            // returns the wrapper at once.
            var authorizedResult = await IsFieldAuthorizedAsync(new List<Guid> { id });
            result.Merge(authorizedResult);
            if (result.Errors.Count > 0)
            {
                return HttpGetResult(result);
            }

            var field = await _fieldService.LoadFieldAsync(id, projection);
            result.Merge(field);
            // A successful load with a null value leaves Result unset, and HttpGetResult then
            // decides the status code.
            if (result.IsSuccess && field.Value is not null)
            {
                result.Result = _fieldConverter.ConvertBusinessObjectToDTO(field.Value);
            }

            return HttpGetResult(result);
        }

        /// <summary>
        /// Get crop of the field with the specified id.
        /// </summary>
        /// <param name="id">Field ID</param>
        [HttpGet("{id:guid}/crops")]
        [MapToApiVersion("1.0")]
        [ApiAccessLevel(ApiAccessLevel.External)]
        [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<FieldCropGetDTO>))]
        [SwaggerResponse(403, "Forbidden", typeof(string))]
        [SwaggerResponse(409, "Conflict", typeof(string))]
        [SwaggerResponse(500, "InternalServerError", typeof(string))]
        public async Task<ActionResult<ApiBusinessResult<FieldCropGetDTO>>> GetFieldCropAsync(Guid id)
        {
            var apiBr = new ApiBusinessResult<FieldCropGetDTO>();
            
            var isAuthorized = await IsFieldAuthorizedAsync(new List<Guid> { id });
            apiBr.Merge(isAuthorized);
            
            if (!apiBr.IsSuccess)
                return HttpGetResult(apiBr);

            var fieldCropResult =
                _fieldService.LoadFieldCrop(id);

            apiBr.Merge(fieldCropResult);
            // An empty CropId counts as the field having no crop, so Result stays unset even
            // though the load succeeded.
            if (apiBr.IsSuccess && fieldCropResult.Value != null && fieldCropResult.Value.CropId != Guid.Empty)
            {
                apiBr.Result = _fieldCropConverter.ConvertBusinessObjectToDTO(fieldCropResult.Value);
            }

            return HttpGetResult(apiBr);
        }

        [HttpGet("{id:guid}/activities")]
        [MapToApiVersion("1.0")]
        [ApiAccessLevel(ApiAccessLevel.External)]
        [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<List<ActivityGetDTOV1>>))]
        [SwaggerResponse(403, "Forbidden", typeof(string))]
        [SwaggerResponse(409, "Conflict", typeof(string))]
        [SwaggerResponse(400, "BadRequest", typeof(string))]
        [SwaggerResponse(500, "InternalServerError", typeof(string))]
        public async Task<ActionResult<ApiBusinessResult<List<ActivityGetDTOV1>>>> GetFieldActivitiesAsync(
            Guid id,
            string operationKindIds = "",
            int status = 7,
            string? fromDateTime = null,
            int page = 1,
            int limit = 50,
            string sort = "",
            CancellationToken cancellationToken = default
        )
        {
            var apiBr = new ApiBusinessResult<List<ActivityGetDTOV1>>();

            // Unlike the geometry and planted-grapes actions, this one checks the right before
            // field authorization.
            var hasGetFieldActivitiesRight = new HasRightParameter
            {
                RightId = "99",
                RightKind = 2
            };

            var hasGetFieldActivitiesRights = new List<HasRightParameterWithErrorMessage>
            {
                new()
                {
                    HasRightParameter = hasGetFieldActivitiesRight,
                    ErrorMessage = "The user has no access to the activities."
                }
            };

            var activitiesRightsResult =
                await _rightAdapter.CheckRightsAsync(hasGetFieldActivitiesRights, cancellationToken);

            apiBr.Merge(activitiesRightsResult);
            if (!apiBr.IsSuccess)
                return HttpGetResult(apiBr);

            var apiAuthorized = await IsFieldAuthorizedAsync(new List<Guid> { id });
            apiBr.Merge(apiAuthorized);
            if (!apiBr.IsSuccess)
            {
                return HttpGetResult(apiBr);
            }

            // The comma-separated kinds are trimmed and empty entries skipped, so "3, 7,,12" gives
            // [3, 7, 12] and an empty string gives an empty list.
            var operationKindIdsList = new List<int>();
            foreach (var i in operationKindIds.Split(',').Select(s => s.Trim()).Where(i => i.IsNotNullOrEmpty()))
            {
                try
                {
                    // A non-numeric or out-of-range entry such as "3,x" stops the request with a
                    // 400 whose message includes the parsing exception's text.
                    operationKindIdsList.Add(int.Parse(i));
                }
                catch (Exception ex)
                {
                    var sb = new StringBuilder();
                    sb.Append("Incorrect operationKindIds format. ");
                    sb.Append(ex.Message);
                    AddError(apiBr, 400, sb.ToString());
                    return HttpGetResult(apiBr);
                }
            }

            // Status must fall within 1 to 7, and the default of 7 is accepted.
            if (status < 1 || status > 7)
            {
                AddError(apiBr, 400, "Incorrect status value (expected range : 1-7)");
                return HttpGetResult(apiBr);
            }

            if (!DateConverter.TryConvertFromDateTime(fromDateTime, out var dateTimeFrom))
            {
                return InvalidParameter(apiBr, nameof(fromDateTime));
            }
            var paginationParam = new PaginationManager<Activity>(page, limit, sort);
            // Unlike the other pagination uses, violations here stop the request. All messages are
            // joined with line breaks into a single 400 error.
            if (paginationParam.BusinessResult.HasViolations())
            {
                var sb = new StringBuilder();
                foreach (var v in paginationParam.BusinessResult.Violations.Select(v => v.Message))
                {
                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                    }
                    sb.Append(v);
                }
                AddError(apiBr, 400, sb.ToString());
                return HttpGetResult(apiBr);
            }

            // The field is passed as a one-item id list together with an empty second id list, the
            // parsed kinds, the status and the start date.
            var activitiesResult =
                await _activityService.LoadActivitiesAsync(new List<Guid> { id }, new List<Guid>(), operationKindIdsList, status,
                    dateTimeFrom, paginationParam);

            apiBr.Merge(activitiesResult);
            if (apiBr.IsSuccess && activitiesResult.Value is not null)
            {
                // Activities are converted one by one, and TotalCount from the service fills the
                // pagination metadata.
                apiBr.Result = activitiesResult.Value.Activities.Select(ActivityGetConverterV1.ConvertBusinessObjectToDTO).ToList();
                apiBr.AddPaginationMetadata(paginationParam.Limit, paginationParam.Page, activitiesResult.Value.TotalCount);
            }

            return HttpGetResult(apiBr);
        }

        /// <summary>
        /// Wraps a message in a new BusinessResult with the given error kind and merges it into the
        /// activity wrapper. The callers in this file pass only 400.
        /// </summary>
        private static void AddError(ApiBusinessResult<List<ActivityGetDTOV1>> apiBr, int errorKind, string msg)
        {
            var businessResult = new BusinessResult();
            businessResult.AddError(errorKind, msg);
            apiBr.Merge(businessResult);
        }

        /// <summary>
        /// Retrieves all the deleted fields since the given date.
        /// </summary>
        /// <param name="fromDateTime">If null, get all deleted fields.</param>
        /// <returns>A list of fields's id.</returns>
        [HttpGet("deleted-items")]
        [MapToApiVersion("1.0")]
        [ApiAccessLevel(ApiAccessLevel.External)]
        [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<List<Guid>>))]
        [SwaggerResponse(403, "Forbidden", typeof(string))]
        [SwaggerResponse(409, "Conflict", typeof(string))]
        [SwaggerResponse(400, "BadRequest", typeof(string))]
        [SwaggerResponse(500, "InternalServerError", typeof(string))]
        public ActionResult<ApiBusinessResult<List<Guid>>> GetDeletedItems(string? fromDateTime = null)
        {
            var apiBr = new ApiBusinessResult<List<Guid>>();

            // fromDateTime is converted first, and an unparsable value answers through
            // InvalidParameter before the service is called.
            if (!DateConverter.TryConvertFromDateTime(fromDateTime, out var dateTime))
            {
                return InvalidParameter(apiBr, "fromDateTime");
            }

            var result = _fieldService.GetDeletedItemIds(dateTime);

            apiBr.Merge(result);
            if (apiBr.IsSuccess)
            {
                // The null-forgiving operator is used here, and this line is reached only when the
                // merged outcome succeeded.
                apiBr.Result = result!.Value;
            }

            return HttpGetResult(apiBr);
        }

        /// <summary>
        /// Delete the field with the given id.
        /// </summary>
        /// <param name="id">Field id</param>
        /// <returns>The id of the deleted field.</returns>
        [HttpDelete("{id:guid}")]
        [MapToApiVersion("1.0")]
        [ApiAccessLevel(ApiAccessLevel.External)]
        [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<Guid>))]
        [SwaggerResponse(403, "Forbidden", typeof(string))]
        [SwaggerResponse(409, "Conflict", typeof(string))]
        [SwaggerResponse(500, "InternalServerError", typeof(string))]
        public async Task<ActionResult<ApiBusinessResult<Guid>>> DeleteFieldAsync(Guid id, CancellationToken cancellationToken = default)
        {
            var resultBr = new ApiBusinessResult<Guid>();

            // The route's guid constraint accepts the all-zero id, so it is rejected here with a
            // 400 before any authorization or deletion.
            if (id.Equals(Guid.Empty))
            {
                resultBr.AddBadRequest("The identifier cannot be empty.", "INVALID_PARAMETER_VALUE");
            }

            if (!resultBr.IsSuccess)
            {
                return HttpGetResult(resultBr);
            }

            // The field must be authorized for the current user before the service is asked to
            // delete it.
            var apiAuthorized = await IsFieldAuthorizedAsync(new List<Guid> { id });
            resultBr.Merge(apiAuthorized);
            if (!resultBr.IsSuccess)
            {
                return HttpGetResult(resultBr);
            }

            // Only a successful deletion continues. Failures return through HttpGetResult with the
            // service's errors merged in.
            var deleteFieldResult = await _fieldService.DeleteFieldAsync(id, cancellationToken);
            resultBr.Merge(deleteFieldResult);

            if (!resultBr.IsSuccess)
            {
                return HttpGetResult(resultBr);
            }

            resultBr.Result = id;

            // Success answers through HttpDeleteResult, with the deleted id as the payload.
            return HttpDeleteResult(resultBr);
        }

        /// <summary>
        /// Are Fields Authorized
        /// </summary>
        /// <returns>a boolean.</returns>
        [HttpPost("are-fields-authorized")]
        [MapToApiVersion("1.0")]
        [ApiAccessLevel(ApiAccessLevel.External)]
        [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<List<Guid>>))]
        public async Task<ActionResult<ApiBusinessResult<bool>>> AreFieldsAuthorizedAsync([FromBody] List<Guid> ids)
        {
            var apiBr = new ApiBusinessResult<bool>();
            // True only when every id exists and is allowed. A single unknown or denied id makes
            // the whole answer false.
            var result = await IsFieldAuthorizedAsync(ids);
            apiBr.Result = result.IsSuccess;
            // The authorization errors are merged after Result is set, so a false answer still
            // reports which ids failed.
            apiBr.Merge(result);
            return HttpGetResult(apiBr);
        }

        /// <summary>
        /// Are Fields Authorized
        /// </summary>
        /// <returns>a list of fields id</returns>
        [HttpPost("authorized-list")]
        [MapToApiVersion("2.0")]
        [ApiAccessLevel(ApiAccessLevel.External)]
        [ProducesResponseType<List<Guid>>(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(500)]
        public async Task<IActionResult> AuthorizedFieldsAsync([FromBody] List<Guid> ids)
        {

            // This calls the service directly and skips the connected-user check that
            // IsFieldAuthorizedAsync performs.
            var fieldsResult = await _fieldService.AreFieldsAuthorizedAsync(ids);
            
            // Only ids whose flag is true are returned, and unknown or denied ids are dropped
            // without an error. For A allowed, B denied and C unknown, the response is [A].
            return fieldsResult.Match(
                (result, warn) => Ok(result.Where(kv => kv.Value).Select(kv => kv.Key).ToList(), warn),
                Problem
            );
        }
        #endregion
        
        private static GetFieldSpecificationRequest FixPaginationRequest(GetFieldSpecificationRequest request)
        {
            // GetBoundedPagination supplies the page and a limit defaulting to 50 and capped at
            // 200.
            var (page, limit) = request.GetBoundedPagination(defaultLimit: 50, maxLimit:200);
            
            // The with expression builds a new request carrying the bounded values and leaves the
            // incoming instance unchanged.
            request = request with
            {
                Limit = limit, 
                Page = page
            };
            return request;
        }
    }
}
