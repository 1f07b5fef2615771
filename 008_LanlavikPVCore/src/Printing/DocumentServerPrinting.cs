/*
 * Provides the server-side print executor, a DocumentPrintingBase whose request behaviors fetch
 * report data from the reporting service on demand. BuildBehavior registers a partial package
 * behavior whose NeedDocumentPackage event is answered by Behavior_NeedDocumentPackage, plus a map
 * behavior when the parameters carry MapParameters. The handler sends DocumentParameters with the
 * event's context to GetDocumentData, returns the new context and package, and drives the wait
 * dialog. DocumentParameters and LocalParameters must be set before the behaviors run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Printing.Map;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.ServiceModel.Streaming;
using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Rendering;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Windows;
using Lanlavik.PV.Core;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Impression de document côté serveur.
    /// </summary>
    internal sealed class DocumentServerPrinting : DocumentPrintingBase
    {
        #region Propriétés.
        /// <summary>
        /// Paramètre de document à imprimer.
        /// </summary>
        public DocumentParametersBase DocumentParameters { get; set; }

        /// <summary>
        /// Paramètre locaux à l'impression.
        /// </summary>
        public PrintingLocalParameters LocalParameters { get; set; }
        #endregion

        protected override List<Lanlavik.Reporting.Data.Behaviors.Request.IRequestBehavior> BuildBehavior()
        {
            var partialBehavior = new Lanlavik.Reporting.Data.Behaviors.Request.PartialDocumentPackageRequestBehavior();
            // Whenever the partial behavior needs a package, the handler below fetches it from the
            // service and fills e.Context and e.Package.
            partialBehavior.NeedDocumentPackage += new EventHandler<NeedDocumentPackageEventArgs>(this.Behavior_NeedDocumentPackage);

            var behaviors = new List<IRequestBehavior>() { partialBehavior };

            if (DocumentParameters.AdditionalParameters != null)
            {
                // A map behavior is added only when AdditionalParameters is a MapParameters; the
                // loader receives its map kind, sheets and active sheet.
                var mapParams = DocumentParameters.AdditionalParameters as MapParameters;
                if (mapParams != null)
                {
                    var mapLoader = new GenericMapLoader(mapParams.MapKind) { Sheets = mapParams.Sheets, ActiveSheetId = mapParams.ActiveSheetId };
                    behaviors.Add(new MapBehavior(mapLoader, LocalParameters));
                    return behaviors;
                }
            }

            return behaviors;
        }

        private void Behavior_NeedDocumentPackage(object sender, NeedDocumentPackageEventArgs e)
        {
            // Integration P3-P7
            var printingDocumentRequest = DocumentParameters;

            // Données renvoyées par le service.
            DocumentReponseBase printingDocumentReponse = null;

            bool isWaitHourGlassStart = false;
            if (printingDocumentRequest.UniqueFieldsParameters == null) printingDocumentRequest.UniqueFieldsParameters = new UniqueFieldsParameters();

            printingDocumentRequest.DataContext = (e.Context as ReportDataContextBase);
            // A dialog is opened here only when no context exists yet, none is already open,
            // waiting was requested and the run is synchronous; the flag records that this call
            // owns it.
            if (e.Context == null && !Wait.Active && IsWaitPDFImport && !IsAsync)
            {
                // start wait chrono
                Wait.Start(WaitDialogMode.Simple, WaitOptions.Default, 100, String.Empty, Lanlavik.ApplicationResources.Instance.GetString("Core.Printing.DocumentPrinting.InProgress"));
                isWaitHourGlassStart = true;
            }
            // --> le service rempli le contexte s'il est null
            printingDocumentReponse = ServiceInstanceHelper.ReportingService.GetDocumentData(printingDocumentRequest);

            // Correctif P3-P7.
            // Dans certaines circonstances, le calcul du contexte se déroule correctement sans throw d'exception
            // cependant une erreur technique a été levé par le service.
            if (printingDocumentReponse != null && printingDocumentReponse.Br != null && printingDocumentReponse.Br.HasViolations())
            {
                // Violations are joined one per line, so a technical error that the service
                // reports without throwing still aborts the print.
                var message = string.Join(Environment.NewLine, printingDocumentReponse.Br.Violations.Select(item => item.Message));
                Hourglass.StopWait();
                throw new Exception(message);
            }

            e.Context = printingDocumentReponse.DataContext;
            if (printingDocumentReponse.DataContext != null)
            {
                if (Wait.Active)
                {
                    // Progress comes from the context's printing data, and the dialog is closed
                    // only if this call opened it, so one opened by Execute stays up.
                    Wait.PrintingProgress(printingDocumentReponse.DataContext.PrintingContextData);
                    if (isWaitHourGlassStart)
                    {
                        Wait.Stop();
                    }
                }
            }
            else
            {
                if (Wait.Active)
                {
                    // With no context returned, any open dialog is pushed to 100% and closed.
                    Wait.ProgressTo100();
                    Wait.Stop();
                }
            }

            // The package is read from the response stream at offset 0 before the stream is closed
            // and the response disposed.
            e.Package = DocumentPackage.FromStream(printingDocumentReponse.Stream, 0);

            printingDocumentReponse.Stream.Close();
            printingDocumentReponse.Dispose();
        }
    }
}
