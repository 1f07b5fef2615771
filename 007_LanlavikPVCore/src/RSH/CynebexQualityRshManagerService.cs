using Lanlavik.Data;
using Lanlavik.PV.Common.RSH;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.RSH
{
    /// <summary>
    /// Runs the full flow: load plots, load credentials, get a token, fetch the values. Each step's
    /// errors are merged, and the first failure returns at once with Value unset.
    /// </summary>
    public class CynebexQualityRshManagerService : ServiceBase, ICynebexQualityRshManagerService
    {
        #region Private fields
        /// <summary>
        /// Service d'interrogation directe de l'API
        /// </summary>
        private readonly ICynebexQualityRshApiClient _apiClient;

        /// <summary>
        /// Service d'interrogation de la base de données pour générer les paramètres d'appel de l'API
        /// </summary>
        private readonly IRshApiService _apiService;
        #endregion Private fields

        #region Constructor
        /// <summary>
        /// Constructeur normal
        /// </summary>
        public CynebexQualityRshManagerService()
        {
            _apiClient = new CynebexQualityRshApiClient();
            _apiService = new RshApiService();
        }

        /// <summary>
        /// Constructeur pour permettre l'injection des services pour des tests unitaires
        /// </summary>
        /// <param name="apiClient"></param>
        /// <param name="apiService"></param>
        public CynebexQualityRshManagerService(ICynebexQualityRshApiClient apiClient, IRshApiService apiService)
        {
            // Lets tests supply the client and the database service instead of the concrete ones.
            _apiClient = apiClient;
            _apiService = apiService;
        }
        #endregion Constructor

        #region GetRshData
        /// <summary>
        /// Récupère les retenues des parcelles via l'API
        /// </summary>
        /// <param name="plotIds"></param>
        /// <returns></returns>
        public BusinessResult<(Dictionary<Guid, int> RshData, string[] Errors)> GetRshData(HashSet<Guid> plotIds)
        {
            BusinessResult<(Dictionary<Guid, int> RshData, string[] Errors)> resultBr = new BusinessResult<(Dictionary<Guid, int> RshData, string[] Errors)>();

            //Récupère les liste de parcelles
            BusinessResult<List<CynebexQualityRshInputPlot>> rpBr = _apiService.LoadPlots(plotIds);
            resultBr.Merge(rpBr);
            if (!resultBr.IsSuccess)
            {
                return resultBr;
            }

            //Récupère les paramètres de connexion à l'API
            BusinessResult<CynebexQualityRshApiAuthenticate> raBr = _apiService.LoadAuthenticate();
            resultBr.Merge(raBr);
            if (!resultBr.IsSuccess)
            {
                return resultBr;
            }

            //Récupère le token
            BusinessResult<string> financeurBr = _apiClient.GetToken(raBr.Value);
            resultBr.Merge(financeurBr);
            if (!resultBr.IsSuccess)
            {
                return resultBr;
            }

            //Récupère les retenues
            BusinessResult<(IEnumerable<RshPlotResult> plotResult, string[] Messages)> rrrBr = _apiClient.GetCorrectedRemains(raBr.Value.Url, financeurBr.Value, rpBr.Value);
            // The Url from the credentials serves both the login and the plot request, with the
            // token from GetToken.
            resultBr.Merge(rrrBr);
            if (!resultBr.IsSuccess)
            {
                return resultBr;
            }

            //Retourne le résultat
            resultBr.Value = (rrrBr.Value.plotResult?.Where(item => !item.IsEmpty).ToDictionary(item => item.PlotId, item => Convert.ToInt32(Math.Round(Math.RoundKind.ROUND_HALF_UP, item.Rsh.Value, 0))), rrrBr.Value.Messages);
            return resultBr;
        }
        #endregion GetRshData

        #region Dispose
        /// <summary>
        /// Méthode Dispose, pour indiquer la fin d'utilisation de la classe
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Méthode Dispose. Paramétrage de l'héritage
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Disposing the manager disposes the client, and so its HttpClient.
            _apiClient?.Dispose();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        ~CynebexQualityRshManagerService()
        {
            Dispose(false);
        }
        #endregion Dispose
    }
}
