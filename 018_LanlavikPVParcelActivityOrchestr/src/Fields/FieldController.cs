using System.Text.Json;

using Asp.Versioning;


using Lanlavik.IC.Projections;
using Lanlavik.PV.ParcelActivity.Orchestrator.Activities;
using Lanlavik.PV.ParcelActivity.Orchestrator.Fields.Entities;
using Lanlavik.PV.ParcelActivity.Orchestrator.Fields.Entities.Requests;
using Lanlavik.PV.ParcelActivity.Orchestrator.Fields.FieldSpecifications;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Requests;
using Lanlavik.Web.Http;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

using Swashbuckle.AspNetCore.Annotations;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Fields;

/// <summary>
/// api routes for fields.
/// </summary>
[ApiVersion(1)]
[ApiVersion(2)]
[Route("api/parcelactivity/v{version:apiVersion}/fields")]
public class FieldController(
    IFieldOrchestrator fieldOrchestrator,
    ILogger<FieldController> logger,
    TransformationCache transformationCache,
    IOptions<JsonOptions> jsonOptions)
    : PVServiceProviderController
{
    /// <summary>
    /// Every endpoint hands its work to the orchestrator. This controller only maps the
    /// orchestrator's results to HTTP responses: HttpResult on the V1 routes, and Match with Ok or
    /// Problem on the V2 routes.
    /// </summary>
    private readonly IFieldOrchestrator _fieldOrchestrator = fieldOrchestrator;
    /// <summary>
    /// Kept from the primary constructor so the logger stays available to members of this class.
    /// </summary>
    private readonly ILogger<FieldController> _logger = logger;
    /// <summary>
    /// Needed only by the geometry converter in GetFieldGeometriesAsync. It is passed per request
    /// into a new converter rather than being registered globally.
    /// </summary>
    private readonly TransformationCache _transformationCache = transformationCache;
    /// <summary>
    /// These are the application's configured MVC JSON options. They are only read as the base for
    /// a per-request copy, and are never changed here.
    /// </summary>
    private readonly IOptions<JsonOptions> _jsonOptions = jsonOptions;

    /// <summary>
    /// Get the fieldsbooks activities.
    /// Nouvelle API pour la recherche des activit&#233;s d&apos;une parcelle portant sur les actions &#xab; Travaux &#xbb; et les
    /// actions &#xab; Observations &#xbb;
    /// </summary>
    /// <response code="200">The activities operation has been done.</response>
    /// <response code="204">OK but no content</response>
    /// <response code="403">Probl&#232;me d&apos;accès &#224; la ressource</response>
    /// <response code="409">Conflit lors de la requete (par exemple, la version de l&apos;entité attendue n&apos;est pas la bonne)</response>
    /// <response code="400">Erreur de validation des paramètres trames</response>
    /// <response code="500">Erreur technique du MS</response>
    [HttpGet("{id:guid}/activities")]
    [MapToApiVersion(1)]
    [ApiAccessLevel(ApiAccessLevel.BusinessRule)]
    [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<List<ActivityGetDTO>>))]
    [SwaggerResponse(403, "Forbidden", typeof(string))]
    [SwaggerResponse(409, "Conflict", typeof(string))]
    [SwaggerResponse(400, "BadRequest", typeof(string))]
    [SwaggerResponse(500, "InternalServerError", typeof(string))]
    public async Task<ActionResult<ApiBusinessResult<List<ActivityGetDTO>>>> GetFieldActivitiesAsync(
        Guid id,
        string operationKindIds = "",
        int status = 7,
        string? fromDateTime = null,
        int page = 1,
        int limit = 50,
        string sort = "") => HttpResult(await _fieldOrchestrator.CallGetFieldActivitiesAsync(
        id: id, operationKindIds: operationKindIds, status: status, fromDateTime: fromDateTime, page: page, limit: limit, sort: sort));

    /// <summary>
    /// Delete a field.
    /// </summary>
    /// <response code="200">The Delete operation is done. </response>
    /// <response code="403">Problem d&apos;accès &#224; la ressource</response>
    /// <response code="409">Conflit lors de la requete (par exemple, la version de l&apos;entité attendue n&apos;est pas la bonne)</response>
    /// <response code="400">Erreur de validation des paramètres trames</response>
    /// <response code="500">Erreur technique du MS</response>
    [HttpDelete("{id:guid}")]
    [MapToApiVersion(1)]
    [ApiAccessLevel(ApiAccessLevel.BusinessRule)]
    [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<Guid>))]
    [SwaggerResponse(403, "Forbidden", typeof(string))]
    [SwaggerResponse(409, "Conflict", typeof(string))]
    [SwaggerResponse(400, "BadRequest", typeof(string))]
    [SwaggerResponse(500, "InternalServerError", typeof(string))]
    public async Task<ActionResult<ApiBusinessResult<Guid>>> DeleteAsync([FromRoute] Guid id) =>
        HttpResult(await _fieldOrchestrator.CallDeleteFieldAsync(id));

    /// <summary>
    /// Get the deleted items since a number of days and for a provided SIRET.
    /// </summary>
    /// <response code="200">The get operation is done. </response>
    /// <response code="403">Problem d&apos;accès &#224; la ressource</response>
    /// <response code="409">Conflit lors de la requete (par exemple, la version de l&apos;entité attendue n&apos;est pas la bonne)</response>
    /// <response code="400">Erreur de validation des paramètres trames</response>
    /// <response code="500">Erreur technique du MS</response>
    [HttpGet("deleted-items")]
    [MapToApiVersion(1)]
    [ApiAccessLevel(ApiAccessLevel.BusinessRule)]
    [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<List<Guid>>))]
    [SwaggerResponse(403, "Forbidden", typeof(string))]
    [SwaggerResponse(409, "Conflict", typeof(string))]
    [SwaggerResponse(400, "BadRequest", typeof(string))]
    [SwaggerResponse(500, "InternalServerError", typeof(string))]
    public async Task<ActionResult<ApiBusinessResult<List<Guid>>>> GetDeletedItemsAsync(string? fromDateTime = null) =>
        HttpResult(await _fieldOrchestrator.CallGetDeletedItemsAsync(fromDateTime));

    /// <summary>
    /// Get the fieldsbooks crop informations for a field.
    /// </summary>
    /// <response code="200">The fieldsbooks operation has been done.</response>
    /// <response code="403">Probl&#232;me d&apos;accès &#224; la ressource</response>
    /// <response code="409">Conflit lors de la requete (par exemple, la version de l&apos;entité attendue n&apos;est pas la bonne)</response>
    /// <response code="500">Erreur technique du MS</response>
    [HttpGet("{id:guid}/crops")]
    [MapToApiVersion(1)]
    [ApiAccessLevel(ApiAccessLevel.BusinessRule)]
    [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<FieldCropGetDTO>))]
    [SwaggerResponse(403, "Forbidden", typeof(string))]
    [SwaggerResponse(409, "Conflict", typeof(string))]
    [SwaggerResponse(500, "InternalServerError", typeof(string))]
    public async Task<ActionResult<ApiBusinessResult<FieldCropGetDTO>>> GetFieldCropAsync(Guid id) =>
        HttpResult(await _fieldOrchestrator.CallGetFieldCropAsync(id));

    /// <summary>
    /// Get the fieldsbooks agatha information for a field.
    /// </summary>
    /// <response code="200">The get Agatha Function Result operation has been done.</response>
    /// <response code="403">Problem d&apos;accès &#224; la ressource</response>
    /// <response code="409">Conflit lors de la requete (par exemple, la version de l&apos;entité attendue n&apos;est pas la bonne)</response>
    /// <response code="500">Erreur technique du MS</response>
    [HttpGet("{id:guid}/ppp-decision-tools")]
    [MapToApiVersion(1)]
    [ApiAccessLevel(ApiAccessLevel.BusinessRule)]
    [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<List<FieldDecisionToolWebDto>>))]
    [SwaggerResponse(403, "Forbidden", typeof(string))]
    [SwaggerResponse(409, "Conflict", typeof(string))]
    [SwaggerResponse(500, "InternalServerError", typeof(string))]
    public async Task<ActionResult<ApiBusinessResult<List<FieldDecisionToolWebDto>>>> GetFieldDecisionToolAsync(Guid id) =>
        HttpResult(await _fieldOrchestrator.CallGetFieldDecisionToolAsync(id));

    /// <summary>
    /// Get the fieldsbooks geometry informations for a field.
    /// </summary>
    /// <response code="200">The get Geometry Function Result operation has been done.</response>
    /// <response code="403">Problem d&apos;accès &#224; la ressource</response>
    /// <response code="409">Conflit lors de la requete (par exemple, la version de l&apos;entité attendue n&apos;est pas la bonne)</response>
    /// <response code="500">Erreur technique du MS</response>
    [HttpGet("{id:guid}/geometries")]
    [MapToApiVersion(1)]
    [ApiAccessLevel(ApiAccessLevel.BusinessRule)]
    [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<List<FieldGeometryWebDto>>))]
    [SwaggerResponse(403, "Forbidden", typeof(string))]
    [SwaggerResponse(409, "Conflict", typeof(string))]
    [SwaggerResponse(500, "InternalServerError", typeof(string))]
    public async Task<IActionResult> GetFieldGeometriesAsync(Guid id)
    {
        var result = await _fieldOrchestrator.CallGetFieldGeometriesAsync(id);
        // Check for success before building the copied serializer options. That way a failed call
        // does not pay for cloning them.
        if (!result.IsSuccess)
        {
            // The failure path uses StatusCode and the normal formatter with the default options.
            // It does not use the geometry converter, and error payloads are expected to carry no
            // geometries. The cast means result.Status must hold a valid HTTP status code value;
            // whatever number it has is sent as-is.
            return StatusCode((int)result.Status, result);
        }

        // Copy the app-wide serializer options rather than adding the converter to them directly.
        // The shared JsonSerializerOptions instance becomes read-only once it has been used for
        // serialization, so adding a converter to it would throw. Even before that point, adding
        // to it would leak the geometry converter into every other response. The copy keeps the
        // configured naming, casing and converters, and adds the geometry handling only for this
        // one response.
        JsonSerializerOptions options = new(_jsonOptions.Value.JsonSerializerOptions);
        // Only this endpoint registers the geometry converter. It needs the transformation cache,
        // which is why the controller takes that dependency. Other endpoints that return geometry
        // types serialize them with the plain configured options.
        options.Converters.Add(new GeometryBaseJsonConverter(_transformationCache));
        // A JsonResult with its own options skips the MVC output formatter and the configured
        // serializer settings. The options built above decide the whole payload shape. No status
        // code is set on it, so the success path is always sent as 200.
        return new JsonResult(result, options);
    }

    /// <summary>
    /// Get the fieldsbooks planted grapes informations for a field.
    /// </summary>
    /// <response code="200">The get Planted Grape operation has been done.</response>
    /// <response code="403">Problem d&apos;accès &#224; la ressource</response>
    /// <response code="409">Conflit lors de la requete (par exemple, la version de l&apos;entité attendue n&apos;est pas la bonne)</response>
    /// <response code="500">Erreur technique du MS</response>
    [HttpGet("{id:guid}/planted-grapes")]
    [MapToApiVersion(1)]
    [ApiAccessLevel(ApiAccessLevel.BusinessRule)]
    [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<List<FieldPlantedGrapeGetDTO>>))]
    [SwaggerResponse(403, "Forbidden", typeof(string))]
    [SwaggerResponse(409, "Conflict", typeof(string))]
    [SwaggerResponse(500, "InternalServerError", typeof(string))]
    public async Task<ActionResult<ApiBusinessResult<List<FieldPlantedGrapeGetDTO>>>> GetFieldPlantedGrapesAsync(
        Guid id,
        int page = 1,
        int limit = 50,
        string sort = "") => HttpResult(await _fieldOrchestrator.CallGetFieldPlantedGrapesAsync(id: id, page: page, limit: limit, sort: sort));

    /// <summary>
    /// Get a filtered list of fields from a PostBody.
    /// </summary>
    [HttpPost("filters")]
    [MapToApiVersion(2)]
    [ApiAccessLevel(ApiAccessLevel.None)]
    [ProducesResponseType<IPaginationOffset<GetFieldFiltersResponse>>(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetFieldsAsync([AsParameters] GetFieldFiltersRequest request, CancellationToken cancellationToken = default) =>
        (await _fieldOrchestrator.PostFieldsFilterAsync(request, cancellationToken))
            .Match(Ok, Problem);

    /// <summary>
    /// Get the fieldsbooks agatha information for a field (V2).
    /// </summary>
    /// <response code="200">The get Agatha Function Result operation has been done.</response>
    /// <response code="204">OK but no content</response>
    /// <response code="400">Erreur de validation des paramètres trames</response>
    /// <response code="401">Problème de droits d&apos;accès à la ressource</response>
    /// <response code="403">Problème de droits d&apos;accès à la ressource</response>
    /// <response code="404">239 - KO Impossible to identify the field - Impossible d&#146;identifier la parcelle</response>
    /// <response code="500">KO Technical Error – Please contact support. </response>
    [HttpGet("{id:guid}/ppp-decision-tools")]
    [MapToApiVersion(2)]
    [ApiAccessLevel(ApiAccessLevel.None)]
    [ProducesResponseType<ApiResultWrapper<IReadOnlyCollection<FieldDecisionToolWebDto>>>(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetFieldDecisionToolAsyncV2([FromRoute] Guid id, CancellationToken cancellationToken = default) =>
        (await _fieldOrchestrator.GetFieldDecisionToolsAsync(id, cancellationToken))
            .Match<ActionResult>(
                (IEnumerable<FieldDecisionToolWebDto> decisionToolList, List<Warning> warnings) =>
                {
                    // An empty decision-tool list is not treated as an error. It becomes a 204
                    // below instead of a 200 with an empty array, so clients of V2 must handle a
                    // response with no body. The sequence is checked here and then materialized
                    // again by ToList on the next line.
                    if (decisionToolList.Any())
                    {
                        // The list goes back together with the warnings the orchestrator
                        // collected, so a 200 can still carry non-blocking warnings beside the
                        // data.
                        return Ok(decisionToolList.ToList(), warnings);
                    }

                    // On the empty path the warnings are not returned, because a 204 carries no
                    // body.
                    return NoContent();
                },
                Problem);

    /// <summary>
    /// Get a filtered list of field crops from a PostBody.
    /// </summary>
    [HttpPost("crops")]
    [MapToApiVersion(2)]
    [ApiAccessLevel(ApiAccessLevel.None)]
    [ProducesResponseType<List<CropReadModel>>(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetFieldCropsAsync([FromBody] GetCropsFiltersRequest request, CancellationToken cancellationToken = default) =>
        (await _fieldOrchestrator.PostFieldCropsFilterAsync(request, cancellationToken))
            .Match(Ok, Problem);

    /// <summary>
    /// Get the fieldsbooks specifications informations for a field (V2).
    /// </summary>
    /// <response code="200">The get Specification operation has been done.</response>
    /// <response code="400">Erreur de validation des paramètres trames</response>
    /// <response code="401">Problème de droits d&apos;accès à la ressource</response>
    /// <response code="403">Problème de droits d&apos;accès à la ressource</response>
    /// <response code="404">239 - KO Impossible to identify the field - Impossible d&#146;identifier la parcelle</response>
    /// <response code="500">KO Technical Error – Please contact support. </response>
    [HttpGet("{id:guid}/specifications")]
    [MapToApiVersion(2)]
    [ApiAccessLevel(ApiAccessLevel.BusinessRule)]
    [ProducesResponseType<IPaginationOffset<GetFieldSpecificationsResponse>>(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetFieldSpecificationsAsyncV2(
        [FromRoute] Guid id,
        [AsParameters] GetFieldSpecificationsRequest request,
        CancellationToken cancellationToken = default) =>
        (await _fieldOrchestrator.CallGetFieldSpecificationsAsyncV2(id, request, cancellationToken))
            .Match(Ok, Problem);

    /// <summary>
    /// Get the fieldsbooks specifications informations for a field.
    /// </summary>
    /// <response code="200">The get Specification operation has been done.</response>
    /// <response code="403">Problem d&apos;accès &#224; la ressource</response>
    /// <response code="409">Conflit lors de la requete (par exemple, la version de l&apos;entité attendue n&apos;est pas la bonne)</response>
    /// <response code="500">Erreur technique du MS</response>
    [HttpGet("{id:guid}/specifications")]
    [MapToApiVersion(1)]
    [ApiAccessLevel(ApiAccessLevel.BusinessRule)]
    [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<List<FieldSpecificationWebDTO>>))]
    [SwaggerResponse(403, "Forbidden", typeof(string))]
    [SwaggerResponse(409, "Conflict", typeof(string))]
    [SwaggerResponse(500, "InternalServerError", typeof(string))]
    public async Task<ActionResult<ApiBusinessResult<List<FieldSpecificationWebDTO>>>> GetFieldSpecificationsAsync(
        Guid id,
        int page = 1,
        int limit = 50,
        string sort = "") => HttpResult(await _fieldOrchestrator.CallGetFieldSpecificationsAsync(id, page, limit, sort));

    /// <summary>
    /// Get the fieldsbooks informations for a field.
    /// </summary>
    /// <response code="200">The fieldsbooks operation has been done.</response>
    /// <response code="403">Problem d&apos;accès &#224; la ressource</response>
    /// <response code="409">Conflit lors de la requete (par exemple, la version de l&apos;entité attendue n&apos;est pas la bonne)</response>
    /// <response code="500">Erreur technique du MS</response>
    [HttpGet("{id:guid}")]
    [MapToApiVersion(1)]
    [ApiAccessLevel(ApiAccessLevel.BusinessRule)]
    [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<FieldGetDTO>))]
    [SwaggerResponse(403, "Forbidden", typeof(string))]
    [SwaggerResponse(409, "Conflict", typeof(string))]
    [SwaggerResponse(500, "InternalServerError", typeof(string))]
    public async Task<ActionResult<ApiBusinessResult<FieldGetDTO>>> GetFieldByIdAsync(Guid id, ProjectionLevel projection = ProjectionLevel.Full) =>
        HttpResult(await _fieldOrchestrator.CallGetFieldByIdAsync(id, projection));

    /// <summary>
    /// Get information about field list.
    /// </summary>
    /// <response code="200">The get operation is done. </response>
    /// <response code="403">Problem d&apos;accès &#224; la ressource</response>
    /// <response code="409">Conflit lors de la requete (par exemple, la version de l&apos;entité attendue n&apos;est pas la bonne)</response>
    /// <response code="500">Erreur technique du MS</response>
    [HttpGet]
    [MapToApiVersion(1)]
    [ApiAccessLevel(ApiAccessLevel.BusinessRule)]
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
        ProjectionLevel projection = ProjectionLevel.Full) =>
        HttpResult(
            await _fieldOrchestrator.CallGetFieldsBySiretAndYearAsync(harvestYear: harvestYear, farmNationalCode: farmNationalCode, fromDateTime: fromDateTime, page: page, limit: limit, sort: sort, projection: projection));
}
