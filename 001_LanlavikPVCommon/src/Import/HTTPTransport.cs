/*
 * Moves a single file over HTTP for import tasks, using a client obtained from
 * HTTPTransportClientFactory on each call. Receive hands the downloaded stream to OnReceiveData
 * under the configured FileName, and Send uploads a file stream with the stored parameters. In
 * both, an HttpException becomes a technical and a business log entry plus a false result, while
 * other exceptions propagate. Archive does nothing and reports success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Lanlavik.PV.Common.Task;
using Lanlavik.Windows;

namespace Lanlavik.PV.Common.Import
{
    ///<summary>
    /// HTTPTransport
    ///</summary>
    class HTTPTransport : TransportBase
    {
        private readonly HTTPTransportParameters _parameters;

        public HTTPTransport(HTTPTransportParameters parameters)
        {
            _parameters = parameters;
        }

        public override bool Receive(TaskPVLoggingManager loggingManager)
        {
            // The dictionary always holds exactly one entry, which is why OnReceiveData is told
            // there are not multiple files.
            Dictionary<string,Stream> dico = new Dictionary<string, Stream>();
            try
            {
                HTTPTransportClientBase transportClient = HTTPTransportClientFactory.GetHTTPTransportClient();
                dico.Add(_parameters.FileName, transportClient.Receive(_parameters.Parameters));
                OnReceiveData(dico,false);
            }
            catch (HttpException ex)
            {
                LogError(ex, loggingManager);
                return false;
            }
            return true;
        }

        private static void LogError(HttpException exception, TaskPVLoggingManager loggingManager)
        {
            var technicalLogging = new TaskPVTechnicalLogging();
            var businessLogging = new TaskPVBusinessLogging();

            technicalLogging.TechnicalLogKind = TaskPVTechnicalLogKind.Default;

            // Codes 404 and 500 get fixed technical codes and localized business messages. Any
            // other status records the exception message as the technical error and sets no
            // business name before both entries are added.
            switch (exception.GetHttpCode())
            {
                case 404:
                    technicalLogging.TechnicalError = "404";
                    businessLogging.Name = ApplicationResources.Instance.GetString("Common.Message.FileNotFoundTransport");
                    break;
                case 500:
                    technicalLogging.TechnicalError = "500";
                    businessLogging.Name = ApplicationResources.Instance.GetString("Common.Message.InternalServerErrorTransport");
                    break;
                default:
                    technicalLogging.TechnicalError = exception.Message;
                    break;
            }

            loggingManager.AddTaskPVTechnicalLogging(0, technicalLogging.TechnicalError, technicalLogging.TechnicalLogKind);
            loggingManager.AddTaskPVBusinessLogging(businessLogging.Name, (int)TaskPVBusinessLoggingKind.Function, InfoLevelLog.Error, Guid.Empty);
        }

        public override bool Send(Stream file, TaskPVLoggingManager loggingManager)
        {
            try
            {
                HTTPTransportClientBase transportClient = HTTPTransportClientFactory.GetHTTPTransportClient();
                // The cast requires callers to pass a FileStream; any other stream type throws
                // InvalidCastException, which the HttpException handler does not catch.
                transportClient.Send(_parameters, (FileStream)file);
            }
            catch (HttpException ex)
            {
                LogError(ex, loggingManager);
                return false;
            }
            return true;
        }

        public override bool Archive(string path)
        {
            return true;
        }
    }
}
