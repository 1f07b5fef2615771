/*
 * Wraps the shared default wait service for one scoped operation. The constructor takes the
 * default service, reports a trace event if that service already shows a position or maximum step,
 * enables the wait status and, when asked, starts a progress dialog over the given step count.
 * Status, Position, Progress and CheckCancel forward straight to that service. Disposing disables
 * the status and, for a progress bar, resets the position and stops the dialog, then drops the
 * reference. Run drives a Progressable through a 100-step bar inside a using block.
 */
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Core;
using System;
using System.Windows;

namespace Lanlavik.PV.Core.Map.Spreading
{

    /// <summary>
    /// Dialogue d'attente standard
    /// </summary>
    public class Wait : IDisposable
    {
        /// <summary>
        /// Set once in the constructor; it decides both whether Start is called and whether Dispose
        /// resets and stops the service, so starting and stopping stay paired.
        /// </summary>
        private readonly bool _showProgressBar;

        /// <summary>
        /// Affiche le statut d'attente du service d'attente par défaut (sans dialogue de progression).
        /// </summary>
        public static void ShowWaitStatus()
        {
            // Static call on the default service only; no instance is created, so there is nothing
            // to dispose afterwards.
            Lanlavik.Wait.ShowWaitStatus();
        }
        public IWaitService WaitService { get; set; }

        /// <summary>
        /// Constructeur de Wait
        /// </summary>
        /// <param name="stepCount">Nombre d'étapes</param>
        /// <param name="status">Message d'étape</param>
        public Wait(int stepCount, object status, bool showProgressBar = true)
        {
            _showProgressBar = showProgressBar;
            // The service must be assigned before the logging call, which reads its Position and
            // MaximumStep.
            WaitService = Lanlavik.Wait.DefaultWaitService;

            //Génére un log sur appinsight pour un blocage avec le wait
            LogWaitServiceProblemOnAppinsight(stepCount, status, showProgressBar);

            WaitService.EnableWaitStatus();
            StepCount = stepCount;
            if (_showProgressBar)
            {
                // Passes default dialog mode and options and an empty string before the status;
                // stepCount becomes the range that Position and Progress move through.
                WaitService.Start(default(WaitDialogMode), default(WaitOptions), stepCount, string.Empty, status);
            }
        }

        private void LogWaitServiceProblemOnAppinsight(int stepCount, object status, bool showProgressBar)
        {
            try
            {
                // A nonzero position or maximum step before this wait starts triggers the report:
                // the service's current state, the caller's stack trace and the new request go out
                // as one event.
                if (WaitService.Position != 0 || WaitService.MaximumStep != 0)
                {
                    var eventParameters = new TraceEventParameters();
                    eventParameters.SetProperty("waitPosition", WaitService?.Position.ToString());
                    eventParameters.SetProperty("WaitServiceMaximumStep", WaitService?.MaximumStep.ToString());
                    eventParameters.SetProperty("WaitServiceActive", WaitService?.Active.ToString());
                    eventParameters.SetProperty("WaitServiceDeep", WaitService?.Deep.ToString());
                    eventParameters.SetProperty("WaitServiceStatus", WaitService?.Status != null ? WaitService?.Status.ToString() : "");
                    eventParameters.SetProperty("CallStack", Environment.StackTrace);
                    eventParameters.SetProperty("Status", status != null ? status.ToString() : "");
                    eventParameters.SetProperty("StepCount", stepCount.ToString());
                    eventParameters.SetProperty("ShowProgressBar", showProgressBar.ToString());

                    Trace.TrackEvent("Problème de WaitService_Log du Wait PV", eventParameters);
                }
            }
            catch (Exception ex)
            {
                // Any failure while gathering or sending the report is caught and sent with only
                // its message, so the constructor still goes on to enable and start the service.
                var eventParameters = new TraceEventParameters();
                eventParameters.SetProperty("exception", ex.Message);

                Trace.TrackEvent("Problème de log de la trace APPInsight WaitService", eventParameters);
            }
        }

        /// <summary>
        /// Message
        /// </summary>
        public object Status
        {
            get
            {
                return WaitService.Status;
            }
            set
            {
                WaitService.Status = value;
            }
        }

        /// <summary>
        /// Avancement
        /// </summary>
        public int Position
        {
            get
            {
                return WaitService.Position;
            }
            set
            {
                WaitService.Position = value;
            }
        }

        /// <summary>
        /// Nombre d'étapes
        /// </summary>
        public int StepCount { get; private set; }

        /// <summary>
        /// Avance de 'Count' étapes
        /// </summary>
        /// <param name="count">Nombre d'étapes</param>
        public void Progress(int count)
        {
            WaitService.Progress(count);
        }

        #region Destructeur

        ~Wait()
        {
            // On the finalizer path no calls are made into the service; only the reference is
            // cleared.
            Dispose(false);
        }

        /// <summary>
        /// Libère les ressources
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (WaitService != null)
            {
                if (disposing)
                {
                    WaitService.DisableWaitStatus();
                    if (_showProgressBar)
                    {
                        // The position is reset before Stop so the next Wait's constructor does
                        // not see a leftover position and report it.
                        WaitService.Position = 0;
                        WaitService.Stop();
                    }
                }
                WaitService = null;
            }
        }

        /// <summary>
        /// Libère les ressources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The service is already released here, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Exécute 'Progressable'
        /// </summary>
        /// <param name="progressable">Processus</param>
        /// <param name="title">Titre</param>
        public static void Run(Progressable progressable, string title)
        {
            using (Wait wait = new Wait(100, title))
            {
                while (progressable.MoveNext())
                {
                    // The Progressable position is scaled to the 100 steps and rounded, e.g. 0.456
                    // gives 45.6, stored as 46.
                    wait.Position = (int)Math.Round(progressable.Position * 100);
                }
            }
        }

        /// <summary>
        /// Vérifie si l'utilisateur à fermé le dialog
        /// </summary>
        /// <returns></returns>
        public bool CheckCancel()
        {
            // Forwards to the service, which reports whether the user closed the dialog; callers
            // poll this between steps.
            return WaitService.CheckCancel();
        }
    }
}
