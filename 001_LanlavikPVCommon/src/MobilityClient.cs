namespace Lanlavik.PV.Common
{
    using Lanlavik.PV.Common.Mobility.SmartSync;
    using System;
    using System.Net.Http;
    using System.Web.Script.Serialization;

    /// <summary>
    /// API de communication avec PV/SAAS.
    /// </summary>
    public sealed class MobilityClient : IDisposable
    {
        HttpClient _client;
        bool _disposed = false; // to detect redundant calls

        /// <summary>
        /// Get or set la base url de l'API REST.
        /// </summary>
        public Uri BaseUrl { get; set; }

        /// <summary>
        /// Get or set le AccessToken dans JWT.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// Initializes une nouvelle instance de la classe <see cref="MobilityClient"/>.
        /// </summary>
        public MobilityClient()
        {
            this._client = new HttpClient();
            BaseUrl = ApiClientHelper.GetBaseUrl();
        }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~MobilityClient()
        {
            // The finalizer releases nothing, because the managed HttpClient is only disposed when
            // disposing is true.
            if (!_disposed)
            {
                Dispose(false);
                _disposed = true;
            }
        }

        private void Dispose(bool disposing)
        {
            if (disposing && _client != null)
            {
                _client.Dispose();
                _client = null;
            }
        }

        /// <summary>
        /// Dispose of client if needed.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                Dispose(true);
                _disposed = true;
            }
            // Suppressed even on repeat calls, which is harmless.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Envoi un folder au data-server avec les splits envoyé par ce mobile.
        /// </summary>
        /// <param name="jsonFolder">Description du folder en json.</param>
        /// <returns>Identifiant de la tâche sur le serveur.</returns>
        public Guid SendFolderToDataServer(string jsonFolder)
        {
            var (resultTask, code) = ApiClientHelper.Post(this._client, BaseUrl, AccessToken, "v1/Mobility/synchronize", jsonFolder);
            // Throws if the status is not a success, the envelope has errors or its Results is null.
            return ApiClientHelper.DeserializeApiBr<Guid?>(resultTask, code)!.Value;
        }

        /// <summary>
        /// Retourne 'vrai' si la tâche est terminée.
        /// </summary>
        /// <param name="taskId">Identifiant de la tâche dans la base de données.</param>
        /// <returns>Retourne 'vrai' si la tâche est terminée.</returns>
        public bool HasTaskEnded(Guid taskId)
        {
            // The task id travels as a query parameter; a null Results throws
            // InvalidOperationException on Value.
            return ApiClientHelper.Get<bool?>(
                this._client,
                BaseUrl,
                AccessToken,
                "v1/Mobility/hastaskended",
                ("TaskPVInstanceId", taskId.ToString())).Value;
        }

        /// <summary>
        /// Retourne 'vrai' si tout s'est bien déroulé.
        /// </summary>
        /// <param name="taskId">Identifiant de la tâche dans la base de données.</param>
        /// <returns>Retourne 'vrai' si tout s'est bien déroulé.</returns>
        public bool JsonTransferSuccess(Guid taskId)
        {
            var taskParam = new TaskIdParams
            {
                TaskPVInstanceId = taskId
            };

            // Unlike HasTaskEnded this is a POST whose JSON body carries the task id.
            return ApiClientHelper.Post<bool?, TaskIdParams>(
                this._client,
                BaseUrl,
                AccessToken,
                "v1/Mobility/jsontransfersuccess",
                taskParam).Value;
        }
    }
}
