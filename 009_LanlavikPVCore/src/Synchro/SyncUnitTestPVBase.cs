/*
 * Base class for synchronisation tests that prepares data on the central side and then the local
 * side, runs a synchronisation limited to chosen tasks, and writes a timed trace of every phase.
 * PrepareData fills central data, starts the local service host if needed, switches the organism
 * to mobility mode and then fills local data, stopping at the first recorded violation.
 * LaunchSynchro builds an OrganismMobilityManager, attaches the trace handlers to its SyncManager,
 * runs it, and detaches them. The handlers update _sendReceiveCount and _isSynchroExecuted and
 * start or stop named chronos. LaunchSynchro reads both fields after Execute returns to decide
 * between the success and failure traces.
 */
using Lanlavik.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Lanlavik.Progiciel.Startup;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Synchro;
using Lanlavik.PV.Core.Sync;
using Lanlavik.PV.Core.UITestUtils;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Contracts;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Synchro
{
    /// <summary>
    /// Classe de Test de synchronisation
    /// </summary>
    public abstract class SyncUnitTestPVBase : UnitTestPVBase
    {
        /// <summary>
        /// Raised by one on each Sending, Sended, Receiving and Received event, so every finished
        /// send or receive adds two. With one task that sends and receives, the total is 4, which
        /// is even. If Receiving fires without Received, the total is 3, and the odd value is
        /// reported as an unfinished transfer.
        /// </summary>
        private int _sendReceiveCount;
        /// <summary>
        /// Set only by the SynchronizationExecuted handler; LaunchSynchro requires it to be true
        /// before it reports success.
        /// </summary>
        private bool _isSynchroExecuted;
        /// <summary>
        /// Arguments are passed in the order time, side label, task concept, added, updated,
        /// deleted, so {2} is the concept and appears after each of the counts {3}, {4} and {5}.
        /// </summary>
        private string _sendStringFormat = "{0} : {1} - {3} {2} envoyés pour ajout ; {4} {2} envoyés pour modification ; {5} {2} envoyés pour suppression ";
        /// <summary>
        /// Same placeholder layout as the send format; it is used for normal receives and for
        /// conflicted elements reported during a send.
        /// </summary>
        private string _receiveStringFormat = "{0} : {1} - {3} {2} reçus pour ajout ; {4} {2} reçus pour modification ; {5} {2} reçus pour suppression ";
        /// <summary>
        /// Put in front of a send or receive line only when the conflicted counts of the event are
        /// not all zero.
        /// </summary>
        private string _conflictedPrefixe = "SUITE CONFLIT - ";

        #region Constructeur

        public SyncUnitTestPVBase()
            : base()
        {

        }

        #endregion Constructeur

        /// <summary>
        /// Prépare les données en central
        /// </summary>
        /// <param name="businessResult">Résultat du traitement</param>
        protected virtual void PrepareCentralData(BusinessResult businessResult)
        {
        }

        /// <summary>
        /// Prépare les données en local
        /// </summary>
        /// <param name="businessResult">Résultat du traitement</param>
        protected virtual void PrepareLocalData(BusinessResult businessResult)
        {
        }

        /// <summary>
        /// Prépare les données
        /// </summary>
        /// <param name="businessResult">Résultat du traitement</param>
        public void PrepareData(BusinessResult businessResult)
        {
            // A null argument is replaced by a local result so the violation checks below still
            // work; in that case the violations never reach the caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Préparation des données en central
            this.PrepareCentralData(businessResult);
            // The local service start and the mode switch happen only if central preparation
            // recorded no violation. Local data is prepared after the switch, once the local
            // context and dataset label are in place.
            if (!businessResult.HasViolations())
            {
                // Lancement du service local
                LaunchLocalServiceApplication();
                // Change le mode en mobilité
                this.ChangeModeTo(OrganismMobilityMode.Mobility, businessResult);
                // ChangeModeTo merges its own result into businessResult, so a failed mode change
                // stops local preparation here.
                if (!businessResult.HasViolations())
                {
                    // Préparation des données en local
                    PrepareLocalData(businessResult);
                }
            }
        }

        /// <summary>
        /// Lance la synchro
        /// </summary>
        /// <param name="syncTaskIds">Identifiants des taches à exécuter</param>
        /// <param name="businessResult">Résultat du traitement</param>
        public void LaunchSynchro(List<Guid> syncTaskIds, BusinessResult businessResult)
        {
            // As in PrepareData, a null argument becomes a local result that the caller cannot
            // inspect.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // Lance le service local
            LaunchLocalServiceApplication();
            // Si la configuration poste est en central, on se met en mobilité
            if (!DynamicDeploymentManager.IsCurrentConfigLocal)
            {
                // Change le mode en mobilité
                this.ChangeModeTo(OrganismMobilityMode.Mobility, businessResult);
            }
                
            // Synchro
            if (!businessResult.HasViolations())
            {
                // A new manager is created on each call, and the handlers are attached to its
                // SyncManager for this run only.
                OrganismMobilityManager syncBusinessManager = new OrganismMobilityManager();

                // Souscription à des evenements pour tracer dans la UnitTest
                syncBusinessManager.SyncManager.SynchronizationExecuting += new EventHandler<SynchronizationExecutingEventArgs>(SyncManager_SynchronizationExecuting);
                syncBusinessManager.SyncManager.TaskExecuting += new EventHandler<TaskExecutingEventArgs>(SyncManager_TaskExecuting);
                syncBusinessManager.SyncManager.Sending += new EventHandler<SendingEventArgs>(SyncManager_Sending);
                syncBusinessManager.SyncManager.Sended += new EventHandler<SendedEventArgs>(SyncManager_Sended);
                syncBusinessManager.SyncManager.Receiving += new EventHandler<ReceivingEventArgs>(SyncManager_Receiving);
                syncBusinessManager.SyncManager.Received += new EventHandler<ReceivedEventArgs>(SyncManager_Received);
                syncBusinessManager.SyncManager.TaskExecuted += new EventHandler<TaskExecutedEventArgs>(SyncManager_TaskExecuted);
                syncBusinessManager.SyncManager.SynchronizationExecuted += new EventHandler<SynchronizationExecutedEventArgs>(SyncManager_SynchronizationExecuted);

                // When no synchronization is returned, the task list stays empty, so no task is
                // excluded.
                Synchronization synchronization = syncBusinessManager.GetSynchronization(businessResult);
                List<Guid> allTaskIds;
                if (synchronization != null)
                {
                    allTaskIds = synchronization.Tasks.Select(task => task.Id).ToList();
                }
                else
                {
                    allTaskIds = new List<Guid>();
                }
                // Every task of the synchronization whose id is not in syncTaskIds is excluded.
                // With tasks A, B, C and syncTaskIds {B}, the excluded list is {A, C}. Requested
                // ids that are not in the synchronization have no effect.
                syncBusinessManager.ExcludedSyncTaskIds = allTaskIds.Where(id => !syncTaskIds.Contains(id)).ToList();

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : Lancement de la synchro");
                // Times the whole Execute call; it is stopped and its text is traced after the
                // verdict lines.
                this.StartChrono("Execution_Synchro");

                // The verdict below reads the fields updated by the handlers right after this call
                // returns.
                syncBusinessManager.Execute(null, null, businessResult);

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : ");
                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : -----------------------------------");

                // Success needs all three conditions. Example: Sending, Sended, Receiving and
                // Received fired once each (count 4), SynchronizationExecuted fired, and no
                // violations were recorded.
                if (_sendReceiveCount % 2 == 0 && !businessResult.HasViolations() && _isSynchroExecuted)
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : SYNCHRO REUSSIE");
                }
                else
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : ECHEC SYNCHRO");
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : ");

                    // An odd count means a Sending or Receiving event had no matching Sended or
                    // Received event.
                    if (_sendReceiveCount % 2 != 0)
                    {
                        UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : --> Des envois/receptions ont été commencés sans être terminés");
                    }
                    if (!_isSynchroExecuted)
                    {
                        UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : --> La synchro ne s'est pas terminée (SynchronizationExecuted non déclenché)");
                    }
                    if (businessResult.HasViolations())
                    {
                        UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : --> Erreur dans le businessResult");
                        // Lists the violation messages, so the failure trace shows why the
                        // business result failed.
                        UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : " + Lanlavik.PV.Common.BusinessResultManager.GetBusinessResultMessages(businessResult));
                    }
                }

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : -----------------------------------");

                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : " + this.StopChrono("Execution_Synchro"));

                // Désabonnement des événements
                syncBusinessManager.SyncManager.SynchronizationExecuting -= new EventHandler<SynchronizationExecutingEventArgs>(SyncManager_SynchronizationExecuting);
                // Removing a newly created delegate detaches the handler added earlier, because
                // delegate equality compares the target instance and the method. The same holds
                // for each removal in this block.
                syncBusinessManager.SyncManager.TaskExecuting -= new EventHandler<TaskExecutingEventArgs>(SyncManager_TaskExecuting);
                syncBusinessManager.SyncManager.Sending -= new EventHandler<SendingEventArgs>(SyncManager_Sending);
                syncBusinessManager.SyncManager.Sended -= new EventHandler<SendedEventArgs>(SyncManager_Sended);
                syncBusinessManager.SyncManager.Receiving -= new EventHandler<ReceivingEventArgs>(SyncManager_Receiving);
                syncBusinessManager.SyncManager.Received -= new EventHandler<ReceivedEventArgs>(SyncManager_Received);
                syncBusinessManager.SyncManager.TaskExecuted -= new EventHandler<TaskExecutedEventArgs>(SyncManager_TaskExecuted);
                syncBusinessManager.SyncManager.SynchronizationExecuted -= new EventHandler<SynchronizationExecutedEventArgs>(SyncManager_SynchronizationExecuted);
            }
        }

        #region Events sync

        private void SyncManager_SynchronizationExecuting(object sender, SynchronizationExecutingEventArgs e)
        {
            // Measures from the start of the synchronization to the SynchronizationExecuted event,
            // where this chrono is stopped.
            StartChrono("SynchronizationExecute");
            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : [SynchronizationExecuting]");
            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : Lancement de la synchro - " + e.Synchronization.Name);

            SyncFilter syncFilter = null;
            // With no filter, nothing is traced. Otherwise each id list is reported as null,
            // empty, or by its element count.
            syncFilter = e.Parameters;
            if (syncFilter != null)
            {
                if (syncFilter.FarmGroupIds == null)
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : FarmGroupIds --> null");
                }
                else if (!syncFilter.FarmGroupIds.Any())
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : FarmGroupIds --> aucun element");
                }
                else
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : FarmGroupIds --> " + syncFilter.FarmGroupIds.Count.ToString() + " elements");
                }

                if (syncFilter.HarvestYearIds == null)
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : HarvestYearIds --> null");
                }
                else if (!syncFilter.HarvestYearIds.Any())
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : HarvestYearIds --> aucun element");
                }
                else
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : HarvestYearIds --> " + syncFilter.HarvestYearIds.Count.ToString() + " elements");
                }
            }
        }

        private void SyncManager_TaskExecuting(object sender, TaskExecutingEventArgs e)
        {
            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : ");
            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : [TaskExecuting]");
            // The task name is upper-cased so each task stands out among the surrounding trace
            // lines.
            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : --> " + e.Task.Name.ToUpper());
        }

        /// <summary>
        /// Evenement déclenché lors de la préparation des données locales, envoyées vers le central
        /// avant l'envoi
        /// </summary>
        /// <param name="sender">Emetteur</param>
        /// <param name="e">Paramètres de l'événement</param>
        void SyncManager_Sending(object sender, SendingEventArgs e)
        {
            // Counts the start of a transfer; the matching Sended event adds the second unit of
            // the pair.
            _sendReceiveCount++;
            // Stopped in the Sended handler, which traces the send duration.
            StartChrono("Send");

            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : [Sending] - Démarrage de l'envoi");
        }

        /// <summary>
        /// Evenement déclenché lorsque les données locales, ont été envoyées vers le central
        /// après l'opération d'envoi.
        /// </summary>
        /// <param name="sender">Emetteur</param>
        /// <param name="e">Paramètres de l'événement</param>
        void SyncManager_Sended(object sender, SendedEventArgs e)
        {
            _sendReceiveCount++;
            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : [Sended] - Fin de l'envoi");
            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : " + this.StopChrono("Send"));
            // With concept X and counts 3, 1 and 0, this gives "time : LOCAL - 3 X envoyés pour
            // ajout ; 1 X envoyés pour modification ; 0 X envoyés pour suppression".
            UILoadTestHelper.WriteTraceInUnitTestCode(this, string.Format(_sendStringFormat, DateTime.Now,
                "LOCAL", e.Task.Concept, e.SendElementsInfos.AddedEntitiesCount, e.SendElementsInfos.UpdatedEntitiesCount, e.SendElementsInfos.DeletedEntitiesCount));
            
            // Elements received back as conflicts during the send are traced with the receive
            // format and the LOCAL label, but only if at least one count is positive.
            if (e.ReceiveConflictedElementsInfos.AddedEntitiesCount > 0 || e.ReceiveConflictedElementsInfos.UpdatedEntitiesCount > 0 || e.ReceiveConflictedElementsInfos.DeletedEntitiesCount > 0)
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(this, _conflictedPrefixe + string.Format(_receiveStringFormat, DateTime.Now,
                    "LOCAL", e.Task.Concept, e.ReceiveConflictedElementsInfos.AddedEntitiesCount, e.ReceiveConflictedElementsInfos.UpdatedEntitiesCount, e.ReceiveConflictedElementsInfos.DeletedEntitiesCount));
            }
        }

        /// <summary>
        /// Evenement déclenché lors de la préparation des données du central, envoyées vers le local
        /// avant la réception
        /// </summary>
        /// <param name="sender">Emetteur</param>
        /// <param name="e">Paramètres de l'événement</param>
        void SyncManager_Receiving(object sender, ReceivingEventArgs e)
        {
            // Counts the start of a receive; the Received event closes the pair.
            _sendReceiveCount++;
            // Stopped in the Received handler to give the receive duration.
            StartChrono("Receive");
            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : [Receiving] - Démarrage de la reception");
        }

        /// <summary>
        /// Evenement déclenché lorsque les données envoyées par le central, ont été reçues
        /// après l'opération de réception.
        /// </summary>
        /// <param name="sender">Emetteur</param>
        /// <param name="e">Paramètres de l'événement</param>
        void SyncManager_Received(object sender, ReceivedEventArgs e)
        {
            _sendReceiveCount++;
            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : [Received] - Fin de la reception");
            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : " + this.StopChrono("Receive"));
            // Normal received elements are labelled CENTRAL and use the receive format.
            UILoadTestHelper.WriteTraceInUnitTestCode(this, string.Format(_receiveStringFormat, DateTime.Now,
                "CENTRAL", e.Task.Concept, e.ReceiveElementsInfos.AddedEntitiesCount, e.ReceiveElementsInfos.UpdatedEntitiesCount, e.ReceiveElementsInfos.DeletedEntitiesCount));

            // Conflicted elements sent during the receive use the send format under the CENTRAL
            // label, the mirror of the Sended handler.
            if (e.SendConflictedElementsInfos.AddedEntitiesCount > 0 || e.SendConflictedElementsInfos.UpdatedEntitiesCount > 0 || e.SendConflictedElementsInfos.DeletedEntitiesCount > 0)
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(this, _conflictedPrefixe + string.Format(_sendStringFormat, DateTime.Now,
                    "CENTRAL", e.Task.Concept, e.SendConflictedElementsInfos.AddedEntitiesCount, e.SendConflictedElementsInfos.UpdatedEntitiesCount, e.SendConflictedElementsInfos.DeletedEntitiesCount));
            }
        }

        private void SyncManager_TaskExecuted(object sender, TaskExecutedEventArgs e)
        {
            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : [TaskExecuted] - Tache executee");
            // Removing and then starting restarts the chrono after each task. It therefore
            // measures from the most recent TaskExecuted, and SynchronizationExecuted reports the
            // time spent after the last task.
            RemoveChrono("AfterLastTaskExecuted");
            StartChrono("AfterLastTaskExecuted");
        }

        private void SyncManager_SynchronizationExecuted(object sender, SynchronizationExecutedEventArgs e)
        {
            // This is the only place that marks the run as completed for the verdict in
            // LaunchSynchro.
            _isSynchroExecuted = true;
            // Gives the time between the last TaskExecuted event and the end of the
            // synchronization.
            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : " + this.StopChrono("AfterLastTaskExecuted"));
            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : [SynchronizationExecuted] - Fin de la synchro - " + e.Synchronization.Name);
            // Total duration since SynchronizationExecuting started this chrono.
            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : " + this.StopChrono("SynchronizationExecute"));
        }

        #endregion Events sync

        /// <summary>
        /// Change de mode de fonctionnement de l'organisme
        /// </summary>
        /// <param name="organismMobilityMode">Mode de fonctionnement</param>
        /// <param name="businessResult">Résultat du traitement</param>
        private void ChangeModeTo(OrganismMobilityMode organismMobilityMode, BusinessResult businessResult)
        {
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            try
            {
                ParameterHelper.CheckNullParameter(organismMobilityMode, "organismMobilityMode");
                // For mobility mode, the dataset label is forced before the switch so the local
                // context already carries it.
                if (organismMobilityMode == OrganismMobilityMode.Mobility)
                {
                    this.InitLocalDataSetLabel();
                }
                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : Changement de mode : " + organismMobilityMode.ToString());
                StartupManager startupManager = UILoadTestHelperPV.GetLoadTestStartupManager();
                // The call returns its own result; its violations are traced here and then merged
                // into the caller's result.
                BusinessResult<bool> subBusinessResult = OrganismMobilityModeManager.ChangeModeTo(organismMobilityMode, true, true, false, startupManager);
                if (subBusinessResult.HasViolations())
                {
                    // Gestion des erreurs
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : Erreurs dans le changement de mode");
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : " + Lanlavik.PV.Common.BusinessResultManager.GetBusinessResultMessages(subBusinessResult));
                }
                else
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : Changement de mode réussi");
                }
                // Merged in both branches, so PrepareData and LaunchSynchro see any violation
                // through their HasViolations checks.
                businessResult.Merge(subBusinessResult);
            }
            catch (Exception exc)
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : Erreur [ChangeModeTo]", exc);
                // Exceptions are traced and then passed to the caller instead of being turned into
                // violations.
                throw exc;
            }
        }

        /// <summary>
        /// Initialisation du dataSetLabel en local
        /// </summary>
        private void InitLocalDataSetLabel()
        {
            // Built from the current user id. For a user id written as 42, the label is
            // "PV-LargeVolumes_Orga-2_42".
            string dataSetLabel = "PV-LargeVolumes_Orga-2_" + this.CurrentUserId.ToString();

            // On force localement le DataSetLabel PV-LargeVolumes_Orga-2_userId
            PVContextManager.CurrentDataSetLabel = dataSetLabel;
            // Both the PV context and the client context get the same label, so the two stay
            // consistent.
            Lanlavik.Progiciel.ServiceModel.ClientContext.Current.DataSetLabel = dataSetLabel;
            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : Initialisation du DataSetLabel en local : " + PVContextManager.CurrentDataSetLabel);
        }

        /// <summary>
        /// Lance le service local s'il n'existe pas
        /// </summary>
        private void LaunchLocalServiceApplication()
        {
            string serviceApplicationName;
            // Used both for the first wait after the start and for each polling step.
            int delayDurationInMilliseconds = 2000; // 2 sec

            // /!\ Si la machine de poste est la même que la machine serveur (Pour les machines de la forge)
            if (Environment.MachineName.Contains("CONTROLEUR"))
            {
                // Only runs on machines whose name contains that text; on any other machine the
                // method returns without checking or starting anything. GetProcessesByName takes
                // the name without the extension, so ".exe" is added only to the path.
                serviceApplicationName = "IW.ServiceModel.Application";

                // Si le process du service n'existe pas --> Lancement des services
                if (Process.GetProcessesByName(serviceApplicationName).Length == 0)
                {
                    // Lancement de l'hébergeur de services
                    string serviceApplicationExePath = new Lanlavik.PV.Common.CommonRule().GetCurrentSourcePath() + @"\Service.Application.EnvDev\bin\Release_Beta\" + serviceApplicationName + ".exe";
                    // The executable path is the current source path plus a fixed relative build
                    // folder.
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Lancement de l'hebergeur outils en local");
                    Process.Start(serviceApplicationExePath);

                    // After a first pause, the loop polls every two seconds until a process with
                    // that name appears. It has no timeout, so it keeps waiting if the process
                    // never shows up.
                    Thread.Sleep(delayDurationInMilliseconds);

                    // Boucle pour l'attente du chargement du process de l'hebergeur
                    while (Process.GetProcessesByName(serviceApplicationName).Length == 0)
                    {
                        Thread.Sleep(delayDurationInMilliseconds);
                    }
                }
            }
        }
    }
}
