/*
 * Asks a rights service which rights are granted by posting a batch of parameters to the
 * has-rights endpoint and reading back a map from right id to a granted flag. GetRightsAsync makes
 * that call, and the two checking methods project their inputs to HasRightParameter, call it, and
 * turn each denied entry into an error. Right ids absent from the response count as neither
 * granted nor denied, so they produce no error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Lanlavik.PV.Shared.ErrorHandler;
using Microsoft.Extensions.Options;
using Lanlavik.Data;

namespace Lanlavik.PV.Shared.Infrastructure.Adapters
{
    /// <inheritdoc />
    internal class RightAdapter : IRightAdapter
    {
        private IHttpClientFactory _httpClientFactory;
        private IOptions<AppSettingsRightUrl> _appSettingsRightUrl;

        /// <summary>
        /// Initializes a new instance of the <see cref="RightAdapter"/> class.
        /// </summary>
        /// <param name="httpClientFactory">Instance of <see cref="IHttpClientFactory"/>.</param>
        /// <param name="appSettingsRightUrl">Instance of <see cref="IOptions{RightUrl}"/>,
        /// representing configuration of rights url.</param>
        public RightAdapter(IHttpClientFactory httpClientFactory, IOptions<AppSettingsRightUrl> appSettingsRightUrl)
        {
            _httpClientFactory = httpClientFactory;
            _appSettingsRightUrl = appSettingsRightUrl;
        }

        /// <inheritdoc />
        public async Task<Dictionary<string, bool>> GetRightsAsync(IEnumerable<HasRightParameter> rightParameters, CancellationToken cancellationToken = default)
        {
            using var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);

            var url = _appSettingsRightUrl.Value.Right + "/has-rights";

            var response = await httpClient.PostAsJsonAsync(url, rightParameters, cancellationToken);
            // A non-2xx reply throws HttpRequestException here instead of returning a partial or
            // empty map.
            response.EnsureSuccessStatusCode();

            // A null body becomes an empty map, which both checking methods read as nothing
            // denied.
            return await response.Content.ReadFromJsonAsync<Dictionary<string, bool>>(cancellationToken: cancellationToken) ?? new Dictionary<string, bool>();
        }

        /// <inheritdoc />
        [Obsolete("Cette méthode est obsolète, utilisez CheckRightsAsync à la place.")]
        public async Task<BusinessResult<List<string>>> GetConflictedRightsAsync(List<HasRightParameterWithErrorMessage> rightParameters, CancellationToken cancellationToken = default)
        {
            var br = new BusinessResult<List<string>>();
            br.Value = new List<string>();

            var rights = await GetRightsAsync(rightParameters.Select(r => r.HasRightParameter), cancellationToken);
            // Keeps only the ids mapped to false; the keys are unique because they come from a
            // dictionary.
            var conflictedRights = rights
                .Where(d => d.Value.Equals(false))
                .ToDictionary(d => d.Key, d => d.Value)
                .Keys;

            foreach (var conflictedRight in conflictedRights)
            {
                // Find returns the first parameter with that id, so when several share an id, the
                // result gets one entry and one 403 error, using the first one's message.
                var conflictedRightParameter = rightParameters.Find(r => r.HasRightParameter.RightId.Equals(conflictedRight));
                if (conflictedRightParameter is not null)
                {
                    br.Value.Add(conflictedRightParameter.HasRightParameter.RightId);
                    var errorMessage = conflictedRightParameter.ErrorMessage;
                    br.AddError(403, errorMessage);
                }
            }

            return br;
        }

        /// <inheritdoc />
        public async Task<Result> CheckRightsAsync(IEnumerable<HasRightParameterWithErrorMessage> rightParameters, CancellationToken cancellationToken = default)
        {
            var rights = await this.GetRightsAsync(rightParameters.Select(r => r.HasRightParameter), cancellationToken);

            // Unlike the obsolete method, every parameter whose id is denied yields its own error,
            // so duplicate ids give duplicate errors. rightParameters is enumerated a second time
            // here.
            var errors = rightParameters
                .Where(r => rights.TryGetValue(r.HasRightParameter.RightId, out var granted) && !granted)
                .Select(r => Error.Forbidden(r.ErrorCode ?? "RightId." + r.HasRightParameter.RightId + ".Forbidden", r.ErrorMessage))
                .ToList();

            return errors.Count == 0 ? Result.Success() : Result.Failure(errors);
        }
    }
}
