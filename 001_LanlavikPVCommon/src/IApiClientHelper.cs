using Lanlavik.PV.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Helper pour des appels à une WebApi après authentification via PortalInProd
    /// </summary>
    /// <typeparam name="T">Type de retour en cas de succès</typeparam>
    public interface IApiClientHelper<T>
    {
        (ApiGetResult<T> apiResult, ApiErrors errors) Get(string relativePath, params ValueTuple<string, string>[] queryParams);
        (ApiGetResult<T> apiResult, ApiErrors errors) Get(string relativePath, string jsonParam, ValueTuple<string, string>[] queryParams);
        (T entity, ApiErrors errors) Post(string relativePath, string jsonParam, params ValueTuple<string, string>[] queryParams);
        (T entity, ApiErrors errors) Put(string relativePath, Guid id, string jsonParam);
        /// <summary>
        /// Deletes several records at once, passing the ids under the given parameter name.
        /// </summary>
        ApiErrors Delete(string relativePath, string idsParamName, List<Guid> ids);
        /// <summary>
        /// Deletes a single record identified by its id.
        /// </summary>
        ApiErrors Delete(string relativePath, Guid id);
        /// <summary>
        /// Deletes by key/value query parameters; each operation returns its errors as ApiErrors.
        /// </summary>
        ApiErrors Delete(string relativePath, params ValueTuple<string, string>[] queryParams);
    }
}
