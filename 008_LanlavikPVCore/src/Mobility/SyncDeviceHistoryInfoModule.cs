/*
 * Lists the signed-in user's mobile synchronisation histories and hangs a set of ribbon-style
 * commands on them. The histories are loaded at construction and reloaded by most commands that
 * change them, sorted newest first. Each command is declared as a static ViewCommandProperty that
 * pairs an Execute handler with an optional CanExecute handler, and these act on
 * e.EntityView.CurrentItems.CurrentItem. Downloads let the user pick a folder and stream the
 * server file to disk. JSON payloads are first written raw to a TEMP-prefixed file, then rewritten
 * indented, and the raw file is deleted. The in/out JSON builders are shared by the single-file
 * download, the zipped context download and the comparison command, while the deletion commands
 * call the history service in session or global mode.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Report;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Sync.Comparer;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.ServiceModel.Streaming;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Data;
using System.Text;
using System.Windows;
using Lanlavik.IO;
using Lanlavik.PV.Core.Sync;
using Lanlavik.IO.Ionic.Zip;
using System.Net.Http;
using Lanlavik.Progiciel.Windows.Controls;
using DialogResult = System.Windows.Forms.DialogResult;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Module d'information sur la synchronisation Mobile
    /// </summary>
    public class SyncDeviceHistoryInfoModule : PVModule<SyncDeviceHistory, SyncDeviceHistoryView>
    {
        #region Properties

        #region ShowReportCommand

        /// <summary>
        /// Montrer le document
        /// </summary>
        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentPosition")]
        public ViewCommand ShowReportCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.ShowReportCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="ShowReportCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> ShowReportCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("ShowReportCommand", ShowReportCommandProperty_Execute, ShowReportCommandProperty_CanExecute, Windows.Input.CanExecuteTrigger.SourcePropertyChanged);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="ShowReportCommand"/>
        /// </summary>
        static void ShowReportCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Starts disabled. The command is enabled only when a current item exists, its
            // TaskPVLogId is neither null nor empty, and the service reports that the business log
            // for that id has content.
            e.CanExecute = false;
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(e.EntityView.CurrentItems.CurrentItem.TaskPVLogId))
            {
                // This is a service round trip made every time the command state is re-evaluated,
                // which happens whenever CurrentItems.IsEmpty or CurrentPosition changes. The
                // result's Value is read directly, without a success check.
                bool isEmpty = ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.IsTaskPVBusinessLogEmpty(e.EntityView.CurrentItems.CurrentItem.TaskPVLogId.Value).Value;
                if (!isEmpty)
                {
                    e.CanExecute = true;
                }
            }
        }

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="ShowReportCommand"/>
        /// </summary>
        static void ShowReportCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Re-checks the log id at execution time. When it is null or empty, the command does
            // nothing and shows no message.
            if (!GuidHelper.IsNullOrEmpty(e.EntityView.CurrentItems.CurrentItem.TaskPVLogId))
            {
                // Only these two sync kinds open the business-log dialog. Every other kind goes
                // through the edition-history report instead.
                if (e.EntityView.CurrentItems.CurrentItem.DeviceSyncKind == DeviceSyncKind.SmartMobility || e.EntityView.CurrentItems.CurrentItem.DeviceSyncKind == DeviceSyncKind.SmartSynchro)
                {
                    // Impression des messages métiers
                    // Appel au service de chargement du Documment
                    BusinessResult<BusinessLog> result = ServiceProviderHelper<Lanlavik.PV.Common.Report.IBusinessLogService>.Instance.LoadBusinessLog(LogKinds.TaskLog, e.EntityView.CurrentItems.CurrentItem.TaskPVLogId.Value);

                    // A failed load shows its violations and stops before any dialog opens.
                    if (!result.IsSuccess)
                    {
                        UIBusinessResultHelper.ShowViolations(result, false);
                        return;
                    }

                    // A successful call can still return no log. That case gets its own "does not
                    // exist" message instead of an empty dialog.
                    if (result.Value == null)
                    {
                        DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.NotExistBusinessLog"), MessageBoxButton.OK);
                        return;
                    }

                    // The second argument is false here and true in the technical report, so the
                    // same form is reused for both views.
                    DeviceBusinessReportInfoForm messageListReportForm = new DeviceBusinessReportInfoForm(result.Value, false);
                    messageListReportForm.ShowDialog();
                }
                else
                {
                    // Prints the edition-history report for this single log id. The user name is
                    // FirstName, a space, then LastName, formatted with the invariant culture. Any
                    // violations from the report call are shown afterwards.
                    UIBusinessResultHelper.ShowViolations(Lanlavik.PV.Core.Sync.SyncUIHelper.ShowReport(new List<Guid> { e.EntityView.CurrentItems.CurrentItem.TaskPVLogId.Value }, new UniqueFieldsParameters() { UserFullName = string.Format(CultureInfo.InvariantCulture, "{0} {1}", PVContextManager.AuthenticatedUser.FirstName, PVContextManager.AuthenticatedUser.LastName), SetSystemDateTime = (short)SetSystemDateTimeKind.Yes }, DocumentCodes.EditionHistory, ReportConceptKinds.EditionHistoryOneSdh), false);
                }
            }
        }
        #endregion

        #region ShowTechnicalReportCommand

        /// <summary>
        /// Montrer le rapport technique
        /// </summary>
        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentPosition")]
        public ViewCommand ShowTechnicalReportCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.ShowTechnicalReportCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="ShowTechnicalReportCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> ShowTechnicalReportCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("ShowTechnicalReportCommand", ShowTechnicalReportCommandProperty_Execute, ShowTechnicalReportCommandProperty_CanExecute, Windows.Input.CanExecuteTrigger.SourcePropertyChanged);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="ShowTechnicalReportCommand"/>
        /// </summary>
        static void ShowTechnicalReportCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Stays null unless at least one technical log line is found. The null check further
            // down turns that into a "no technical log" message.
            BusinessLog businessLog = null;
            // Appel au service de chargement du log technique
            if (!GuidHelper.IsNullOrEmpty(e.EntityView.CurrentItems.CurrentItem.TaskPVLogId))
            {
                // Only the returned collection is inspected, not IsSuccess. A failed call with a
                // null Value therefore ends in the same message as an empty log.
                BusinessResult<TaskPVTechnicalLoggingCollection> technicalLogs = ServiceProviderHelper<ITaskPVManagerService>.Instance.LoadTaskPVTechnicalLogs(e.EntityView.CurrentItems.CurrentItem.TaskPVLogId.Value);
                // Null or an empty collection both skip building the log, so the user sees the
                // not-exist message rather than an empty report.
                if (technicalLogs.Value != null && technicalLogs.Value.Any())
                {
                    businessLog = new BusinessLog();
                    businessLog.TaskPVLogId = e.EntityView.CurrentItems.CurrentItem.TaskPVLogId.Value;

                    // SmartMobility maps to OutputDownload and SmartSynchro to InputUpload. Any
                    // other sync kind leaves TaskPVKind at its default value.
                    if (e.EntityView.CurrentItems.CurrentItem.DeviceSyncKind == DeviceSyncKind.SmartMobility)
                    {
                        businessLog.TaskPVKind = TaskPVKind.OutputDownload;
                    }
                    else if (e.EntityView.CurrentItems.CurrentItem.DeviceSyncKind == DeviceSyncKind.SmartSynchro)
                    {
                        businessLog.TaskPVKind = TaskPVKind.InputUpload;
                    }

                    // Lines are built flat, one per technical log entry, with indentation handling
                    // turned off.
                    businessLog.ManageIndent = false;
                    businessLog.Lines = new List<BusinessLine>();
                    foreach (TaskPVTechnicalLogging technicalLog in technicalLogs.Value)
                    {
                        BusinessLine businessLine = new BusinessLine();
                        // Uses the current culture, so DateEnd and Volume render in the user's
                        // locale. This is the same template that GetTechnicalLogCommand writes to
                        // its .log file.
                        businessLine.Text = string.Format(System.Globalization.CultureInfo.CurrentCulture, "LogState : {0}, LogKind : {1}, Date : {2}, Volume : {3}, Error : {4}"
                        , technicalLog.TechnicalLogState
                        , technicalLog.TechnicalLogKind
                        , technicalLog.DateEnd
                        , technicalLog.Volume
                        , technicalLog.TechnicalError);

                        businessLog.Lines.Add(businessLine);
                    }
                }
            }

            // Reached for an empty TaskPVLogId as well as for a missing or empty technical log
            // collection.
            if (businessLog == null)
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.NotExistTechnicalLog"), MessageBoxButton.OK);
                return;
            }

            // True marks the form as showing the technical report; the business-report path passes
            // false.
            DeviceBusinessReportInfoForm messageListReportForm = new DeviceBusinessReportInfoForm(businessLog, true);
            messageListReportForm.ShowDialog();
        }

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="ShowTechnicalReportCommand"/>
        /// </summary>
        static void ShowTechnicalReportCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Unlike ShowReportCommand, this check makes no service call. A non-empty TaskPVLogId
            // is enough to enable the command, and emptiness is only discovered when it executes.
            e.CanExecute = false;
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(e.EntityView.CurrentItems.CurrentItem.TaskPVLogId))
            {
                e.CanExecute = true;
            }
        }
        #endregion

        #region GetJSONFileInCommand
        /// <summary>
        /// Retourner le JSON d'entrée
        /// </summary>
        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentPosition")]
        public ViewCommand GetJSONFileInCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.GetJSONFileInCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="GetJSONFileInCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> GetJSONFileInCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("GetJSONFileInCommand", GetJSONFileInCommandProperty_Execute, GetJSONFileInCommandProperty_CanExecute, Windows.Input.CanExecuteTrigger.SourcePropertyChanged);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="GetJSONFileInCommand"/>
        /// </summary>
        static void GetJSONFileInCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // The folder browser only chooses the target directory. The using block disposes it
            // after the download and the result message.
            using (FolderBrowserDialog saveFileDialog = new FolderBrowserDialog())
            {
                saveFileDialog.Description = ApplicationResources.Instance.GetString("Core.Mobility.DeviceSyncInfoForm.FolderBrowserDescription");
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    string filePath = string.Empty;
                    try
                    {
                        // The hourglass is cleared in the finally block, so an exception from the
                        // download does not leave the wait cursor on screen.
                        Hourglass.StartWait();
                        // With the "Synchro_" prefix, the file is named "Synchro_" plus SyncDate
                        // as yyyyMMdd_HHmmss plus "_IN.json". An empty string comes back when
                        // there is no in-file or the server reports violations.
                        filePath = CreateJsonInFile(e.EntityView.CurrentItems.CurrentItem, saveFileDialog.SelectedPath, "Synchro_");
                    }
                    finally
                    {
                        Hourglass.StopWait();
                    }

                    // Success needs both a non-empty path and the file actually on disk. Any other
                    // outcome shows the generic download error.
                    if (!string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath))
                    {
                        DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.DownloadedFile", filePath), MessageBoxButton.OK);
                    }
                    else
                    {
                        DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.DownloadedFileError"), MessageBoxButton.OK);
                    }
                }
            }
        }

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="GetJSONFileInCommand"/>
        /// </summary>
        static void GetJSONFileInCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // SyncDate is required because CreateJsonInFile formats SyncDate.Value into the file
            // name. HasJSONFileIn must also be true.
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.SyncDate.HasValue == true && e.EntityView.CurrentItems.CurrentItem.HasJSONFileIn.Value == true)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }


        #endregion

        #region GetOriginFileInCommand
        /// <summary>
        /// Retourner le Fichier in original
        /// </summary>
        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentPosition")]
        public ViewCommand GetOriginFileInCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.GetOriginFileInCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="GetOriginFileInCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> GetOriginFileInCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("GetOriginFileInCommand", GetOriginFileInCommandProperty_Execute, GetOriginFileInCommandProperty_CanExecute, Windows.Input.CanExecuteTrigger.SourcePropertyChanged);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="GetOriginFileInCommand"/>
        /// </summary>
        static void GetOriginFileInCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Requests the DeviceTick direction with the OriginJSON kind. In GetSyncFile this
            // produces the "ORIGININ" suffix and keeps the ".txt" extension, because OriginJSON is
            // neither JSON nor XML.
            e.EntityView.GetSyncFile(SyncMobilityDirection.DeviceTick, SyncFileKind.OriginJSON);
        }

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="GetOriginFileInCommand"/>
        /// </summary>
        static void GetOriginFileInCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Enabled only when the current item reports an original in-file. Neither SyncDate nor
            // the id is checked here.
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.HasOriginFileIn.Value == true)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }
        #endregion

        #region GetJSONZipFilesCommand
        /// <summary>
        /// Télécharger les fichiers JSON (IN-OUT)
        /// </summary>
        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentPosition")]
        public ViewCommand GetJSONZipFilesCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.GetJSONZipFilesCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="GetJSONZipFilesCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> GetJSONZipFilesCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("GetJSONZipFilesCommand", GetJSONZipFilesCommandProperty_Execute, GetJSONZipFilesCommandProperty_CanExecute, Windows.Input.CanExecuteTrigger.SourcePropertyChanged);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="GetJSONZipFilesCommand"/>
        /// </summary>
        static void GetJSONZipFilesCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Sélection d'un répertoire par l'utilisateur pour télécharger les fichiers json in et out zippés
            using (FolderBrowserDialog saveFileDialog = new FolderBrowserDialog())
            {
                saveFileDialog.Description = ApplicationResources.Instance.GetString("Core.Mobility.DeviceSyncInfoForm.FolderBrowserDescription");
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Safe to read .Value because the CanExecute handler requires ContextId to
                    // have a value.
                    Guid contextId = e.EntityView.CurrentItems.CurrentItem.ContextId.Value;
                    // Collects the paths of the in/out files written for this context. They are
                    // zipped and then removed by CreateJsonZipFile.
                    List<string> tempJsonFiles = new List<string>();
                    string zippedFileName = string.Empty;

                    try
                    {
                        // Récupération des jsons in/out liés au même contexte
                        Hourglass.StartWait();
                        // Walks every loaded history, including the current one, that shares this
                        // ContextId. Each history can add up to two files: one in-file and one
                        // out-file.
                        foreach (SyncDeviceHistoryView hisotryView in e.EntityView.CurrentItems.Where(item => item.ContextId.HasValue && item.ContextId.Equals(contextId)))
                        {
                            // No prefix is passed, so names start directly with SyncDate. The
                            // files are written into the chosen folder itself, which is also where
                            // the zip is created.
                            string jsonInFilePath = CreateJsonInFile(hisotryView, saveFileDialog.SelectedPath);
                            if (!string.IsNullOrEmpty(jsonInFilePath))
                            {
                                tempJsonFiles.Add(jsonInFilePath);
                            }

                            // The variable is reused for the out-file path. An empty result means
                            // that history has no out-file or no partitions, and it is simply
                            // skipped.
                            jsonInFilePath = CreateJsonOutFile(hisotryView, saveFileDialog.SelectedPath);
                            if (!string.IsNullOrEmpty(jsonInFilePath))
                            {
                                tempJsonFiles.Add(jsonInFilePath);
                            }
                        }

                        // Runs even when no file was produced. In that case the zip is saved with
                        // no entries, and its path is returned if the save succeeds.
                        zippedFileName = CreateJsonZipFile(contextId, tempJsonFiles, saveFileDialog.SelectedPath);
                    }
                    finally
                    {
                        Hourglass.StopWait();
                    }

                    // The existence check is what tells success apart from failure here, because
                    // CreateJsonZipFile returns an empty string on any exception.
                    if (!string.IsNullOrEmpty(zippedFileName) && System.IO.File.Exists(zippedFileName))
                    {
                        DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.DownloadedFile", zippedFileName), MessageBoxButton.OK);
                    }
                    else
                    {
                        DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.DownloadedFileError"), MessageBoxButton.OK);
                    }
                }
            }
        }

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="GetJSONZipFilesCommand"/>
        /// </summary>
        static void GetJSONZipFilesCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Only ContextId is required here. The individual in/out builders then decide for each
            // history whether a file exists.
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.ContextId.HasValue == true)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Créer le fichier json in à télécharger
        /// </summary>
        /// <param name="view"></param>
        /// <param name="path"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        private static string CreateJsonInFile(SyncDeviceHistoryView view, string path, string prefix = "")
        {
            // Empty string is the failure value for every early exit. Callers treat it as "no
            // file".
            string filePath = string.Empty;
            // A history without an in-file returns immediately, before any service call.
            if (!view.HasJSONFileIn.Value)
            {
                return filePath;
            }

            // For prefix "Synchro_", the name is "Synchro_" followed by SyncDate in
            // yyyyMMdd_HHmmss form and "_IN.json". With an empty prefix, the name starts with the
            // date.
            string tempFileName = string.Format(CultureInfo.InvariantCulture, "{0}{1}_IN.json", prefix, view.SyncDate.Value.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture));
            string completeFileName = System.IO.Path.Combine(path, tempFileName);
            // The raw copy sits in the same folder under a "TEMP" prefix, so the raw and pretty
            // files never share a name.
            string tempNoPrettyFileName = System.IO.Path.Combine(path, "TEMP" + tempFileName);

            // Télécharge le flux de données in
            SyncStreamResponse responseIn = ServiceProviderHelper<ISyncDeviceHistoryStreamingService>.Instance.GetSyncFile(new SyncStreamParameters() { SyncId = view.Id, Direction = SyncMobilityDirection.DeviceResponse, FileKind = SyncFileKind.JSON });

            // The stream is copied in 4096-byte chunks, so memory use stays bounded however large
            // the payload is.
            byte[] buffer = new byte[4096];
            // The violation flag is captured before the response is released, because the decision
            // to return is made only after disposal.
            bool hasViolations = responseIn.Br.HasViolations();
            if (!hasViolations)
            {
                // Ecriture du fichier brut pour ne pas utiliser trop de mémoire
                using (FileStream rawFile = new FileStream(tempNoPrettyFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    int bytesRead;
                    while ((bytesRead = responseIn.Stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        rawFile.Write(buffer, 0, bytesRead);
                    }
                }
            }
            // Libère les resources pour ne pas avoir une erreur en fin de fonction Pretify
            responseIn.Stream.Close();
            // The stream and the response are released before prettifying begins, which the
            // existing comment ties to avoiding an error at the end of Prettify.
            responseIn.Stream.Dispose();
            responseIn.Dispose();

            // On violations, no raw file was written, and the method returns empty without
            // attempting to prettify.
            if (hasViolations)
            {
                return filePath;
            }

            // Ecriture d'un fichier .json formatté (avec indentation)
            WritePrettyJsonOutToDisk(tempNoPrettyFileName, completeFileName);

            // Suppression du fichier brut pour ne pas encombrer le pc du client
            File.Delete(tempNoPrettyFileName);
            // Only a pretty file that really exists is reported back. Otherwise the caller
            // receives an empty string.
            if (System.IO.File.Exists(completeFileName))
            {
                filePath = completeFileName;
            }

            return filePath;
        }

        /// <summary>
        /// Créer le fichier json out à télécharger
        /// </summary>
        /// <param name="view"></param>
        /// <param name="path"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        private static string CreateJsonOutFile(SyncDeviceHistoryView view, string path, string prefix = "")
        {
            string filePath = string.Empty;
            // A history without an out-file returns empty before any service call.
            if (!view.HasJSONFileOut.Value)
            {
                return filePath;
            }

            // An empty id would make the partition lookup meaningless, so it is rejected first.
            if (GuidHelper.IsNullOrEmpty(view.Id))
            {
                return filePath;
            }

            // The dictionary maps each concept name to the list of package numbers that hold its
            // out data. WriteRawJsonOutToStream fetches those packages one at a time.
            BusinessResult<System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<int>>> jsonOutPartition = ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.GetJsonOutPartionning(view.Id);
            // Reports any violations through the view before the success test below.
            view.CheckBusinessResult(jsonOutPartition);
            // A failed call or an empty partition map yields no file.
            if (!jsonOutPartition.IsSuccess || !jsonOutPartition.Value.Any())
            {
                return filePath;
            }

            using (FolderBrowserDialog saveFileDialog = new FolderBrowserDialog())
            {
                // With prefix "Synchro_", this gives "Synchro_" plus SyncDate as yyyyMMdd_HHmmss
                // plus "_OUT.json", mirroring the in-file naming.
                string tempFileName = string.Format(CultureInfo.InvariantCulture, "{0}{1}_{2}{3}", prefix, view.SyncDate.Value.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture), "OUT", ".json");
                string completeFileName = System.IO.Path.Combine(path, tempFileName);
                string tempNoPrettyFileName = System.IO.Path.Combine(path, "TEMP" + tempFileName);

                // The raw file must be fully written and closed before the next call opens it for
                // reading, so the order of these two calls matters.
                WriteRawJsonOutToDisk(view.Id, jsonOutPartition.Value, tempNoPrettyFileName);
                WritePrettyJsonOutToDisk(tempNoPrettyFileName, completeFileName);

                // Suppression du fichier brut pour ne pas encombrer le pc du client
                System.IO.File.Delete(tempNoPrettyFileName);

                // The path is returned without checking that the file exists. The callers perform
                // that File.Exists check themselves.
                filePath = completeFileName;
            }

            return filePath;
        }

        /// <summary>
        /// Création le fichier zip contenant les json à télécharger
        /// </summary>
        /// <param name="contextId"></param>
        /// <param name="filePaths"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private static string CreateJsonZipFile(Guid contextId, List<string> filePaths, string path)
        {
            string zippedFileName = string.Empty;

            // The name is "Synchro_" plus the current time as yyyyMMdd_HHmmss, an underscore, the
            // context Guid in its default hyphenated form, and ".zip".
            string tempZippedFileName = string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}{3}", "Synchro", DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture), contextId, ".zip");
            string completeZipFileName = System.IO.Path.Combine(path, tempZippedFileName);

            // This Where is deferred. It is evaluated once while adding entries and again in the
            // finally block, so each pass sees the files as they are at that moment.
            IEnumerable<string> tempFilesToZip = filePaths.Where(item => File.Exists(item));
            try
            {
                // File format
                using (Lanlavik.IO.Ionic.Zip.ZipFile zip = new Lanlavik.IO.Ionic.Zip.ZipFile(completeZipFileName))
                {
                    // Ecriture au format Zip64
                    zip.UseZip64WhenSaving = Zip64Option.Always;

                    foreach (string jsonFile in tempFilesToZip)
                    {
                        // An empty directory path places each JSON file at the root of the archive
                        // under its own file name.
                        zip.AddFile(jsonFile, string.Empty);
                    }

                    // File format
                    zip.Save();

                    // Suppression des fichiers temporaires
                    foreach (string tempFile in filePaths)
                    {
                        // Deletes every collected path, including any that did not exist.
                        // File.Delete does not throw for a missing file.
                        File.Delete(tempFile);
                    }

                    // Set only after Save returns, so any exception before this point leaves the
                    // result empty.
                    zippedFileName = completeZipFileName;
                }
            }
            catch
            {
                // The catch swallows the exception and removes any partial zip. The caller then
                // sees an empty string and shows the download error.
                if (File.Exists(completeZipFileName))
                {
                    File.Delete(completeZipFileName);
                }
            }
            finally
            {
                // Suppression des fichiers temporaires
                foreach (string tempFile in tempFilesToZip)
                {
                    // Because the Where is re-evaluated here, files already deleted on the success
                    // path are filtered out. After a failure, the remaining temporary JSON files
                    // are removed.
                    File.Delete(tempFile);
                }
            }

            // Either the full zip path or an empty string; the caller checks the path on disk.
            return zippedFileName;
        }
        #endregion

        #region GetXMLFileInCommand
        /// <summary>
        /// retourner le fichier d'entrée XML
        /// </summary>
        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentPosition")]
        public ViewCommand GetXMLFileInCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.GetXMLFileInCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="GetXMLFileInCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> GetXMLFileInCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("GetXMLFileInCommand", GetXMLFileInCommandProperty_Execute, GetXMLFileInCommandProperty_CanExecute, Windows.Input.CanExecuteTrigger.SourcePropertyChanged);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="GetXMLFileInCommand"/>
        /// </summary>
        static void GetXMLFileInCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // DeviceResponse with XML produces a "Synchro_<SyncDate>_IN.xml" file through
            // GetSyncFile.
            e.EntityView.GetSyncFile(SyncMobilityDirection.DeviceResponse, SyncFileKind.XML);
        }

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="GetXMLFileInCommand"/>
        /// </summary>
        static void GetXMLFileInCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Enabled only when the current item reports an XML in-file.
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.HasXMLFileIn.Value == true)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }
        #endregion

        #region GetJSONFileOutCommand
        /// <summary>
        /// retounduer le fichier Sortie JSON
        /// </summary>
        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentPosition")]
        public ViewCommand GetJSONFileOutCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.GetJSONFileOutCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="GetJSONFileOutCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> GetJSONFileOutCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("GetJSONFileOutCommand", GetJSONFileOutCommandProperty_Execute, GetJSONFileOutCommandProperty_CanExecute, Windows.Input.CanExecuteTrigger.SourcePropertyChanged);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="GetJSONFileOutCommand"/>
        /// </summary>
        static void GetJSONFileOutCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Returns before the folder dialog when the current item has no id, so the user is
            // never asked for a folder.
            if (GuidHelper.IsNullOrEmpty(e.EntityView.CurrentItems.CurrentItem.Id))
            {
                return;
            }

            using (FolderBrowserDialog saveFileDialog = new FolderBrowserDialog())
            {
                saveFileDialog.Description = ApplicationResources.Instance.GetString("Core.Mobility.DeviceSyncInfoForm.FolderBrowserDescription");
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    string filePath = string.Empty;
                    try
                    {
                        Hourglass.StartWait();
                        // Same "Synchro_" prefix as the in-file download, giving
                        // "Synchro_<SyncDate>_OUT.json".
                        filePath = CreateJsonOutFile(e.EntityView.CurrentItems.CurrentItem, saveFileDialog.SelectedPath, "Synchro_");
                    }
                    finally
                    {
                        Hourglass.StopWait();
                    }

                    // CreateJsonOutFile does not confirm the file exists, so this check is the
                    // real success test.
                    if (!string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath))
                    {
                        DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.DownloadedFile", filePath), MessageBoxButton.OK);
                    }
                    else
                    {
                        DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.DownloadedFileError"), MessageBoxButton.OK);
                    }
                }
            }

        }

        /// <summary>
        /// Création du json de out par partie
        /// </summary>
        /// <param name="sdhId"></param>
        /// <param name="partitions"></param>
        /// <param name="rawFileFullPath"></param>
        private static void WriteRawJsonOutToDisk(Guid sdhId, Dictionary<string, List<int>> partitions, string rawFileFullPath)
        {
            // Ecriture du fichier brut pour ne pas utiliser trop de mémoire
            using (FileStream rawFile = new FileStream(rawFileFullPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                // The FileStream outlives the writer created inside the stream method, because
                // that writer leaves the stream open. The file is closed here when the using block
                // ends.
                WriteRawJsonOutToStream(sdhId, partitions, rawFile);
            }
        }

        /// <summary>
        /// Création du json de out 
        /// </summary>        
        private static void WriteRawJsonOutToStream(Guid sdhId, Dictionary<string, List<int>> partitions, Stream stream)
        {
            // Ecriture du fichier brut pour ne pas utiliser trop de mémoire
            using (StreamWriter rawJsonOut = new StreamWriter(stream, System.Text.Encoding.UTF8, 512, true))
            {
                // Produces a single JSON object with one property per concept name. Each
                // property's value is an array built by concatenating the contents of that
                // concept's partitions.
                rawJsonOut.Write("{");
                // Counts the concepts already written, so that a comma is placed before every
                // concept except the first.
                int nbConceptName = 0;
                string partitionContent = null;

                foreach (string conceptName in partitions.Keys)
                {
                    if (nbConceptName > 0)
                    {
                        rawJsonOut.Write(",");
                    }

                    // The concept name is written between quotes exactly as it comes from the
                    // dictionary key.
                    rawJsonOut.Write("\"{0}\"", conceptName);
                    rawJsonOut.Write(":[");

                    // Despite its name, this flag turns true once a partition has been written. It
                    // then puts a comma before every following non-empty partition of the same
                    // concept.
                    bool isEmptyRow = false;
                    foreach (int partition in partitions[conceptName])
                    {
                        // Each package is requested separately by history id, package number and
                        // concept name, so only one partition is held in memory at a time.
                        GetJsonOutParameters parameters = new GetJsonOutParameters() { SdhId = sdhId, PackageNumber = partition, ConceptName = conceptName };
                        using (StreamResponse response = ServiceProviderHelper<ISyncDeviceHistoryStreamingService>.Instance.GetJsonOut(parameters))
                        {
                            // A failed package response is skipped silently. Its concept still
                            // gets its array, just without that package's content.
                            if (response.Br.IsSuccess)
                            {
                                // The package arrives gzip-compressed. It is read fully into
                                // bytes, decompressed, and decoded as UTF-8.
                                byte[] compressedPartition = StreamConverter.ConvertToBytes(response.Stream);
                                partitionContent = Encoding.UTF8.GetString(GZipHelper.Decompress(compressedPartition));

                                // Suppression des brackets
                                partitionContent = partitionContent.Substring(2, partitionContent.Length - 3);

                                // Empty packages add nothing, not even a comma, so runs of empty
                                // partitions do not leave ",," in the array.
                                if (!string.IsNullOrEmpty(partitionContent))
                                {
                                    if (isEmptyRow)
                                    {
                                        rawJsonOut.Write(",");
                                    }

                                    rawJsonOut.Write(partitionContent);
                                    isEmptyRow = true;
                                }
                            }
                        }
                    }

                    // Closes this concept's array. For concepts A and B with two packages each,
                    // the output is {"A":[a1,a2],"B":[b1,b2]}.
                    rawJsonOut.Write("]");
                    nbConceptName = nbConceptName + 1;
                }

                // Closes the object. The StreamWriter was created with leaveOpen true, so
                // disposing it flushes the output but leaves the caller's stream usable.
                rawJsonOut.Write("}");
            }
        }
        /// <summary>
        /// Écriture du fichier json formatté (avec indentation)
        /// </summary>
        /// <param name="rawFileFullPath"></param>
        /// <param name="prettyFileFullPath"></param>
        private static void WritePrettyJsonOutToDisk(string rawFileFullPath, string prettyFileFullPath)
        {
            // Ecriture du fichier json formatté (avec indentation)
            using (System.IO.FileStream rawFile = new System.IO.FileStream(rawFileFullPath, System.IO.FileMode.Open))
            {
                // The raw file is opened for reading and the pretty file is created or
                // overwritten. Both are closed before the caller deletes the raw file.
                using (System.IO.FileStream prettyFile = new System.IO.FileStream(prettyFileFullPath, System.IO.FileMode.Create))
                {
                    // Streams straight from file to file, so the raw JSON is never loaded into
                    // memory as a single string.
                    WritePrettyJsonOutToStream(rawFile, prettyFile);
                }
            }
        }

        /// <summary>
        /// Écriture du fichier json formatté (avec indentation)
        /// </summary>
        private static void WritePrettyJsonOutToStream(Stream rawJsonOut, Stream prettyJsonOut)
        {
            // Ecriture du fichier json formatté (avec indentation)
            Lanlavik.PV.Common.JSONHelper.Prettify(rawJsonOut, prettyJsonOut);
        }

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="GetJSONFileOutCommand"/>
        /// </summary>
        static void GetJSONFileOutCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Requires SyncDate for the file name and HasJSONFileOut for content, the same pattern
            // as the in-file command.
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.SyncDate.HasValue == true && e.EntityView.CurrentItems.CurrentItem.HasJSONFileOut.Value == true)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }
        #endregion

        #region GetXMLFileOutCommand
        /// <summary>
        /// retourner le Fichier XML de sortie
        /// </summary>
        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentPosition")]
        public ViewCommand GetXMLFileOutCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.GetXMLFileOutCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="GetXMLFileOutCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> GetXMLFileOutCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("GetXMLFileOutCommand", GetXMLFileOutCommandProperty_Execute, GetXMLFileOutCommandProperty_CanExecute, Windows.Input.CanExecuteTrigger.SourcePropertyChanged);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="GetXMLFileOutCommand"/>
        /// </summary>
        static void GetXMLFileOutCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // DeviceRequest with XML produces "Synchro_<SyncDate>_OUT.xml". GetSyncFile then also
            // builds the companion zip archive for that file.
            e.EntityView.GetSyncFile(SyncMobilityDirection.DeviceRequest, SyncFileKind.XML);
        }

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="GetXMLFileOutCommand"/>
        /// </summary>
        static void GetXMLFileOutCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Enabled only when the current item reports an XML out-file.
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.HasXMLFileOut.Value == true)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }
        #endregion

        #region GetTechnicalLogCommand

        /// <summary>
        /// Télécharger le log technique
        /// </summary>
        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentPosition")]
        public ViewCommand GetTechnicalLogCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.GetTechnicalLogCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="GetTechnicalLogCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> GetTechnicalLogCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("GetTechnicalLogCommand", GetTechnicalLogCommandProperty_Execute, ShowReportCommandProperty_CanExecute, Windows.Input.CanExecuteTrigger.SourcePropertyChanged);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="GetTechnicalLogCommand"/>
        /// </summary>
        static void GetTechnicalLogCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Appel au service de chargement du log technique
            BusinessResult<TaskPVTechnicalLoggingCollection> technicalLogs = ServiceProviderHelper<ITaskPVManagerService>.Instance.LoadTaskPVTechnicalLogs(e.EntityView.CurrentItems.CurrentItem.TaskPVLogId.Value);
            // Reads TaskPVLogId.Value without a check. The command shares ShowReportCommand's
            // CanExecute handler, which requires a non-empty id and a non-empty business log.
            if (technicalLogs.Value != null && technicalLogs.Value.Any())
            {
                // The folder is asked for only after logs are known to exist. When there are none,
                // a separate message is shown instead.
                System.Windows.Forms.FolderBrowserDialog saveFileDialog = new System.Windows.Forms.FolderBrowserDialog();
                saveFileDialog.Description = ApplicationResources.Instance.GetString("Core.Mobility.DeviceSyncInfoForm.FolderBrowserDescription");
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // The parts are neither padded nor separated within the date and time groups.
                    // For example, day 5 and month 3 become "53", and hour 10, minute 7, second 9
                    // become "1079".
                    string completeFileName = Path.Combine(saveFileDialog.SelectedPath, "TechnicalLog_" + DateTime.Now.Day.ToString(CultureInfo.InvariantCulture) + DateTime.Now.Month.ToString(CultureInfo.InvariantCulture) + DateTime.Now.Year.ToString(CultureInfo.InvariantCulture) + "_" + DateTime.Now.Hour.ToString(CultureInfo.InvariantCulture) + DateTime.Now.Minute.ToString(CultureInfo.InvariantCulture) + DateTime.Now.Second.ToString(CultureInfo.InvariantCulture) + ".log");

                    string tempLog = string.Empty;
                    // False means any existing file with the same name is overwritten rather than
                    // appended to.
                    using (System.IO.StreamWriter objStreamWriter = new System.IO.StreamWriter(completeFileName, false))
                    {
                        foreach (TaskPVTechnicalLogging item in technicalLogs.Value)
                        {
                            // Same line template as the technical report dialog, one line per log
                            // entry, formatted with the current culture.
                            tempLog = string.Format(System.Globalization.CultureInfo.CurrentCulture, "LogState : {0}, LogKind : {1}, Date : {2}, Volume : {3}, Error : {4}"
                                    , item.TechnicalLogState
                                    , item.TechnicalLogKind
                                    , item.DateEnd
                                    , item.Volume
                                    , item.TechnicalError);

                            objStreamWriter.WriteLine(tempLog);
                        }
                    }

                    // The existence check gates the success message. An exception from the writer
                    // would propagate before this point.
                    if (System.IO.File.Exists(completeFileName))
                    {
                        DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.DownloadedFile", completeFileName), MessageBoxButton.OK);
                    }
                    else
                    {
                        DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.DownloadedFileError"), MessageBoxButton.OK);
                    }
                }
            }
            else
            {
                // Shown when the technical log collection is null or empty. This uses a different
                // resource key from the dialog-based technical report.
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.NotExistTechnicalLogAlone"), MessageBoxButton.OK);
            }
        }
        #endregion

        #region StartNewSyncCommand
        /// <summary>
        /// Démarrer Nouvelle synchonisation
        /// </summary>
        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentPosition")]
        public ViewCommand StartNewSyncCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.StartNewSyncCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="StartNewSyncCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> StartNewSyncCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("StartNewSyncCommand", StartNewSyncCommandProperty_Execute);


        /// <summary>
        /// Le droit requis de <see cref="StartNewSyncCommand"/>.
        /// </summary>
        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType StartNewSyncRightType
        {
            get
            {
                // Guards against an empty view before reading the current item.
                if (base.CurrentItems != null && base.CurrentItems.CurrentItem != null)
                {
                    // A current item with an in-file gets the common right. Every other case,
                    // including having no current item, falls back to view-only.
                    if (base.CurrentItems.CurrentItem.HasJSONFileIn.Value == true)
                    {
                        return RightType.Common;
                    }
                }
                return RightType.ViewOnly;
            }
        }

        /// <summary>
        /// This overload returns the whole DeviceResponse JSON in-file as a single string, for use
        /// by StartNewSyncCommand. Unlike the instance overload, it writes nothing to disk.
        /// </summary>
        private static string GetSyncFile(Guid syncId)
        {
            ISyncDeviceHistoryStreamingService service = ServiceProviderHelper<ISyncDeviceHistoryStreamingService>.Instance;
            using (SyncStreamResponse response = service.GetSyncFile(new SyncStreamParameters { SyncId = syncId, Direction = SyncMobilityDirection.DeviceResponse, FileKind = SyncFileKind.JSON }))
            {
                // Violations make the method return null, so callers must handle a null content
                // string.
                if (!response.Br.HasViolations())
                {
                    using (StreamReader reader = new StreamReader(response.Stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="StartNewSyncCommand"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void StartNewSyncCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Anything other than OK cancels the command before any download or network call.
            if (DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.ConfirmNewSync")) != MessageBoxResult.OK)
            {
                return;
            }

            string message = null;

            // récupère les fichiers in sur lesquels le device avait travaillé
            // c'est le contenu du json in enregistré à la synchro courante (celle ou les fichiers n'ont pas transité)
            Guid syncId = e.EntityView.CurrentItems.CurrentItem.Id;
            // The in-file content is read before the client starts. It can be null if the server
            // reported violations, and it is passed on as is.
            string inFileContent = GetSyncFile(syncId);

            // The wait cursor is reset in the finally block, even when an exception escapes the
            // catch clauses.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            try
            {
                using (MobilityClient client = new MobilityClient())
                {
                    // The client carries the access token read from the view's context for its
                    // calls.
                    client.AccessToken = Lanlavik.PV.Common.PVContextManager.ReadAccessToken(e.EntityView);

                    // Sends the stored in-file content and receives a task id, which is used for
                    // polling and for the final acknowledgement.
                    Guid taskId = client.SendFolderToDataServer(inFileContent);
                    // Polls every 2000 ms until the server reports the task has ended. The thread
                    // is blocked during each sleep.
                    while (!client.HasTaskEnded(taskId))
                    {
                        System.Threading.Thread.Sleep(2000);
                    }

                    // Suppression uniquement du jsonIn lors d'une nouvelle synchro - comportement maintenu par le serveur
                    client.JsonTransferSuccess(taskId);
                }
            }
            catch (HttpRequestException exc)
            {
                // Only HTTP and business-result exceptions are turned into a message. Any other
                // exception propagates after the cursor is reset.
                message = exc.Message;
            }
            catch (BusinessResultException exc)
            {
                message = exc.Message;
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }

            // A non-null message means the restart failed. The error dialog shows the resource
            // text, a blank line, and then the exception text.
            if (message != null)
            {
                DialogBox.Error(FormattableString.Invariant($"{ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.RestartedSyncEndedWithErrors")}\n\n{message}"));
            }
            else
            {
                // message de fin d'échange des fichiers
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.RestartedSyncEnded"), MessageBoxButton.OK);
            }

            // recharge les données
            e.EntityView.LoadData();
        }
        #endregion

        #region ReloadDataCommand

        /// <summary>
        /// Recharger les données
        /// </summary>
        public ViewCommand ReloadDataCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.ReloadDataCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="ReloadDataCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> ReloadDataCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("ReloadDataCommand", ReloadDataCommandProperty_Execute);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="ReloadDataCommand"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void ReloadDataCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // LoadData replaces the loaded entities with a fresh server query for the signed-in
            // user.
            e.EntityView.LoadData();
        }
        #endregion

        #region DeleteUserUncompleteSyncsWithoutHistoryCommand

        /// <summary>
        /// Supprimer les syncs incomplètes de l'utilisateur sans conserver l'historique
        /// </summary>
        public ViewCommand DeleteUserUncompleteSyncsWithoutHistoryCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.DeleteUserUncompleteSyncsWithoutHistoryCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="DeleteUserUncompleteSyncsWithoutHistoryCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> DeleteUserUncompleteSyncsWithoutHistoryCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("DeleteUserUncompleteSyncsWithoutHistoryCommand", DeleteUserUncompleteSyncsWithoutHistoryCommandProperty_Execute);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="DeleteUserUncompleteSyncsWithoutHistoryCommand"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void DeleteUserUncompleteSyncsWithoutHistoryCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Declining the confirmation shows the "no delete" message and leaves the data
            // unchanged.
            if (DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.BeforeDeleteUserIncompleteSyncs")) == MessageBoxResult.OK)
            {
                List<Guid> sessionIds = new List<Guid>();
                // The signed-in user's id is the only session id, so session mode limits the
                // deletion to that user.
                sessionIds.Add(PVContextManager.GetCurrentThirdUserId()); // id de l'utilisateur connecté

                BusinessResult result;
                // Calls DeleteSyncTask with true, whereas the other session-mode commands call
                // DeleteHistory.
                ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.DeleteSyncTask(SyncDeleteMode.Session, true, sessionIds, out result);
                e.EntityView.CheckBusinessResult(result);
                // Data is reloaded only on success. Violations have already been shown by
                // CheckBusinessResult.
                if (result.IsSuccess)
                {
                    e.EntityView.LoadData();
                }
            }
            else
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.NoDelete"), MessageBoxButton.OK);
            }
        }
        #endregion

        #region SaveLastSmartSyncInfosCommand

        /// <summary>
        /// Sauvegarder les informations de la dernière synchronisation
        /// </summary>
        public ViewCommand SaveLastSmartSyncInfosCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.SaveLastSmartSyncInfosCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="SaveLastSmartSyncInfosCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> SaveLastSmartSyncInfosCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("SaveLastSmartSyncInfosCommand", SaveLastSmartSyncInfosCommandProperty_Execute);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="SaveLastSmartSyncInfosCommand"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void SaveLastSmartSyncInfosCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            Lanlavik.PV.Core.Sync.SyncLogSAVManager.SaveLastSmartSyncInfos();
        }
        #endregion

        #region KillSyncTaskCommand

        /// <summary>
        /// Supprimer les tâches de synchronisation bloquées
        /// </summary>
        public ViewCommand KillSyncTaskCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.KillSyncTaskCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="KillSyncTaskCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> KillSyncTaskCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("KillSyncTaskCommand", KillSyncTaskCommandProperty_Execute);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="KillSyncTaskCommand"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void KillSyncTaskCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            BusinessResult<int> result = null;
            // The command parameter selects the scope: "User" passes true and "Domain" passes
            // false. A null or any other parameter leaves the result null.
            switch (e.Parameter as string)
            {
                case "User": result = ServiceProviderHelper<ITaskPVManagerService>.Instance.KillSyncTask(true); break;
                case "Domain": result = ServiceProviderHelper<ITaskPVManagerService>.Instance.KillSyncTask(false); break;
                default: break;
            }

            // Violations are reported only when a call was actually made and a view is available.
            if (result != null && e.EntityView != null)
            {
                e.EntityView.CheckBusinessResult(result);
            }

            // Success shows the count returned by the service. A missing or failed result shows
            // the error information instead.
            if (result != null && result.IsSuccess)
            {
                DialogBox.ShowInformation("Ribbon.KillSyncTaskResult", result.Value);
            }
            else
            {
                DialogBox.ShowInformation("Ribbon.KillSyncTaskError");
            }
        }
        #endregion

        #region DeleteUserUncompleteSyncsCommand

        /// <summary>
        /// Supprimer les syncs incomplètes de l'utilisateur.
        /// </summary>
        public ViewCommand DeleteUserUncompleteSyncsCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.DeleteUserUncompleteSyncsCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="DeleteUserUncompleteSyncsCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> DeleteUserUncompleteSyncsCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("DeleteUserUncompleteSyncsCommand", DeleteUserUncompleteSyncsCommandProperty_Execute);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="DeleteUserUncompleteSyncsCommand"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void DeleteUserUncompleteSyncsCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Uses the same confirmation text as the without-history variant. The difference lies
            // in the service call below.
            if (DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.BeforeDeleteUserIncompleteSyncs")) == MessageBoxResult.OK)
            {
                List<Guid> sessionIds = new List<Guid>();
                sessionIds.Add(PVContextManager.GetCurrentThirdUserId()); // id de l'utilisateur connecté

                BusinessResult result;
                // Suppression du user incomplet sauf le dernier sur device
                ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.DeleteHistory(SyncDeleteMode.Session, true, sessionIds, out result);
                // Reloads whether or not the deletion succeeded. The result is not checked or
                // shown.
                e.EntityView.LoadData();
            }
            else
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.NoDelete"), MessageBoxButton.OK);
            }
        }
        #endregion

        #region DeleteUserAllSyncsCommand

        /// <summary>
        /// Supprimer tous les syncs de l'utilisateur
        /// </summary>
        public ViewCommand DeleteUserAllSyncsCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.DeleteUserAllSyncsCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="DeleteUserAllSyncsCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> DeleteUserAllSyncsCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("DeleteUserAllSyncsCommand", DeleteUserAllSyncsCommandProperty_Execute);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="DeleteUserAllSyncsCommand"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void DeleteUserAllSyncsCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // A separate confirmation key is used, because this variant removes every history of
            // the user.
            if (DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.BeforeDeleteUserAllSyncs")) == MessageBoxResult.OK)
            {
                List<Guid> sessionIds = new List<Guid>();
                sessionIds.Add(PVContextManager.GetCurrentThirdUserId()); // id de l'utilisateur connecté

                BusinessResult result;
                // Suppression du user (y compris le dernier sur device)                
                ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.DeleteHistory(SyncDeleteMode.Session, false, sessionIds, out result);
                // As with the other DeleteHistory calls, the data is reloaded without inspecting
                // the result.
                e.EntityView.LoadData();
            }
            else
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.NoDelete"), MessageBoxButton.OK);
            }
        }
        #endregion

        #region DeleteAllUsersUncompleteSyncsWithoutHistoryCommand

        /// <summary>
        /// Supprimer les syncs incomplètes de tous les utilisateurs des sessions (Admin uniquement)
        /// </summary>
        public ViewCommand DeleteAllUsersUncompleteSyncsWithoutHistoryCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.DeleteAllUsersUncompleteSyncsWithoutHistoryCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="DeleteAllUsersUncompleteSyncsWithoutHistoryCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> DeleteAllUsersUncompleteSyncsWithoutHistoryCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("DeleteAllUsersUncompleteSyncsWithoutHistoryCommand", DeleteAllUsersUncompleteSyncsWithoutHistoryCommandProperty_Execute);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="DeleteAllUsersUncompleteSyncsWithoutHistoryCommand"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void DeleteAllUsersUncompleteSyncsWithoutHistoryCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Demande du code SAV
            if (SavCodeForm.AskSavCode())
            {
                // Reached only after a correct SAV code. A wrong code skips both the confirmation
                // and the deletion.
                if (DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.BeforeDeleteAllUsersIncompleteSyncs")) == MessageBoxResult.OK)
                {
                    BusinessResult result;
                    // Global mode with a null id list targets every user's sessions rather than
                    // one user's.
                    ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.DeleteSyncTask(SyncDeleteMode.Global, true, null, out result);
                    e.EntityView.CheckBusinessResult(result);
                    // Reloads only on success, as in the session-mode DeleteSyncTask command.
                    if (result.IsSuccess)
                    {
                        e.EntityView.LoadData();
                    }
                }
                else
                {
                    DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.NoDelete"), MessageBoxButton.OK);
                }
            }
            else
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.IncorrectSAVCode"), MessageBoxButton.OK);
            }
        }
        #endregion

        #region DeleteAllUsersUncompleteSyncsCommand

        /// <summary>
        /// Supprimer les syncs incomplètes de tous les utilisateurs des sessions (Admin uniquement). Mais préserve donc le dernier sync par session
        /// </summary>
        public ViewCommand DeleteAllUsersUncompleteSyncsCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.DeleteAllUsersUncompleteSyncsCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="DeleteAllUsersUncompleteSyncsCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> DeleteAllUsersUncompleteSyncsCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("DeleteAllUsersUncompleteSyncsCommand", DeleteAllUsersUncompleteSyncsCommandProperty_Execute);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="DeleteAllUsersUncompleteSyncsCommand"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void DeleteAllUsersUncompleteSyncsCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Demande du code SAV
            if (SavCodeForm.AskSavCode())
            {
                // Same SAV-code and confirmation gates as the other global deletions.
                if (DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.BeforeDeleteAllUsersIncompleteSyncs")) == MessageBoxResult.OK)
                {
                    BusinessResult result;
                    // Suppression du user incomplet sauf le dernier sur device     
                    ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.DeleteHistory(SyncDeleteMode.Global, true, null, out result);
                    // Reloads without checking the result, unlike the DeleteSyncTask variant.
                    e.EntityView.LoadData();
                }
                else
                {
                    DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.NoDelete"), MessageBoxButton.OK);
                }
            }
            else
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.IncorrectSAVCode"), MessageBoxButton.OK);
            }
        }
        #endregion

        #region DeleteAllUsersAllSyncsCommand

        /// <summary>
        /// Supprimer tous les syncs de tous les utilisateurs des sessions (Admin uniquement)
        /// </summary>
        public ViewCommand DeleteAllUsersAllSyncsCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.DeleteAllUsersAllSyncsCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="DeleteAllUsersAllSyncsCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> DeleteAllUsersAllSyncsCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("DeleteAllUsersAllSyncsCommand", DeleteAllUsersAllSyncsCommandProperty_Execute);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="DeleteAllUsersAllSyncsCommand"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void DeleteAllUsersAllSyncsCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Demande du code SAV
            if (SavCodeForm.AskSavCode())
            {
                if (DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.BeforeDeleteAllUsersAllSyncs")) == MessageBoxResult.OK)
                {
                    BusinessResult result;
                    // Suppression du user (y compris le dernier sur device)                    
                    ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.DeleteHistory(SyncDeleteMode.Global, false, null, out result);
                    // Reloads unconditionally, so the list reflects whatever the server removed.
                    e.EntityView.LoadData();
                }
                else
                {
                    DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.NoDelete"), MessageBoxButton.OK);
                }
            }
            else
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.IncorrectSAVCode"), MessageBoxButton.OK);
            }
        }
        #endregion

        #region ShowXMLDataCommand

        /// <summary>
        /// Montrer les données XML
        /// </summary>
        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentPosition")]
        public ViewCommand ShowXMLDataCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.ShowXMLDataCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="ShowXMLDataCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> ShowXMLDataCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("ShowXMLDataCommand", ShowXMLDataCommandProperty_Execute, ShowXMLDataCommandProperty_CanExecute, Windows.Input.CanExecuteTrigger.SourcePropertyChanged);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="ShowXMLDataCommand"/>
        /// </summary>
        static void ShowXMLDataCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // Fills DataIn and/or DataOut on the current item with formatted XML for display.
            e.EntityView.ShowSyncData(SyncFileKind.XML);
        }

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="ShowXMLDataCommand"/>
        /// </summary>
        static void ShowXMLDataCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // An empty id disables the command, because the data is fetched by id.
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(e.EntityView.CurrentItems.CurrentItem.Id))
            {
                // Either direction is enough. ShowSyncData then loads each direction that has
                // data.
                if (e.EntityView.CurrentItems.CurrentItem.HasSyncData(SyncFileKind.XML, SyncMobilityDirection.DeviceResponse) == true
                    || e.EntityView.CurrentItems.CurrentItem.HasSyncData(SyncFileKind.XML, SyncMobilityDirection.DeviceRequest) == true)
                {
                    e.CanExecute = true;
                }
                else
                {
                    e.CanExecute = false;
                }
            }
            else
            {
                e.CanExecute = false;
            }
        }
        #endregion

        #region CompareJsonStreamCommand

        /// <summary>
        /// Comparaison des partitions du Json de out avec celle du fichier de reference.
        /// </summary>
        public ViewCommand CompareJsonStreamCommand
        {
            get { return this.GetValue(SyncDeviceHistoryInfoModule.CompareJsonStreamCommandProperty); }
        }

        /// <summary>
        /// Déclaration de ViewCommandProperty associé à <see cref="CompareJsonStreamCommand"/>
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule> CompareJsonStreamCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<SyncDeviceHistory>>.ViewCommandProperty<SyncDeviceHistoryInfoModule>("CompareJsonStreamCommand", CompareJsonStreamCommandProperty_Execute);

        /// <summary>
        /// Implémentation de la méthode d'exécution de <see cref="CompareJsonStreamCommand"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void CompareJsonStreamCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SyncDeviceHistoryInfoModule> e)
        {
            // With no id, the command ends silently, since it has no CanExecute handler to disable
            // it.
            if (!GuidHelper.IsNullOrEmpty(e.EntityView.CurrentItems.CurrentItem.Id))
            {
                // The same partition map as the out-file download, used here to rebuild the out
                // JSON in memory.
                BusinessResult<Dictionary<string, List<int>>> jsonOutPartition = ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.GetJsonOutPartionning(e.EntityView.CurrentItems.CurrentItem.Id);
                e.EntityView.CheckBusinessResult(jsonOutPartition);
                // A failed call or an empty map ends the command without prompting for a reference
                // file.
                if (jsonOutPartition.IsSuccess && jsonOutPartition.Value.Any())
                {
                    using (MemoryStream jsonToCompare = new MemoryStream())
                    {
                        // Creer le json out dans le flux
                        WriteRawJsonOutToStream(e.EntityView.CurrentItems.CurrentItem.Id, jsonOutPartition.Value, jsonToCompare);

                        // Se replacer au début du stream pour la comparaison
                        jsonToCompare.Position = 0;

                        // Demander la référence
                        using (System.Windows.Forms.OpenFileDialog openReferenceStreamDialog = new System.Windows.Forms.OpenFileDialog())
                        {
                            openReferenceStreamDialog.Title = ApplicationResources.Instance.GetString("Core.Mobility.DeviceSyncInfoForm.RefStreamChoice");
                            openReferenceStreamDialog.Multiselect = false;
                            // The picker shows only .json files, and a single reference file can
                            // be selected.
                            openReferenceStreamDialog.Filter = "JSON (json)|*.json";
                            if (openReferenceStreamDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                using (Stream referenceStream = openReferenceStreamDialog.OpenFile())
                                {
                                    // Comparer les flux
                                    JsonFDEComparer comparer = new JsonFDEComparer() { JsonToCompare = jsonToCompare, JsonReference = referenceStream };
                                    // Compare reads both streams, and the outcome is exposed
                                    // afterwards through Result.
                                    comparer.Compare();
                                    JsonFDEComparerResult result = comparer.Result;

                                    // Exporter le résultat sur disque dur
                                    using (FolderBrowserDialog directoryToSaveResultStreamDialog = new FolderBrowserDialog())
                                    {
                                        directoryToSaveResultStreamDialog.Description = ApplicationResources.Instance.GetString("Core.Mobility.DeviceSyncInfoForm.CompareResultFolderChoice");
                                        if (directoryToSaveResultStreamDialog.ShowDialog() == DialogResult.OK)
                                        {
                                            // Creation du stream de résultat
                                            string resultFileName = ("Result_" + DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss", CultureInfo.InvariantCulture) + ".json");
                                            // The path is built by joining the folder and name
                                            // with a backslash. Append mode adds to an existing
                                            // file of the same name rather than replacing it.
                                            using (FileStream resultStream = new FileStream(directoryToSaveResultStreamDialog.SelectedPath + @"\" + resultFileName, FileMode.Append))
                                            {
                                                result.WriteTo(resultStream);
                                            }

                                            DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.DeviceSyncInfoForm.ResultFileCreationSuccess"), MessageBoxButton.OK);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Recupére le fichier PV
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="syncFileKind"></param>
        private void GetSyncFile(SyncMobilityDirection direction, SyncFileKind syncFileKind)
        {
            // Shared by the XML in/out and original-file commands. The direction and kind decide
            // the file name and whether a companion zip is created.
            System.Windows.Forms.FolderBrowserDialog saveFileDialog = new System.Windows.Forms.FolderBrowserDialog();
            saveFileDialog.Description = ApplicationResources.Instance.GetString("Core.Mobility.DeviceSyncInfoForm.FolderBrowserDescription");
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = saveFileDialog.SelectedPath;
                string smartInOut = string.Empty;
                // DeviceRequest gives "OUT", DeviceResponse gives "IN" and DeviceTick gives
                // "ORIGININ". Any other direction leaves the suffix empty.
                if (direction == SyncMobilityDirection.DeviceRequest)
                {
                    smartInOut = "OUT";
                }
                else if (direction == SyncMobilityDirection.DeviceResponse)
                {
                    smartInOut = "IN";
                }
                else if (direction == SyncMobilityDirection.DeviceTick)
                {
                    smartInOut = "ORIGININ";
                }

                string extension = string.Empty;
                // ".txt" is only a fallback for DeviceTick. A JSON or XML kind below overrides it.
                if (direction == SyncMobilityDirection.DeviceTick)
                {
                    extension = ".txt";
                }

                if (syncFileKind == SyncFileKind.JSON)
                {
                    extension = ".json";
                }
                else if (syncFileKind == SyncFileKind.XML)
                {
                    extension = ".xml";
                }

                // For DeviceResponse with XML, the name is "Synchro_" plus SyncDate as
                // yyyyMMdd_HHmmss plus "_IN.xml". SyncDate.Value must therefore be set.
                string tempFileName = string.Format(CultureInfo.InvariantCulture, "Synchro_{0}_{1}{2}", CurrentItems.CurrentItem.SyncDate.Value.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture), smartInOut, extension);
                string completeFileName = System.IO.Path.Combine(path, tempFileName);

                SyncStreamResponse response = ServiceProviderHelper<ISyncDeviceHistoryStreamingService>.Instance.GetSyncFile(new SyncStreamParameters() { SyncId = CurrentItems.CurrentItem.Id, Direction = direction, FileKind = syncFileKind });

                // Copies the stream in 4096-byte chunks, the same as CreateJsonInFile, writing
                // straight to the final file.
                byte[] buffer = new byte[4096];
                // On violations, nothing is written, and the existence check further down reports
                // the download error.
                if (!response.Br.HasViolations())
                {
                    using (FileStream file = new FileStream(completeFileName, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None))
                    {
                        int bytesRead;
                        while ((bytesRead = response.Stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            file.Write(buffer, 0, bytesRead);
                        }
                    }
                }

                // Libère les resources pour ne pas avoir une erreur en fin de fonction SaveXmlOutZipFile
                response.Stream.Close();
                // The response is released before the archive step, which the existing comment
                // ties to avoiding an error in SaveXmlOutZipFile.
                response.Stream.Dispose();
                response.Dispose();

                // 11026 - Téléchargement version du fichier out et tarage SmartGeo en bonne version
                // 30646 -	Renuméroter les archives de version de SmartGeo				
                if ((direction == SyncMobilityDirection.DeviceRequest) && (syncFileKind == SyncFileKind.XML) && File.Exists(completeFileName))
                {
                    SaveXmlOutZipFile(completeFileName);
                }

                // The message reflects only the downloaded file. The zip's outcome is not
                // reported.
                if (System.IO.File.Exists(completeFileName))
                {
                    DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.DownloadedFile", completeFileName), MessageBoxButton.OK);
                }
                else
                {
                    DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.DownloadedFileError"), MessageBoxButton.OK);
                }
            }
        }
        /// <summary>
        /// Sauvegardes des fichiers compressées
        /// </summary>
        private void SaveXmlOutZipFile(string filePath)
        {
            // 30646 -	Renuméroter les archives de version de SmartGeo
            DateTime today = DateTime.Now;
            // Builds yyyyMMdd, an underscore, then hour, minute and second each padded to two
            // digits. Hour 9, minute 5, second 7 becomes "090507".
            string todayString = today.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "_" + today.Hour.ToString("00", CultureInfo.InvariantCulture) + today.Minute.ToString("00", CultureInfo.InvariantCulture) + today.Second.ToString("00", CultureInfo.InvariantCulture);

            // La version du dossier est la version maximale gérée dans cette release, on accepte les fichiers issus d'une version inferieure.
            string[] stringSeparators = { "." };
            // The configured max version is split on dots, and only the first two parts are used.
            // A value with fewer than two parts would make the indexing below throw.
            string[] smartMaxVersion = Lanlavik.ServiceModel.Configuration.ConfigurationDeployment.ApplicationInformations.MobileSynchroMaxVersion.Split(stringSeparators, StringSplitOptions.None);
            // Version with two components, so ToString(2) later yields "major.minor" from a
            // setting with three or more parts.
            Version exchangeVersion = new Version(Convert.ToInt32(smartMaxVersion[0], CultureInfo.InvariantCulture), Convert.ToInt32(smartMaxVersion[1], CultureInfo.InvariantCulture));

            BusinessResult result;
            // Looks up the history's folder by id to obtain a display name for the archive
            // comment.
            LookupFarmGroupCollection folders = ServiceProviderHelper<ILoadThirdService>.Instance.LoadFarmGroups(new LookupFarmGroupFilter() { FarmGroupIds = new List<Guid>() { CurrentItems.CurrentItem.FolderId }, IdsToLoad = new HashSet<Guid>() { CurrentItems.CurrentItem.FolderId }, LoadingLevel = LoadingLevel.Level2, RespectThreshold = false }, out result);
            string folderName = string.Empty;
            // The folder name stays empty when the lookup fails or returns no folder.
            if (result.IsSuccess)
            {
                if (folders.Any())
                {
                    folderName = folders.First().Name;
                }
            }

            string contextId = string.Empty;
            if (CurrentItems.CurrentItem.ContextId.HasValue)
            {
                // "B" formats the Guid in braces with hyphens. A history without a context leaves
                // this part of the comment empty.
                contextId = CurrentItems.CurrentItem.ContextId.Value.ToString("B");
            }
            // The comment holds semicolon-separated key=value pairs: folder id, name, context id,
            // exchange version, and the current time in invariant format.
            string comment = "Id=" + CurrentItems.CurrentItem.FolderId.ToString("B") + ";Name=" + folderName + ";ContextId=" + contextId + ";ExchangeVersion=" + exchangeVersion.ToString(2) + ";DateProdFact=" + today.ToString(CultureInfo.InvariantCulture);

            // "N" gives the folder id as 32 hex digits without hyphens. The timestamp is then
            // appended after an underscore.
            string fileSetName = CurrentItems.CurrentItem.FolderId.ToString("N") + "_" + todayString;
            // The zip is created in the folder of the downloaded XML, named after the file set
            // with ".zip".
            using (IFileSetWriter writer = FileSetHelper.CreateFileSetWriter(Path.Combine((Path.GetDirectoryName(filePath)), fileSetName + ".zip"), FileSetMode.Create, Encoding.Default))
            {
                writer.CompressionLevel = FileSetCompressionLevel.UltraFast;
                // The XML is stored under the file set name, not its downloaded "Synchro_..."
                // name.
                writer.AddFile(fileSetName + ".xml", filePath);

                writer.Comment = comment;
                // The comment is set before Save, so it is written into the archive.
                writer.Save();
            }
        }

        /// <summary>
        /// Montrer les données
        /// </summary>
        /// <param name="syncFileKind"></param>
        private void ShowSyncData(Common.Mobility.SyncFileKind syncFileKind)
        {
            // DeviceResponse is processed before DeviceRequest. Each direction is loaded only if
            // the current item reports data for it.
            foreach (SyncMobilityDirection direction in new SyncMobilityDirection[] { SyncMobilityDirection.DeviceResponse, SyncMobilityDirection.DeviceRequest })
            {
                if (CurrentItems.CurrentItem.HasSyncData(syncFileKind, direction) == true)
                {
                    StreamResponse response = ServiceProviderHelper<ISyncDeviceHistoryStreamingService>.Instance.GetSyncFile(new SyncStreamParameters { SyncId = CurrentItems.CurrentItem.Id, Direction = direction, FileKind = syncFileKind });

                    // The whole payload is read into memory as UTF-8 for display, unlike the
                    // download paths, which stream to disk.
                    string data = new StreamReader(response.Stream, Encoding.UTF8).ReadToEnd();

                    response.Stream.Close();
                    response.Stream.Dispose();
                    response.Dispose();

                    // JSON is reformatted with the JSON helper, and any other kind is treated as
                    // XML.
                    if (syncFileKind == SyncFileKind.JSON)
                    {
                        data = Lanlavik.PV.Common.JSONHelper.FormatJson(data);
                    }
                    else
                    {
                        data = XmlHelper.FormatXml(data);
                    }

                    // Editing begins before the data is assigned. With both directions present,
                    // BeginEdit runs once per direction.
                    CurrentItems.CurrentItem.BeginEdit();

                    // Response data goes to DataIn and request data to DataOut.
                    if (direction == SyncMobilityDirection.DeviceResponse)
                    {
                        CurrentItems.CurrentItem.DataIn = data;
                    }
                    else if (direction == SyncMobilityDirection.DeviceRequest)
                    {
                        CurrentItems.CurrentItem.DataOut = data;
                    }
                }
            }
            // EndEdit runs even when neither direction had data.
            CurrentItems.CurrentItem.EndEdit();
        }
        #endregion

        #endregion


        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncDeviceHistoryInfoModule"/> class.
        /// </summary>
        public SyncDeviceHistoryInfoModule()
            : base()
        {
            // Loading happens in the constructor, so the list is filled before any command can
            // run.
            this.LoadData();
        }

        /// <summary>
        /// Charger Data
        /// On ne charge que les sessions de travail de l'utilisateur connecté
        /// </summary>
        public void LoadData()
        {
            // An empty first list and a list holding only the signed-in user's id are passed, so
            // only that user's histories are loaded.
            BusinessResult<List<SyncDeviceHistory>> result = ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.LoadHistories(new List<Guid>(), new List<Guid> { PVContextManager.GetCurrentThirdUserId() });
            if (result.IsSuccess)
            {
                // Ajout du nom du dossier à l'info de synchro (requete simple des noms pour limiter le trafic mémoire entre serveur et device)
                List<SyncDeviceHistory> mobilitySyncDeviceHistories = result.Value;
                // Folder names are resolved only when at least one history came back.
                if (mobilitySyncDeviceHistories != null && mobilitySyncDeviceHistories.Any())
                {
                    // The HashSet removes duplicates, so each folder is requested once even when
                    // many histories share it.
                    HashSet<Guid> folderIds = new HashSet<Guid>();
                    foreach (SyncDeviceHistory mobilitySyncDeviceHistory in mobilitySyncDeviceHistories)
                    {
                        folderIds.Add(mobilitySyncDeviceHistory.FolderId);
                    }

                    if (folderIds.Count > 0)
                    {
                        LoadingListManager<SyncDeviceHistory> loadingManager = new LoadingListManager<SyncDeviceHistory>();
                        BusinessResult businessResult;
                        LookupFarmGroupFilter filter = new LookupFarmGroupFilter
                        {
                            IdsToLoad = folderIds,
                            LoadingLevel = LoadingLevel.Level2
                        };
                        loadingManager.GetEntities(filter);
                        // The loading manager loads the folder entities into this module. Its
                        // result is merged into the history result.
                        loadingManager.LoadEntities(this, out businessResult);
                        result.Merge(businessResult);
                    }
                }

                // Loaded even when the merged folder result reports problems, since success was
                // decided before the folder lookup.
                this.CurrentEntities.LoadFrom(mobilitySyncDeviceHistories);
                // Orders the view by SyncDate descending, so the newest sync is first.
                this.CurrentItems.SortDescriptions.Add(new SortDescription("SyncDate", System.ComponentModel.ListSortDirection.Descending));
                // Selects the newest sync. That selection drives the CanExecute handlers that
                // depend on CurrentPosition.
                this.CurrentItems.MoveCurrentToPosition(0);
            }
            else
            {
                // A failed history load is thrown as a business-result error instead of leaving an
                // empty list.
                base.ThrowBusinessResult(result);
            }
        }
        #endregion
    }
}
