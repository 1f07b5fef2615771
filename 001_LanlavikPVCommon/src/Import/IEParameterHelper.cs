/*
 * Copies task instance settings into an IEParametersBase: HTTP transport settings, marking the run
 * as auto-launched, and mail recipients plus body text for logs.
 */
namespace Lanlavik.PV.Common.Import
{
    using System;
    using System.Globalization;
    using PV.Common;
    using Task;

    public static class IEParameterHelper
    {
        public static void SetHTTPTransportParameters(TaskPVInstanceTransportParams transportParameters, IEParametersBase iEParameters)
        {
            // A null iEParameters leaves everything unchanged; nothing is thrown.
            if (iEParameters == null)
            {
                return;
            }

            iEParameters.IESettings.IsIESettingsLoadNeeded = false;

            // Replaces any existing HTTPTransportParameters with a new object that has an empty
            // FileTransportParameters and LastExportTimestamp set to the current UTC time.
            iEParameters.IESettings.HTTPTransportParameters = new HTTPTransportParameters
            {
                FileName = transportParameters.FileName,
                Parameters = transportParameters.Parameters,
                TransportKind = transportParameters.TransportKind,
                FileTransportParameters = new FileTransportParameters(),
                LastExportTimestamp = DateTime.UtcNow
            };

            // TransportKind is converted to its integer value using invariant culture.
            iEParameters.IESettings.TransportKindId = Convert.ToInt32(transportParameters.TransportKind, CultureInfo.InvariantCulture);

            iEParameters.IsAutoLaunch = true;
        }

        public static void SetMailTransportParameters(TaskPVInstanceMailParams mailParameters, IEParametersBase iEParameters)
        {
            iEParameters.IESettings.RecipientLogError = mailParameters.RecepientLogError;
            iEParameters.IESettings.RecipientLogSuccess = mailParameters.RecepientLogSuccess;
            iEParameters.IESettings.TextComplementBody = mailParameters.TextComplementBody;
        }
    }
}
