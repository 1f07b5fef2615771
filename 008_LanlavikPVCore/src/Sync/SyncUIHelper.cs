using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Sync;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Data;
using System.Windows.Input;
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Common.Import;
using Lanlavik.ServiceModel;
using System.Globalization;
using Lanlavik.Windows;

using Application = Lanlavik.Progiciel.Windows.Application;
using Lanlavik.Reporting.Rendering;
using Lanlavik.PV.UIContracts.Menus;

namespace Lanlavik.PV.Core.Sync
{
    /// <summary>
    /// Classe utilitaire pour l'interface de synchronisation
    /// </summary>
    public static class SyncUIHelper
    {
        #region Méthodes de gestion du rapport

        /// <summary>
        ///  Méthode qui permet de calculer le rapport de synthèse de la synchronisation
        /// </summary>
        /// <param name="syncTasksExecutionInfos">Le dictionnaire contenant les tâches exécutées</param>
        /// <param name="executeBusinessResult">Le résultat de l'exécution</param>
        /// <param name="displayableSyncConcepts">Liste des concepts que l'on veut afficher dans le rapport</param>
        /// <returns>Le rapport de synthèse</returns>
        public static SyncSyntheticReport ComputeSyntheticReport(Dictionary<SyncTask, TaskExecutionInfos> syncTasksExecutionInfos, BusinessResult executeBusinessResult, List<SyncConcept> displayableSyncConcepts)
        {
            ParameterHelper.CheckNullParameter(syncTasksExecutionInfos, "syncTasksExecutionInfos");
            ParameterHelper.CheckNullParameter(executeBusinessResult, "executeBusinessResult");
            ParameterHelper.CheckNullParameter(displayableSyncConcepts, "displayableSyncConcepts");

            SyncSyntheticReport reportResult = new SyncSyntheticReport();
            reportResult.Description = new System.Windows.Documents.FlowDocument();
            reportResult.Subtitle = string.Empty;
            string imageName = string.Empty;

            System.Windows.Documents.Paragraph paragraph = FlowDocumentHelper.CreateNewParagraph();

            bool taskTreated = false;
            bool taskError = false;
            bool synchRealized = true;
            // An empty or null dictionary counts as an unrealised sync and skips the per-task
            // lines.
            if (syncTasksExecutionInfos != null && syncTasksExecutionInfos.Count > 0)
            {
                foreach (KeyValuePair<SyncTask, TaskExecutionInfos> syncTask in syncTasksExecutionInfos)
                {
                    string title = EnumHelper.GetResourceString<SyncConcept>(syncTask.Key.Concept);
                    // Displayable concepts get their own line with a status icon; the others only
                    // set the flags for the summary line below.
                    if (displayableSyncConcepts.Contains(syncTask.Key.Concept))
                    {
                        // Any other status leaves imageName at the value set by the previous task,
                        // so the icon shown is that earlier one.
                        switch (syncTask.Value.Status)
                        {
                            case SyncTaskStatus.Performed:
                                imageName = "IconeValide";
                                break;

                            case SyncTaskStatus.Failed:
                                imageName = "IconeAnnuler";
                                title = title + " - " + ApplicationResources.Instance.GetString("Sync.Synchro.ContactSupportMessage");
                                break;

                            case SyncTaskStatus.TreatedConflict:
                                imageName = "IconeAvertissement";
                                break;
                        }
                        FlowDocumentHelper.AddImageAndTextToParagraph(paragraph, imageName, title);
                        paragraph.Inlines.Add(new System.Windows.Documents.LineBreak());
                    }
                    else
                    {
                        if (syncTask.Value.Status == SyncTaskStatus.TreatedConflict)
                            taskTreated = true;
                        
                        if (syncTask.Value.Status == SyncTaskStatus.Failed)
                            taskError = true;
                    }

                    // Any failed task, shown or not, marks the synchronisation as not realised.
                    if (syncTask.Value.Status == SyncTaskStatus.Failed)
                        synchRealized = false;
                }

                // Ajout des lignes spéciales (conflit et abandon)
                // Le conflit est prioritaire sur l'abandon 
                if (taskTreated == true)
                {
                    FlowDocumentHelper.AddImageAndTextToParagraph(paragraph, "IconeAvertissement", ApplicationResources.Instance.GetString("Sync.Synchro.ConflictTreated"));
                }
                else if (taskError == true)
                {
                    FlowDocumentHelper.AddImageAndTextToParagraph(paragraph, "IconeAnnuler", ApplicationResources.Instance.GetString("Sync.Synchro.OtherSynchroError"));
                }
            }
            else
                synchRealized = false;

            // Dans le cas où rien n'a été traité du tout alors qu'il existait au moins une tâche de synchro à traiter.
            if ((syncTasksExecutionInfos == null || syncTasksExecutionInfos.Count == 0) && executeBusinessResult.IsSuccess == false)
            {
                // Affichage d'un message d'erreur général
                reportResult.Subtitle = ApplicationResources.Instance.GetString("Sync.Synchro.SynchronizationNotRealized");
                foreach (BusinessViolation violation in executeBusinessResult.AllErrors())
                {
                    FlowDocumentHelper.AddImageAndTextToParagraph(paragraph, "IconeAnnuler", violation.Message);
                }
            }
            else
            {
                // A failed task sets the interrupted subtitle without listing general errors, even
                // if the result also failed.
                if (!synchRealized)
                {
                    // Entrée dans le bloc else if = soit suite à l'abandon d'une tâche spécifique, soit suite à une erreur générale non traitée par le serveur 
                    // Affichage d'un message dans le sous-titre du rapport
                    reportResult.Subtitle = ApplicationResources.Instance.GetString("Sync.Synchro.SynchronizationInterrupted");
                }
                else if (executeBusinessResult.IsSuccess == false)
                {
                    // Entrée dans le bloc else if = soit suite à l'abandon d'une tâche spécifique, soit suite à une erreur générale non traitée par le serveur 
                    // Affichage d'un message dans le sous-titre du rapport
                    reportResult.Subtitle = ApplicationResources.Instance.GetString("Sync.Synchro.SynchronizationInterrupted");

                    // Et affichage d'un message d'erreur général
                    foreach (BusinessViolation error in executeBusinessResult.AllErrors())
                    {
                        FlowDocumentHelper.AddImageAndTextToParagraph(paragraph, "IconeAnnuler", error.Message);
                    }
                }
                else
                {
                    reportResult.Subtitle = ApplicationResources.Instance.GetString("Sync.Synchro.SynchronizationRealized");
                }
            }

            reportResult.Description.Blocks.Add(paragraph);
            return reportResult;
        }

