using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using Lanlavik.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common.Prophyl;

namespace Lanlavik.PV.Core.Prophyl 
{
    public class ProphylManagerService : ServiceModel.ServiceBase, IProphylManagerService
    {
        private readonly IProphylAPIClient _apiClient;
        private readonly IProphylService _prophylService;
        /// <summary>
        /// Static so that every instance shares one cached token and its expiry; the lock guards
        /// the refresh.
        /// </summary>
        private static readonly object _tokenLock = new object();
        private static string _cachedToken;
        private static DateTime _tokenExpirationTime;

        public ProphylManagerService()
        {
            _apiClient = new ProphylAPIClient();
            _prophylService = new ProphylService();
        }

        public ProphylManagerService(IProphylAPIClient prophylAPIClient, IProphylService prophylService)
        {
            _apiClient = prophylAPIClient;
            _prophylService = prophylService;
        }

        /// <summary>
        /// Send all crop treatment datas to Prophyl API
        /// </summary>
        /// <param name="inputComplete"> 
        /// true - All output cultural operations for the plot have been taken into account
        /// false - Not all output cultural operations for the plot have been taken into account, but matching has been done
        /// </param>
        /// <returns>
        /// <br/>Error
        /// <br/>Success : ProphylResult list containing Success or Error, with infected elements corresponding to plot id.
        /// </returns>
        public BusinessResult<List<ProphylResult>> SendData(List<Guid> plotIds, bool inputComplete = false)
        {
            // Duplicate ids collapse here, so plotCount counts distinct plots. For example, [A, A,
            // B] gives 2.
            HashSet<Guid> plotIdAddedInPlotTable = new HashSet<Guid>(plotIds);
            var prophylResults = new BusinessResult<List<ProphylResult>>();
            int plotCount = plotIdAddedInPlotTable.Count; 
            var checkBr = _prophylService.Check(plotIdAddedInPlotTable);
            prophylResults.Merge(checkBr);
            if (!CheckBrAndTraceIfError(prophylResults, plotCount)) { return prophylResults; }

            if(checkBr.Value.Count > 0)
            {
                prophylResults.Value = checkBr.Value;
                // If any check result has no PlotId, every plot is treated as in error. Otherwise
                // only the listed plots are dropped. For example, with {A, B, C} and B reported,
                // only A and C are loaded.
                var plotIdInError = checkBr.Value.Exists(p => !p.PlotId.HasValue) ? plotIdAddedInPlotTable : new HashSet<Guid>(checkBr.Value.Where(p => p.PlotId.HasValue).Select(p => p.PlotId.Value));
                plotIdAddedInPlotTable = new HashSet<Guid>(plotIdAddedInPlotTable.Except(plotIdInError));
                if (plotIdAddedInPlotTable.Count == 0) { ProphylHelper.TraceProphyl(ServiceContext.Current.UserId, plotCount, string.Empty, prophylResults.Value); return prophylResults; }
            }

            var brPlotDatas = _prophylService.Load(plotIdAddedInPlotTable.ToList(), inputComplete);
            prophylResults.Merge(brPlotDatas);
            if (!CheckBrAndTraceIfError(prophylResults, plotCount)) { return prophylResults; }

            // Get the API infos
            var brApiInfos = _prophylService.GetApiInfos();
            prophylResults.Merge(brApiInfos);
            if (!CheckBrAndTraceIfError(prophylResults, plotCount)) { return prophylResults; }
            var apiInfos = brApiInfos.Value;

            var brLoginResult = ConfirmOrRefreshToken(apiInfos, _apiClient);
            prophylResults.Merge(brLoginResult);
            if (!CheckBrAndTraceIfError(prophylResults, plotCount)) { return prophylResults; }

            // Value is still null when the check returned no results.
            prophylResults.Value = prophylResults.Value ?? new List<ProphylResult>();
            // A login error is returned as a result entry, not as a failed BusinessResult.
            if (brLoginResult.Value.Error.HasValue)
            {
                prophylResults.Value.Add(new ProphylResult { Error = brLoginResult.Value.Error, Message = brLoginResult.Value.Message });
                ProphylHelper.TraceProphyl(ServiceContext.Current.UserId, plotCount, string.Empty, prophylResults.Value);
                return prophylResults;
            }

            // Each plot's result is merged even when it fails, and results from successful sends
            // are still kept.
            foreach (var plotDatas in brPlotDatas.Value)
            {
                var modelResults = _apiClient.SendData(plotDatas, apiInfos);
                prophylResults.Merge(modelResults);
                if (modelResults.IsSuccess)
                    prophylResults.Value.AddRange(modelResults.Value);
            }

            // The full result list is traced only when the merged result is still a success.
            // Otherwise the check traces UnknownError.
            if (CheckBrAndTraceIfError(prophylResults, plotCount)) { ProphylHelper.TraceProphyl(ServiceContext.Current.UserId, plotCount, string.Empty, prophylResults.Value); }
            return prophylResults;
        }

