/*
 * Fetches operations from the external resource API over HTTP, either the full list or a single
 * one by id, and turns each response into a Result. Both methods create a client from the injected
 * internal-call factory and build the URL from the configured Operation base. They log that URL at
 * debug level and pass the response to HandleHttpResponse, which yields either a value with
 * warnings or errors. Errors are returned as they are, and on success the value and warnings are
 * wrapped again.
 */
using System.Net;
using Lanlavik.PV.ExternalServices.Domain.Operations;
using Lanlavik.PV.ExternalServices.Domain.Operations.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.Extensions;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;

namespace Lanlavik.PV.ExternalServices.Infrastructure;

internal sealed class OperationAdapter : IInternalOperationAdapter
{

   IExternalServicesHttpClientForInternalCalls _internalHttpClient;

   private readonly ILogger<OperationAdapter> _logger;

   private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;

   public OperationAdapter(IExternalServicesHttpClientForInternalCalls internalHttpClient, IOptions<AppSettingsResourceUrl> appSettingsResourceUrl, ILoggerFactory loggerFactory)
   {
      _internalHttpClient = internalHttpClient;
      _logger = loggerFactory.CreateLogger<OperationAdapter>();
      _appSettingsResourceUrl = appSettingsResourceUrl;
   }

   /// <summary>
   /// Retrieves the list of operations.
   /// </summary>
   /// <param name="cancellationToken">Token to cancel the operation</param>
   /// <returns>
   /// A result containing the operations (empty when the API returns no content),
   /// or an error result if the operation fails.
   /// </returns>
   public async Task<Result<List<GetOperationResponse>>> GetOperationsAsync(CancellationToken cancellationToken)
   {
      // A new client is created for each call and disposed by the using declaration when the
      // method returns, after the response has been read.
      using var httpClient = _internalHttpClient.CreateClient();

      var url = _appSettingsResourceUrl.Value.Operation ?? "";
      _logger.LogDebug("Appel GET Operations API avec URL: {Url}", url);
      var response = await httpClient.GetAsync(url, cancellationToken);

      // A 204 response carries no body to deserialize, so it becomes an empty list here before
      // HandleHttpResponse sees it, and callers get success with zero items.
      if (response.StatusCode == HttpStatusCode.NoContent)
      {
         return Result.Success(new List<GetOperationResponse>());
      }

      var result = await response.HandleHttpResponse<List<GetOperationResponse>>("GetOperations", cancellationToken);

      if (!result.IsSuccess)
      {
         return result.Errors;
      }

      return Result.Success(result.Value!, result.Warnings);
   }

   public async Task<Result<GetOperationResponse>> GetOperationAsync(Guid operationId, CancellationToken cancellationToken)
   {
      // An id that IsNullOrEmpty flags is rejected with a validation error before any HTTP call is
      // made.
      if (operationId.IsNullOrEmpty())
      {
         return Error.Validation(
            "BadRequest.GetOperation.InvalidOperationId",
            "Operation ID cannot be empty.");
      }

      using var httpClient = _internalHttpClient.CreateClient();

      var url = $"{_appSettingsResourceUrl.Value.Operation}/{operationId}";
      _logger.LogDebug("Appel GET Operations/id API avec URL: {Url}", url);
      var httpResponse = await httpClient.GetAsync(url, cancellationToken);

      var result = await httpResponse.HandleHttpResponse<GetOperationResponse>("GetOperation", cancellationToken);

      if (!result.IsSuccess)
      {
         return result.Errors;
      }

      return Result.Success(result.Value!, result.Warnings);
   }
}
