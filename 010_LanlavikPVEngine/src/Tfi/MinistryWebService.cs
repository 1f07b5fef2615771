using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Tfi;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lanlavik.PV.Engine.Tfi
{
    /// <summary>
    /// Calls the ministry web service to check harvest years and sign TFI values. Every call goes
    /// through one shared HttpClient.
    /// </summary>
    public static class MinistryWebService
    {
        #region Constants

        /// <summary>
        /// This is both the batch size and the connection limit set during UpdateTfiAsync.
        /// </summary>
        private const int MultiHttpRequestCount = 10;

        #endregion

        #region Properties

        private static HttpClient _httpClient;

        /// <summary>
        /// The client is created on first access and reused for every request, with keep-alive
        /// kept.
        /// </summary>
        public static HttpClient HttpClient
        {
            get
            {
                if (_httpClient == null)
                {
                    _httpClient = new HttpClient();
                    // On conserve le keepalive (pas de fermeture de connexion)
                    HttpClient.DefaultRequestHeaders.ConnectionClose = false;
                }
                return _httpClient;
            }
        }

        #endregion

        /// <summary>
        /// Blocks until the check finishes. It returns Ok only when the service lists the year,
        /// Error on a non-success status or a missing year, and ServiceUnavailable when any
        /// exception is caught.
        /// </summary>
        public static TfiHarvestYearState CheckHarvestYear(string yearId)
        {          
            return GetResponseHarvestYearAsync(yearId).Result;
        }

        private static async Task<TfiHarvestYearState> GetResponseHarvestYearAsync(string yearId)
        {
            //Un résultat n'est pas nécessairement une erreur
            TfiHarvestYearState resultState = TfiHarvestYearState.Error;
            var apiUrl = MinistryWebQueryBuilder.BuildHarvestYearQuery();

            try
            {
                using (HttpResponseMessage response = await HttpClient.GetAsync(apiUrl))
                {
                    // The body stream is read before the status check, but it is deserialized only
                    // on success.
                    var stream = response.Content.ReadAsStreamAsync().Result;
                    if (response.IsSuccessStatusCode)
                    {
                        var years = JSONHelper.Deserialize<List<MinistryHarvestYear>>(stream);
                        // The year is matched by exact string comparison on Id.
                        if (years.Exists((item) => item.Id == yearId))
                        {
                            resultState = TfiHarvestYearState.Ok;
                        }
                    }
                }
            }
            catch (Exception)
            {
                //Capture des exceptions possibles :
                // 1/ Envoi de requêtes successives trop rapprochées par le client : HttpRequestException
                // 2/ Le serveur met trop de temps à répondre : TaskCanceledException, OperationCanceledException.   
                resultState = TfiHarvestYearState.ServiceUnavailable;
            }

            return resultState;
        }

        /// <summary>
        /// Méthode permettant d'appeler le webService Ministère qui signe les TFI en asynchrone afin d'optimiser l'attente.
        /// On réalise les requêtes en traitements parallèles par paquets de 10.
        /// On attend que la totalité d'un paquet ait été traité avant de passer au paquet suivant.
        /// </summary>
        /// <param name="parameters">Liste contenant les données nécessaire pour l'appel du web service Ministère.</param>
        /// <returns>Une liste de calculs TFI.</returns>
        public static List<ActionSupportSupplyTfi> UpdateTfiAsync(List<GlobalTfi> parameters)
        {
            // DefaultConnectionLimit is process-wide. The finally block restores the previous
            // value even when a batch throws.
            int previousHttpConnectionCount = System.Net.ServicePointManager.DefaultConnectionLimit;
            System.Net.ServicePointManager.DefaultConnectionLimit = MultiHttpRequestCount;
            var asyncResults = new List<ActionSupportSupplyTfi>();
            try
            {
                //Traitement par paquet de 10
                foreach (var paramsBatch in ListHelperPV.CutList<GlobalTfi>(parameters, MultiHttpRequestCount))
                {
                    var httpRequests = new List<Task<ActionSupportSupplyTfi>>();
                    foreach (var param in paramsBatch)
                    {
                        httpRequests.Add(GetResponseSignedTfiAsync(param));
                    }

                    //WaitAll utilisé pour attendre les requêtes lancées en parallèle
                    //On attend que le paquet courrant soit terminé pour passer au suivant
                    Task[] tasks = httpRequests.ToArray();
                    // A faulted task makes WaitAll throw. Only HttpRequestException,
                    // OperationCanceledException and AggregateException are caught per request, so
                    // any other exception ends the remaining batches.
                    Task.WaitAll(tasks);

                    //Récupération des résultats
                    foreach (var item in httpRequests)
                    {
                        // Failed requests yield null and are dropped. The result can be shorter
                        // than parameters and cannot be matched to it by position.
                        if (item.Result != null)
                        {
                            asyncResults.Add(item.Result);
                        }
                    }
                }
            }
            finally
            {
                System.Net.ServicePointManager.DefaultConnectionLimit = previousHttpConnectionCount;
            }
            return asyncResults;
        }

        /// <summary>
        /// On success, CopyWebResult fills param from the response and param's own
        /// ActionSupportSupplyTfi is returned. On a non-success status or a caught exception, the
        /// result is null.
        /// </summary>
        private static async Task<ActionSupportSupplyTfi> GetResponseSignedTfiAsync(GlobalTfi param)
        {
            //Un résultat n'est pas nécessairement une erreur
            ActionSupportSupplyTfi resultTfi = null;
            var apiUrl = MinistryWebQueryBuilder.BuildSignedTfiQuery(param.MinistryWebTfiParam);

            try
            {
                using (HttpResponseMessage response = await HttpClient.GetAsync(apiUrl))
                {
                    var stream = response.Content.ReadAsStreamAsync().Result;
                    if (response.IsSuccessStatusCode)
                    {
                        var signedtfi = JSONHelper.Deserialize<MinistrySignedTfiTreatment>(stream);
                        MinistryTfiHelper.CopyWebResult(param, signedtfi);
                        resultTfi = param.ActionSupportSupplyTfi;
                    }
                }
            }
            catch (HttpRequestException)
            {
            }
            catch (OperationCanceledException)
            {
                //Le serveur met trop de temps à répondre
            }
            catch (AggregateException)
            {
                //Vu en test : Exception levée sur HttpClient.GetAsync : 
                //"Bloc pour unservice lorsque la connexion était fermée"
            }

            return resultTfi;
        }

    }
}