        /// <summary>
        /// On failure this traces UnknownError with no results.
        /// </summary>
        private static bool CheckBrAndTraceIfError(BusinessResult br, int plotCount)
        {
            if (br.IsSuccess) { return true; }

            ProphylHelper.TraceProphyl(ServiceContext.Current.UserId, plotCount, "UnknownError", null);
            return false;
        }

        /// <summary>
        /// Checks if a token is still available in 'cache'. If it expired or doesnt exist, it will make a request to Prophyl API to obtain token.
        /// </summary>
        /// <returns>Error or Success with Token </returns>
        private static BusinessResult<ProphylLoginResult> ConfirmOrRefreshToken(ProphylApiInfos prophylApiInfos, IProphylAPIClient apiClient)
        {
            if (apiClient.CheckToken(_cachedToken, _tokenExpirationTime))
            {
                // The token is written into the API infos that are later passed to every SendData
                // call.
                prophylApiInfos.Token = _cachedToken;
                return new BusinessResult<ProphylLoginResult>
                {
                    Value = new ProphylLoginResult { Token = _cachedToken },
                };
            }
            // The first check skips the lock while the token is valid. The second check, inside
            // the lock, stops threads that were waiting from each requesting a new token.
            lock (_tokenLock)
            {
                // Double check après le lock
                if (apiClient.CheckToken(_cachedToken, _tokenExpirationTime))
                {
                    prophylApiInfos.Token = _cachedToken;
                    return new BusinessResult<ProphylLoginResult>
                    {
                        Value = new ProphylLoginResult { Token = _cachedToken },
                    };
                }
                var br = apiClient.GetToken(prophylApiInfos);
                if (br.IsSuccess && !br.Value.Error.HasValue && !string.IsNullOrEmpty(br.Value.Token))
                {
                    _cachedToken = br.Value.Token;
                    _tokenExpirationTime = GetTokenExpirationTime(br.Value.Token);
                    prophylApiInfos.Token = _cachedToken;
                }
                else
                {
                    // A failed or empty login clears the shared cache, so the next call tries
                    // again instead of reusing a stale token.
                    _cachedToken = null;
                    _tokenExpirationTime = DateTime.MinValue;
                    prophylApiInfos.Token = null;
                }
                return br;
            }
        }

        private static DateTime GetTokenExpirationTime(string token)
        {
            try
            {
                var jwtToken = new JwtSecurityTokenHandler().ReadJwtToken(token);
                var expClaim = jwtToken.Claims.FirstOrDefault(c => c.Type == "exp");
                if (expClaim != null && long.TryParse(expClaim.Value, out long exp))
                {
                    // Cache the token until 30 seconds before its exp claim, so a token about to
                    // expire is not reused. For example, a token with exp at 12:00:00 UTC is
                    // cached until 11:59:30.
                    return DateTimeOffset.FromUnixTimeSeconds(exp).UtcDateTime.AddSeconds(-30);
                }
            }
            catch { }
            // A token that cannot be read, or has no numeric exp claim, is cached for one hour
            // from now.
            return DateTime.UtcNow.AddHours(1);
        }

        /// <summary>
        ///  To implement IDisposable pattern : https://learn.microsoft.com/fr-fr/dotnet/standard/garbage-collection/implementing-dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            _apiClient?.Dispose();
        }

        /// <summary>
        /// To implement IDisposable pattern : https://learn.microsoft.com/fr-fr/dotnet/standard/garbage-collection/implementing-dispose
        /// For better performance, move cleanup code to Dispose(bool disposing) method. Note: Make sure cleanup code leaves the app in a valid state when the destructor is called.
        /// </summary>
        ~ProphylManagerService() => Dispose(false);
    }
}
