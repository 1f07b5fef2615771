namespace Lanlavik.PV.Common
{
    using System;
    using System.Collections.Generic;
    using static System.FormattableString;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using Lanlavik.ServiceModel;
    using Newtonsoft.Json;

    public class ApiClientHelper<T> : IApiClientHelper<T>
    {
        /// <summary>
        /// Appel d'un web api "GET"
        /// </summary>
        /// <param name="relativePath"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public (ApiGetResult<T> apiResult, ApiErrors errors) Get(string relativePath, params ValueTuple<string, string>[] queryParams)
        {
            // A new HttpClient per call; each instance is disposed when the method returns.
            using var client = new HttpClient();

            var baseUrl = ApiClientHelper.GetBaseUrl();
            var accessToken = PVContextManager.ReadAccessToken();

            var (content, code) = ApiClientHelper.Get(client, baseUrl, accessToken, relativePath, queryParams);

            // 500 and 401 short-circuit into synthetic errors without reading the body; any other
            // non-OK code is parsed as ApiErrors.
            var error = CreateCustomError("GET", code, content);
            return error == null
                    ? Deserialize<ApiGetResult<T>>(code == HttpStatusCode.OK, content)
                    : (null, error);
        }

        /// <summary>
        /// Appel d'un web api "POST" avec query parameter
        /// </summary>
        /// <param name="relativePath"></param>
        /// <param name="jsonParam"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public (ApiGetResult<T> apiResult, ApiErrors errors) Get(string relativePath, string jsonParam, ValueTuple<string, string>[] queryParams)
        {
            using var client = new HttpClient();

            var baseUrl = ApiClientHelper.GetBaseUrl();
            var accessToken = PVContextManager.ReadAccessToken();

            var (content, code) = ApiClientHelper.Post(client, baseUrl, accessToken, relativePath, jsonParam, queryParams);

            var error = CreateCustomError("GET", code, content);
            return error == null
                    ? Deserialize<ApiGetResult<T>>(code == HttpStatusCode.OK, content)
                    : (null, error);
        }

        /// <summary>
        /// Appel d'un web api "POST" avec query parameter
        /// </summary>
        /// <param name="relativePath"></param>
        /// <param name="jsonParam"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public (T entity, ApiErrors errors) Post(string relativePath, string jsonParam, params ValueTuple<string, string>[] queryParams)
        {
            using var client = new HttpClient();

            var baseUrl = ApiClientHelper.GetBaseUrl();
            var accessToken = PVContextManager.ReadAccessToken();

            var (content, code) = ApiClientHelper.Post(client, baseUrl, accessToken, relativePath, jsonParam, queryParams);

            var error = CreateCustomError("POST", code, content);
            // A POST only counts as success on 201 Created; a 200 response is parsed as ApiErrors.
            return error == null
                ? Deserialize<T>(code == HttpStatusCode.Created, content)
                : (default, error);
        }

        /// <summary>
        /// Appel d'un web api "PUT"
        /// </summary>
        /// <param name="relativePath"></param>
        /// <param name="id"></param>
        /// <param name="jsonParam"></param>
        /// <returns></returns>
        public (T entity, ApiErrors errors) Put(
            string relativePath,
            System.Guid id,
            string jsonParam)
        {
            using var client = new HttpClient();

            var baseUrl = ApiClientHelper.GetBaseUrl();
            var accessToken = PVContextManager.ReadAccessToken();

            // Id is appended as a path segment, e.g. "v1/items" becomes "v1/items/{guid}".
            relativePath = $"{relativePath}/{ id }";
            var (content, code) = ApiClientHelper.Put(client, baseUrl, accessToken, relativePath, jsonParam);

            var error = CreateCustomError("PUT", code, content);
            return error == null
                ? Deserialize<T>(code == HttpStatusCode.OK, content)
                : (default, error);
        }

        /// <summary>
        /// Appel d'un web api "DELETE"
        /// </summary>
        /// <param name="relativePath"></param>
        /// <param name="idsParamName"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public ApiErrors Delete(
            string relativePath,
            string idsParamName,
            List<System.Guid> ids)
        {
            using var client = new HttpClient();

            var baseUrl = ApiClientHelper.GetBaseUrl();
            var accessToken = PVContextManager.ReadAccessToken();

            // The body is one JSON object keyed by idsParamName, e.g. {"ids":["…","…"]}.
            var jsonParam = JsonConvert.SerializeObject(
                new Dictionary<string, List<System.Guid>>
                {
                    { idsParamName, ids }
                });

            var (content, code) = ApiClientHelper.Delete(client, baseUrl, accessToken, relativePath, jsonParam);

            var error = CreateCustomError("DELETE", code, content);
            // Here a null result means success: a 200 with an empty body returns null, and a
            // non-empty body is always parsed as ApiErrors.
            return error == null ? DeserializeApiErrors(content) : error;
        }

        /// <summary>
        /// Appel d'un web api "DELETE"
        /// </summary>
        /// <param name="relativePath"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public ApiErrors Delete(string relativePath, System.Guid id)
        {
            using var client = new HttpClient();

            var baseUrl = ApiClientHelper.GetBaseUrl();
            var accessToken = PVContextManager.ReadAccessToken();

            relativePath = $"{relativePath}/{ id }";
            var (content, code) = ApiClientHelper.Delete(client, baseUrl, accessToken, relativePath, null);

            var error = CreateCustomError("DELETE", code, content);
            return error == null ? DeserializeApiErrors(content) : error;
        }

        /// <summary>
        /// Appel d'un web api "DELETE" avec query params
        /// </summary>
        /// <param name="relativePath"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public ApiErrors Delete(string relativePath, params ValueTuple<string, string>[] queryParams)
        {
            using var client = new HttpClient();
            var baseUrl = ApiClientHelper.GetBaseUrl();
            var accessToken = PVContextManager.ReadAccessToken();

            // variante de l'API  ApiClientHelper.CreateUri pour concaténer les queryParam à relativePath
            relativePath = $"{relativePath}?{string.Join("&", queryParams.Select(item => Invariant($"{item.Item1}={System.Uri.EscapeDataString(item.Item2)}")))}";

            var (content, code) = ApiClientHelper.Delete(client, baseUrl, accessToken, relativePath, null);

            var error = CreateCustomError("DELETE", code, content);
            return error == null ? DeserializeApiErrors(content) : error;
        }
        private static ApiErrors DeserializeApiErrors(string content)
        {
            // Empty or null content yields no errors; an error code with an empty body has already
            // been turned into an error by CreateCustomError.
            if (string.IsNullOrEmpty(content))
                return null;
            return JsonConvert.DeserializeObject<ApiErrors>(content);
        }

        /// <summary>
        /// Désérialise le contenu fournit par l'appel.
        /// <para>
        /// Le contenu sera désérialisé en fonction du paramètre <paramref name="contentIsEntity"/> en erreur ou réponse attendu.
        /// </para>
        /// </summary>
        /// <typeparam name="V"></typeparam>
        /// <param name="contentIsEntity"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        private static (V entity, ApiErrors errors) Deserialize<V>(bool contentIsEntity, string content)
        {
            // Callers pass true only for the expected success code; otherwise the body is read as
            // ApiErrors, possibly null if empty.
            if (contentIsEntity)
            {
                var receiveEntity = JsonConvert.DeserializeObject<V>(content);
                return (receiveEntity, null);
            }

            var apiErrors = DeserializeApiErrors(content);
            return (default, apiErrors);
        }

        private static ApiErrors CreateCustomError(string requestType, HttpStatusCode statusCode, string content)
        {
            // 500, 401 and any other client or server error code with an empty body get synthetic
            // errors; Status mirrors the HTTP code and Code carries the request verb for 401, e.g.
            // "Unauthorized_PUT".
            if (statusCode == HttpStatusCode.InternalServerError)
            {
                return new ApiErrors
                {
                    Title = "InternalServerError",
                    Status = 500,
                    Errors = new List<ApiErrors.Error>(1)
                    {
                        new ApiErrors.Error
                        {
                            Code = "InternalServerError"
                        }
                    }
                };
            }

            if (statusCode == HttpStatusCode.Unauthorized)
            {
                return new ApiErrors
                {
                    Title = "Unauthorized",
                    Status = 401,
                    Errors = new List<ApiErrors.Error>(1)
                    {
                        new ApiErrors.Error
                        {
                            Code = $"Unauthorized_{requestType}"
                        }
                    }
                };
            }

            if ((int)statusCode < 400 || !string.IsNullOrEmpty(content))
                return null;

            return new ApiErrors
            {
                Title = statusCode.ToString(),
                Status = (int)statusCode,
                Errors = new List<ApiErrors.Error>(1)
                {
                    new ApiErrors.Error
                    {
                        Code = statusCode.ToString()
                    }
                }
            };
        }
    }

    /// <summary>
    /// Propriétés des erreurs pouvant être renvoyées par le web API.
    /// </summary>
    public class ApiErrors
    {
        public string Title { get; set; }
        public int Status { get; set; }
        public List<Error> Errors { get; set; }

        public class Error
        {
            public string Code { get; set; }
            public string Message { get; set; }
        }
    }

    /// <summary>
    /// Résultat d'un Get (GetByPage ou GetById) dans une Api REST
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ApiGetResult<T>
    {
        /// <summary>
        /// Nombre total d'items, indépendamment du paging.
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// valeur de la limite
        /// </summary>
        public int Limit { get; set; }

        /// <summary>
        /// numéro de la page courante
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// Calcule le nombre total de pages.
        /// </summary>
        public int TotalPagesCount => Limit == 0 ? 0 : (int)System.Math.Ceiling((double)Total / Limit);

        /// <summary>
        /// Retourne true si le résultat est sur la dernière page.
        /// </summary>
        public bool IsLastPage()
        {
            // Page is compared to the page count, so pages are counted from 1; an empty result (0
            // pages) is also the last page.
            if (Page == TotalPagesCount)
                return true;
            if (TotalPagesCount == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Ne doit pas être null.
        /// </summary>
        public List<T> Results { get; set; } = new List<T>();
    }
}
