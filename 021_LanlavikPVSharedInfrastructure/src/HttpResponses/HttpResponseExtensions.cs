using Lanlavik.PV.Shared.ErrorHandler;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Lanlavik.PV.Shared.Infrastructure.HttpResponses
{
    /// <summary>
    /// Extension methods for handling and deserializing HTTP response data from external services.
    /// </summary>
    /// <remarks>This class provides utility methods to simplify the processing of HTTP responses,
    /// including deserialization of response content and extraction of error information.
    /// These methods are useful when working with RESTful
    /// APIs that return JSON content and require standardized error handling.</remarks>
    public static class HttpResponseExtensions
    {

        /// <summary>
        /// Handling and deserializing HTTP response data from external services
        /// </summary>
        /// <typeparam name="T">Response type</typeparam>
        /// <param name="response">HTTP response</param>
        /// <param name="operationName">The name of the operation for error handling.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Result with deserialized content or the errors of the response</returns>
        public static async Task<Result<T>> HandleHttpResponse<T>(
            this HttpResponseMessage response,
            string operationName,
            CancellationToken cancellationToken) where T : class
        {
            // Only 2xx responses are deserialized; any other status is turned into a list of
            // errors.
            if (response.IsSuccessStatusCode)
                return await DeserializeResponse<T>(response, operationName, cancellationToken);

            return await GetErrorMessageFromResponse(response);
        }

        /// <summary>
        /// Deserialization of API response content to typed object
        /// </summary>
        /// <typeparam name="T">Target type for deserialization</typeparam>
        /// <param name="response">HTTP response containing JSON content</param>
        /// <param name="operationName">The name of the operation for error handling.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Result with deserialized content or failure with details</returns>
        public static async Task<Result<T>> DeserializeResponse<T>(
            this HttpResponseMessage response,
            string operationName,
            CancellationToken cancellationToken) where T : class
        {
            var content = await response.Content.ReadAsStringAsync(cancellationToken);

            return DeserializeResponse<T>(content, response.StatusCode, operationName);
        }

        /// <summary>
        /// Deserialization of API response content to typed object
        /// </summary>
        /// <typeparam name="T">Target type for deserialization</typeparam>
        /// <param name="content">JSON content</param>
        /// <param name="statusCode">HTTP status code</param>
        /// <param name="operationName">The name of the operation for error handling.</param>
        /// <returns>Result with deserialized content or failure with details</returns>
        public static Result<T> DeserializeResponse<T>(
            string content,
            HttpStatusCode statusCode = HttpStatusCode.OK,
            string operationName = "") where T : class
        {
            try
            {
                // Empty or whitespace bodies fail here rather than throwing from
                // JsonDocument.Parse.
                if (string.IsNullOrWhiteSpace(content))
                    return Error.Failure($"Error.{operationName}.NoContent",
                        $"No JSON content in the {operationName.ToLowerInvariant()} response (statusCode:{statusCode}).");

                using var jsonDoc = JsonDocument.Parse(content);
                var jsonOptions = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };

                // Arrays and scalars at the root cannot carry "warnings", so they are deserialized
                // straight into T.
                if (jsonDoc.RootElement.ValueKind != JsonValueKind.Object)
                {
                    var resultDto = JsonSerializer.Deserialize<T>(content, jsonOptions);

                    if (resultDto == null)
                        return Error.Failure($"Error.{operationName}.Deserialization",
                            $"Failed to deserialize {operationName.ToLowerInvariant()} response.");

                    return Result.Success(resultDto);
                }

                // Warnings are read before results so they are attached to the success result; a
                // body without "warnings" yields null warnings.
                List<Warning>? warnings = ExtractWarningsFromJson(jsonDoc, jsonOptions);

                T? results = ExtractResultsFromJson<T>(jsonDoc, jsonOptions);

                if (results == null)
                    return Error.Failure($"Error.{operationName}.Deserialization",
                        $"Failed to deserialize {operationName.ToLowerInvariant()} response.");

                return Result.Success(results, warnings);
            }
            catch (Exception ex)
            {
                return Error.Failure($"Error.{operationName}.Deserialization",
                    $"Error during {operationName.ToLowerInvariant()} response deserialization: {ex.Message}");
            }
        }

        /// <summary>
        /// Example: for {"results":[...],"total":3} with T a list type, only the array is
        /// deserialized and "total" is dropped; if T has its own Results property, the whole object
        /// minus "warnings" is used instead.
        /// </summary>
        private static T? ExtractResultsFromJson<T>(JsonDocument jsonDoc, JsonSerializerOptions jsonOptions)
            where T : class
        {
            T? results = null;

            // Try to deserialize as paginated response first - only if T doesn't have a "Results" property and we have a "results" field in the JSON
            if (typeof(T).GetProperty("Results") == null &&
                jsonDoc.RootElement.TryGetProperty("results", out var resultsProperty) &&
                resultsProperty.ValueKind == JsonValueKind.Array)
            {
                results = JsonSerializer.Deserialize<T>(
                    resultsProperty.GetRawText(),
                    jsonOptions);
            }
            else if (jsonDoc.RootElement.ValueKind == JsonValueKind.Object)
            {
                // Remove "warnings" property before deserializing T
                var propertiesWithoutWarnings = new Dictionary<string, JsonElement>();
                // The match on "warnings" ignores case, the same rule used by the case-insensitive
                // options, so a differently cased warnings field cannot leak into T.
                foreach (var property in jsonDoc.RootElement.EnumerateObject())
                {
                    if (!property.Name.Equals("warnings", StringComparison.OrdinalIgnoreCase))
                    {
                        propertiesWithoutWarnings[property.Name] = property.Value;
                    }
                }

                // Re-serializing the remaining properties is a round trip that lets T be bound
                // without the warnings member.
                results = JsonSerializer.Deserialize<T>(
                    JsonSerializer.Serialize(propertiesWithoutWarnings),
                    jsonOptions);
            }

            return results;
        }

        private static List<Warning>? ExtractWarningsFromJson(JsonDocument jsonDoc, JsonSerializerOptions jsonOptions)
        {
            List<Warning>? warnings = null;
            if (jsonDoc.RootElement.TryGetProperty("warnings", out var warningsProperty))
            {
                var warningsDto = JsonSerializer.Deserialize<List<WarningDto>>(
                    warningsProperty.GetRawText(),
                    jsonOptions);

                // A JSON null for "warnings" gives a null list rather than an empty one.
                warnings = warningsDto?.Select(dto => Warning.Create(dto.Code, dto.Message)).ToList();
            }

            return warnings;
        }

        /// <summary>
        /// Extract error information from API response
        /// </summary>
        /// <param name="response">The HTTP response</param>
        /// <returns>List of errors</returns>
        public static async Task<List<Error>> GetErrorMessageFromResponse(HttpResponseMessage response)
        {
            List<Error> errors = [];
            try
            {
                // The error type depends only on the status code, so it is the same for every
                // error parsed from the body.
                var errorType = GetErrorType(response.StatusCode);

                var content = await response.Content.ReadAsStringAsync();

                if (string.IsNullOrWhiteSpace(content))
                {
                    errors.Add(Error.Custom(response.StatusCode.ToString(), response.ReasonPhrase, errorType));
                    return errors;
                }

                return ExtractErrorsFromJsonResponse(content, errorType);
            }
            catch (Exception ex)
            {
                errors.Add(Error.Failure(response.StatusCode.ToString(), $"Error reading response content: {ex.Message}"));
                return errors;
            }
        }

        /// <summary>
        /// A JSON body without an "errors" member, or text that is not JSON, is kept whole as the
        /// error message.
        /// </summary>
        private static List<Error> ExtractErrorsFromJsonResponse(string jsonContent, ErrorType defaultErrorType)
        {

            var errors = new List<Error>();

            try
            {
                using var jsonDoc = JsonDocument.Parse(jsonContent);
                var root = jsonDoc.RootElement;

                if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("errors", out var errorsElement))
                {
                    errors.AddRange(ParseErrorsElement(errorsElement, defaultErrorType));
                }
                else
                {
                    errors.Add(Error.Custom("Error.Unknown", jsonContent, defaultErrorType));
                }

            }
            catch (JsonException)
            {
                errors.Add(Error.Custom("Error.InvalidJson", jsonContent, defaultErrorType));
            }

            // An empty "errors" array would otherwise give no errors; callers are always given at
            // least one.
            if (errors.Count <= 0)
                return [Error.Custom("Error.Empty", "Empty error response", defaultErrorType)];

            return errors;
        }

        private static List<Error> ParseErrorsElement(JsonElement errorsElement, ErrorType defaultErrorType)
        {
            var errors = new List<Error>();

            if (errorsElement.ValueKind == JsonValueKind.Array)
            {
                foreach (var errorElement in errorsElement.EnumerateArray())
                {
                    errors.Add(ParseSingleErrorElement(errorElement, defaultErrorType));
                }
            }
            else
            {
                errors.Add(ParseSingleErrorElement(errorsElement, defaultErrorType));
            }

            return errors;
        }

        /// <summary>
        /// Only objects with both "code" and "message" are mapped; anything else keeps its raw JSON
        /// as the message. A JSON null code or message falls back to the defaults.
        /// </summary>
        private static Error ParseSingleErrorElement(JsonElement errorElement, ErrorType defaultErrorType)
        {
            if (errorElement.ValueKind == JsonValueKind.Object &&
                errorElement.TryGetProperty("code", out var codeProperty) &&
                errorElement.TryGetProperty("message", out var messageProperty))
            {
                var code = (codeProperty.ValueKind is JsonValueKind.String or JsonValueKind.Null
                    ? codeProperty.GetString() : codeProperty.GetRawText()) ?? "Error.Unknown";
                var message = (messageProperty.ValueKind is JsonValueKind.String or JsonValueKind.Null
                    ? messageProperty.GetString() : messageProperty.GetRawText()) ?? "Unknown error";
                return Error.Custom(code, message, defaultErrorType);
            }

            // Fallback: create error from the element's text content
            var fallbackMessage = errorElement.GetRawText();
            return Error.Custom("Error.Unknown", fallbackMessage, defaultErrorType);
        }

        /// <summary>
        /// Determine error type
        /// </summary>
        /// <param name="statusCode">HTTP status code</param>
        public static ErrorType GetErrorType(HttpStatusCode statusCode)
        {
            return statusCode switch
            {
                HttpStatusCode.BadRequest => ErrorType.Validation,
                HttpStatusCode.NotFound => ErrorType.NotFound,
                HttpStatusCode.Conflict => ErrorType.Conflict,
                HttpStatusCode.UnprocessableEntity => ErrorType.UnprocessableEntity,
                HttpStatusCode.Unauthorized => ErrorType.Unauthorized,
                HttpStatusCode.Forbidden => ErrorType.Forbidden,
                _ => ErrorType.Failure
            };
        }

        private record WarningDto(string Code, string Message);
    }
}