        /// <summary>
        /// Méthode permettant d'afficher le rapport associé à la liste des identifiants passée en paramètre
        /// </summary>
        /// <param name="selectedIds">Liste des identifiants à afficher dans le rapport</param>
        /// <param name="uniqueFieldsParameters">Paramètres supplémentaires du rapport</param>
        /// <param name="documentCode">Code du rapport à exécuter</param>
        /// <param name="conceptKind">Concept de définition du rapport</param>
        /// <returns>Résultat métier de fonction</returns>
        public static BusinessResult ShowReport(List<Guid> selectedIds, UniqueFieldsParameters uniqueFieldsParameters, DocumentCodes documentCode, ReportConceptKinds conceptKind)
        {
            // Same report without filtering on task log identifiers.
            return ShowReport(selectedIds, uniqueFieldsParameters, documentCode, conceptKind, null);
        }

        /// <summary>
        /// Méthode permettant d'afficher le rapport associé à la liste des identifiants passée en paramètre
        /// </summary>
        /// <param name="selectedIds">Liste des identifiants à afficher dans le rapport</param>
        /// <param name="uniqueFieldsParameters">Paramètres supplémentaires du rapport</param>
        /// <param name="documentCode">Code du rapport à exécuter</param>
        /// <param name="conceptKind">Concept de définition du rapport</param>
        /// <param name="taskPVLogIds"> Liste de TaskPVLogIds à afficher dans le rapport </param>
        /// <returns>Résultat métier de fonction</returns>
        public static BusinessResult ShowReport(List<Guid> selectedIds, UniqueFieldsParameters uniqueFieldsParameters, DocumentCodes documentCode, ReportConceptKinds conceptKind, List<Guid> taskPVLogIds)
        {
            ParameterHelper.CheckNullParameter(selectedIds, "selectedIds");
            ParameterHelper.CheckNullParameter(uniqueFieldsParameters, "uniqueFieldsParameters");

            BusinessResult businessResult = null;
            BusinessResult reportBusinessResult = new BusinessResult();

            PrintingTaskPVParameters printingTaskPVParameters = null;

            // Récupération de la tâche pour exécution du rapport
            Guid taskId;
            LookupHelper helper = new LookupHelper();
            // The document code is turned into the identifier of the task that renders the report;
            // a lookup violation stops before any rendering.
            taskId = helper.InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).CodeToKey(EnumHelperPV.StringValueOf(documentCode), out businessResult);
            reportBusinessResult.Merge(businessResult);
            if (!reportBusinessResult.HasViolations())
            {
                try
                {
                    printingTaskPVParameters = new PrintingTaskPVParameters();

                    printingTaskPVParameters.TaskPVId = taskId;
                    printingTaskPVParameters.DocumentName = helper.InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(taskId).Name;
                    printingTaskPVParameters.PrintingKind = PrintingKinds.Display;
                    printingTaskPVParameters.DocumentKind = DocumentKinds.Report;
                    printingTaskPVParameters.DocumentParameters = new DocumentParametersBase();
                    printingTaskPVParameters.DocumentParameters.DataContext = null;
                    printingTaskPVParameters.DocumentParameters.DocumentIds = new List<Guid>() { taskId };
                    printingTaskPVParameters.DocumentParameters.UniqueFieldsParameters = uniqueFieldsParameters;
                    printingTaskPVParameters.DocumentParameters.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
                    // The selected identifiers are always registered under
                    // TaskPVWithManyTaskPVLog, whatever conceptKind is passed; conceptKind only
                    // goes inside the parameters.
                    printingTaskPVParameters.DocumentParameters.SelectedConceptDictionary.Add(
                        ReportConceptKinds.TaskPVWithManyTaskPVLog,
                        new SelectedConceptParameters() { ReportConceptKind = conceptKind, SelectedIds = selectedIds, SortedColumns = null }
                        );

                    // Log identifiers are set only when given, so a null or empty list leaves the
                    // report unfiltered.
                    if(!taskPVLogIds.IsNullOrEmpty())
                    {
                        printingTaskPVParameters.DocumentParameters.TaskPVLogIds = taskPVLogIds;
                    }
                    // The result of the execution replaces the lookup result, so only the
                    // rendering's violations are returned.
                    reportBusinessResult = TaskPVLauncherManager.ExecuteTaskPV(printingTaskPVParameters.TaskPVId, printingTaskPVParameters);
                }
                catch (Exception ex)
                {
                    // A missing default printer is turned into a warning and an empty result; any
                    // other error, including other render errors, is rethrown.
                    if (ex.GetType() == typeof(ReportingRenderException) && ex.Message.Contains(@"default printer must be selected on the system"))
                    {
                        DialogBoxService.Warning(ApplicationResources.Instance.GetString("Common.Message.DefaultPrinterSelected"));
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            return reportBusinessResult;
        }

        /// <summary>
        /// Enregistre les commandes spécifiques liées à la synchronisation
        /// </summary>
        public static void RegisterCommands()
        {
            // All three commands share one handler, which tells them apart through e.Command.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ToolBarAction.DisplayLastReferentialUpdateReportCommand, DisplayLastReportCommandExecuted));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ToolBarAction.DisplayLastReferentialPublicationReportCommand, DisplayLastReportCommandExecuted));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ToolBarAction.DisplayLastMobilityReportCommand, DisplayLastReportCommandExecuted));

        }
        /// <summary>
        /// Méthode permettant d'afficher les derniers rapports issus de la mobilité ou d'une synchronisation
        /// </summary>
        private static void DisplayLastReportCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            BusinessResult<Guid> businessResult;
            Guid synchronizationId;
            // The mode is read once so the restore in finally matches the configuration loaded
            // before.
            OrganismMobilityMode mode = OrganismMobilityModeManager.CurrentMode;

            if (e.Command == ToolBarAction.DisplayLastReferentialUpdateReportCommand)
            {
                DisplayLastReport(TaskPVRule.ReferentialSyncId, null);
            }

            if (e.Command == ToolBarAction.DisplayLastReferentialPublicationReportCommand)
            {
                DisplayLastReport(TaskPVRule.PostSyncId, null);
            }
            if (e.Command == ToolBarAction.DisplayLastMobilityReportCommand)
            {
                //en mode mobilité resynchro on recupere la config distante;
                if (mode == OrganismMobilityMode.InResynchronization)
                {
                    // In resynchronisation the local configuration is loaded before querying the
                    // services and is restored in finally, even on early return or exception.
                    DynamicDeploymentManager.LoadLocalConfig();
                }
                try
                {
                    businessResult = ServiceProviderHelper<ITaskPVManagerService>.Instance.GetDomainTaskId(TaskPVKind.FileSynchro);
                    synchronizationId = businessResult.Value;

                    BusinessResult<List<Guid>> taskPVLogResult = ServiceProviderHelper<ITaskPVManagerService>.Instance.LoadTaskPVLogIds(synchronizationId);
                    // Violations of both calls are combined so one dialog shows them; the report
                    // is not shown if either failed.
                    businessResult.Merge(taskPVLogResult);
                    if (businessResult.HasViolations())
                    {
                        UIBusinessResultHelper.ShowViolations(businessResult, false);
                        return;
                    }
                    DisplayLastReport(synchronizationId, taskPVLogResult.Value);
                }
                finally
                {
                    //on retablie la configuration du poste apres recuperation du rapport
                    if (mode == OrganismMobilityMode.InResynchronization)
                    {
                        DynamicDeploymentManager.LoadDefaultConfig();
                    }
                }
            }
        }

        /// <summary>
        /// Affiche le rapport issu d'une synchronisation 
        /// </summary>
        /// <param name="synchronizationId"> la tache ciblee </param>
        /// <param name="taskPVLogIdsToDisplay"> Liste de TaskPVLogIds à afficher dans le rapport </param>
        private static void DisplayLastReport(Guid synchronizationId, List<Guid> taskPVLogIdsToDisplay)
        {
            // The user's full name is formatted with the invariant culture as "FirstName LastName"
            // and passed to the report header parameters.
            UIBusinessResultHelper.ShowViolations(ShowReport(new List<Guid>() { synchronizationId }, new UniqueFieldsParameters() { UserFullName = string.Format(CultureInfo.InvariantCulture, "{0} {1}", PVContextManager.AuthenticatedUser.FirstName, PVContextManager.AuthenticatedUser.LastName) }, DocumentCodes.SynchronizationReport, ReportConceptKinds.TaskPVWithManyTaskPVLog, taskPVLogIdsToDisplay), false);
        }

        #endregion Méthodes de gestion du rapport
    }
}
