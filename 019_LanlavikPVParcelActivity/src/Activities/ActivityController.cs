using Asp.Versioning;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Extensions;
using Lanlavik.Web.Http;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;

namespace Lanlavik.PV.ParcelActivity.Activities
{
    /// <summary>
    /// Activities (v1), as the orchestrator forwards them: list, create, update, delete.
    /// </summary>
    [Route("api/parcelactivity/v{version:apiVersion}/activities/internal")]
    [ApiVersion("1.0")]
    [ApiController]
    public class ActivityController(IActivityService activityService, IAuthorizedFarmAdapter authorizedFarmAdapter) : PVServiceProviderController
    {
        /// <summary>
        /// The activities of the user's farms (those of the national codes given, or all), filtered by harvest year,
        /// fields, operation kinds, status (1-7) and modification date, one page of them.
        /// </summary>
        [HttpGet]
        [MapToApiVersion("1.0")]
        [ApiAccessLevel(ApiAccessLevel.External)]
        [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<List<ActivityGetDTOV1>>))]
        public async Task<ActionResult<ApiBusinessResult<List<ActivityGetDTOV1>>>> GetActivitiesAsync(
            int? harvestYear = null,
            string fieldIds = "",
            string farmNationalCodes = "",
            string operationKindIds = "",
            int status = 7,
            string? fromDateTime = null,
            int page = 1,
            int limit = 50,
            string sort = "",
            CancellationToken cancellationToken = default)
        {
            var apiBr = new ApiBusinessResult<List<ActivityGetDTOV1>>();

            var fieldIdList = new List<Guid>();
            foreach (var fieldId in Split(fieldIds))
            {
                if (!Guid.TryParse(fieldId, out var id))
                {
                    return InvalidParameter(apiBr, nameof(fieldIds));
                }

                fieldIdList.Add(id);
            }

            var operationKindIdList = new List<int>();
            foreach (var operationKindId in Split(operationKindIds))
            {
                if (!int.TryParse(operationKindId, out var id))
                {
                    return InvalidParameter(apiBr, nameof(operationKindIds));
                }

                operationKindIdList.Add(id);
            }

            if (status < 1 || status > 7)
            {
                apiBr.AddBadRequest("Incorrect status value (expected range : 1-7)", InvalidParameterCode);
                return HttpGetResult(apiBr);
            }

            if (!DateConverter.TryConvertFromDateTime(fromDateTime, out var dateTimeFrom))
            {
                return InvalidParameter(apiBr, nameof(fromDateTime));
            }

            var paginationManager = new PaginationManager<Activity>(page, limit, sort);
            apiBr.Merge(paginationManager.BusinessResult);
            if (!apiBr.IsSuccess)
            {
                return HttpGetResult(apiBr);
            }

            // Only the farms the user is authorized on, narrowed to the national codes asked for.
            var nationalCodes = Split(farmNationalCodes).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var farms = await authorizedFarmAdapter.GetAuthorizedFarmsAsync(cancellationToken);
            var farmIds = (farms ?? [])
                .Where(farm => nationalCodes.Count == 0 || (farm.NationalCode is not null && nationalCodes.Contains(farm.NationalCode)))
                .Select(farm => farm.Id)
                .ToList();
            if (farmIds.Count == 0)
            {
                apiBr.Result = [];
                apiBr.AddPaginationMetadata(paginationManager.Limit, paginationManager.Page, 0);
                return HttpGetResult(apiBr);
            }

            var activitiesResult = await activityService.LoadActivitiesAsync(fieldIdList, farmIds, harvestYear, operationKindIdList, status, dateTimeFrom, paginationManager);
            apiBr.Merge(activitiesResult);
            if (apiBr.IsSuccess && activitiesResult.Value is not null)
            {
                apiBr.Result = activitiesResult.Value.Activities.Select(ActivityGetConverterV1.ConvertBusinessObjectToDTO).ToList();
                apiBr.AddPaginationMetadata(paginationManager.Limit, paginationManager.Page, activitiesResult.Value.TotalCount);
            }

            return HttpGetResult(apiBr);
        }

        /// <summary>
        /// Creates an activity; the answer is the activity as completed and written.
        /// </summary>
        [HttpPost]
        [MapToApiVersion("1.0")]
        [ApiAccessLevel(ApiAccessLevel.External)]
        [SwaggerResponse(201, "Created", typeof(ApiBusinessResult<ActivityGetDTOV1>))]
        public async Task<ActionResult<ApiBusinessResult<ActivityGetDTOV1>>> PostActivityAsync([FromBody] ActivityPostDTO activityDto)
        {
            var apiBr = new ApiBusinessResult<ActivityGetDTOV1>();
            var activity = ActivityPostConverter.ConvertDTOToBusinessObject(activityDto);
            var addResult = await activityService.AddActivityAsync(activity);
            apiBr.Merge(addResult);
            if (apiBr.IsSuccess)
            {
                apiBr.Result = ActivityGetConverterV1.ConvertBusinessObjectToDTO(
                    addResult is Shared.ErrorHandler.Result<Activity> added ? added.Value : activity);
            }

            return HttpPostResult(apiBr);
        }

        /// <summary>
        /// Updates an activity (the one of the id posted).
        /// </summary>
        [HttpPut]
        [MapToApiVersion("1.0")]
        [ApiAccessLevel(ApiAccessLevel.External)]
        [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<ActivityGetDTOV1>))]
        public async Task<ActionResult<ApiBusinessResult<ActivityGetDTOV1>>> PutActivityAsync([FromBody] ActivityPostDTO activityDto)
        {
            var apiBr = new ApiBusinessResult<ActivityGetDTOV1>();
            if (activityDto.Id is null || activityDto.Id == Guid.Empty)
            {
                return InvalidParameter(apiBr, nameof(activityDto.Id));
            }

            var activity = ActivityPostConverter.ConvertDTOToBusinessObject(activityDto);
            apiBr.Merge(await activityService.UpdateActivityAsync(activity));
            if (apiBr.IsSuccess)
            {
                apiBr.Result = ActivityGetConverterV1.ConvertBusinessObjectToDTO(activity);
            }

            return HttpPutResult(apiBr);
        }

        /// <summary>
        /// Deletes an activity; the answer is its id.
        /// </summary>
        [HttpDelete("{id:guid}")]
        [MapToApiVersion("1.0")]
        [ApiAccessLevel(ApiAccessLevel.External)]
        [SwaggerResponse(200, "OK", typeof(ApiBusinessResult<Guid>))]
        public async Task<ActionResult<ApiBusinessResult<Guid>>> DeleteActivityAsync(Guid id)
        {
            var apiBr = new ApiBusinessResult<Guid>();
            apiBr.Merge(await activityService.DeleteActivityAsync(id));
            if (apiBr.IsSuccess)
            {
                apiBr.Result = id;
            }

            return HttpDeleteResult(apiBr);
        }

        private static IEnumerable<string> Split(string? values)
            => (values ?? string.Empty).Split(',').Select(value => value.Trim()).Where(value => value.Length > 0);
    }
}
