/*
 * Edits report definitions in a list module that saves item by item and talks to a streaming
 * report service. The constructor wires four handlers. Delete permission is decided per selection
 * from function rights, and validation merges required-field checks from ReportRule. Delete
 * confirmation text comes from ReportDeleteManager. Saving first deletes pending removals and then
 * streams the current item to the service as an add or an update. LoadData fills the entity list
 * from the service, and FileDialogReportCommand loads an .ifm file into the current item's binary
 * content.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Streaming;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Printing.Report
{
    public class InputReportModule : PVModule<Common.Printing.Report.Report, ReportView>
    {
        /// <summary>
        /// Registered under the name of FileDialogReportCommand and bound to the static handler
        /// below, which reaches the owning module's view through its event args.
        /// </summary>
        public static readonly ViewCommandProperty<InputReportModule>
            FileDialogReportCommandProperty =
                new ViewCommandProperty<InputReportModule>
                    (nameof(FileDialogReportCommand), FileDialogReportCommandProperty_Execute);
        
        public InputReportModule() : base(new UIModuleOption[]
            {UIListModuleOptions.ItemSaveMode})
        {
            Manager.PreviewCommandCanExecute += new EventHandler<PreviewCommandEventArgs>(Manager_PreviewCommandCanExecute);
            Manager.SaveExecuted += Manager_SaveExecuted;
            ReportView.ReportViewInstance.Validating +=
                new EventHandler<EntityInstancePropertyValidatingEventArgs<Common.Printing.Report.Report,ReportView>>(ReportViewInstance_Validating);
            CurrentItemsProperty.DeleteRequestMessage += new EventHandler<DeleteRequestMessageEventArgs<ReportView>>(CurrentItemsProperty_DeleteRequestMessage);
        }

        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<ReportView> e)
        {
            e.Message = new ReportDeleteManager(this).GetDeleteRequestMessage(false);
        }

        private void ReportViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Printing.Report.Report, ReportView> e)
        {
            // Checks the entity as it is being edited and merges any failures into the event's own
            // result rather than replacing it.
            BusinessResult br = new ReportRule().CheckReportRequiredFields(e.EntityView.UpdatingEntity);
            e.BusinessResult.Merge(br);
        }

        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // With no deletions and an unchanged current item, this freshly created result is the
            // one that decides e.Success.
            BusinessResult br = new BusinessResult();
            ReportCollection reportCollection = new ReportCollection();

            if (DeletedEntities != null && DeletedEntities.Count > 0)
            {
               // The delete call reassigns br through its out parameter, so its result is kept and
               // the add or update results are merged on top of it.
               new ReportDeleteManager(this).TryDeleteEntities(out br);
            }

            // Only the current item is examined here; it travels alone in a one-element
            // collection.
            if (CurrentItems.CurrentItem.IsAdded || CurrentItems.CurrentItem.IsModified)
            {
                reportCollection.Add(CurrentItems.CurrentItem.Entity);
                // The using block disposes the parameters once the service call returns, whichever
                // branch ran.
                using (ReportStreamParameters parameters = new ReportStreamParameters
                                                    {Stream = new ReportStream(reportCollection)})
                {
                    // IsAdded is tested first, so an item flagged both added and modified is sent
                    // through AddReport.
                    if (CurrentItems.CurrentItem.IsAdded)
                    {
                        using (StreamResponse response = ServiceProviderHelper<IInputReportStreamingService>.Instance.AddReport(parameters))
                        {
                            br.Merge(response.Br);
                        }
                    }
                    else if (CurrentItems.CurrentItem.IsModified)
                    {
                        using (StreamResponse response = ServiceProviderHelper<IInputReportStreamingService>.Instance.UpdateReports(parameters))
                        {
                            br.Merge(response.Br);
                        }
                    }
                }
            }

            // The combined result of deletion and of the add or update is checked once, and then
            // decides whether the save counts as successful.
            CheckBusinessResult(br);
            e.Success = br.IsSuccess;
        }

        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            // Only the delete command is filtered; every other command keeps whatever CanExecute
            // the event already holds.
            if (e.Command.Equals(UIModuleManager.DeleteCommand))
            {
                // Delete is enabled when the selection holds a SystemInput report and function 131
                // has full access, or holds an Input report and function 13 has full access.
                // Example: one Input and one SystemInput selected, with full access only on 13,
                // still enables delete, since either branch suffices.
                if ((CurrentItems.SelectedItems.FirstOrDefault(item =>
                         item.Entity.PrintingDataKind == PrintingDataKind.SystemInput) != null
                     && FunctionManager.Instance.GetFunction("131") != null
                     && FunctionManager.Instance.GetFunction("131").RightType ==
                     RightType.FullAccess)
                    || (CurrentItems.SelectedItems.FirstOrDefault(item =>
                            item.Entity.PrintingDataKind == PrintingDataKind.Input) != null
                        && FunctionManager.Instance.GetFunction("13") != null
                        && FunctionManager.Instance.GetFunction("13").RightType ==
                        RightType.FullAccess))
                {
                    e.CanExecute = true;
                }
                else
                {
                    // An empty selection, or a selection without a kind whose right is granted,
                    // lands here.
                    e.CanExecute = false;
                }
            }
        }

        public void LoadData()
        {
            ReportCollection reports = null;
            ReportReponseBase reportStreamResponseBase = null;
            try
            {
                // A default ReportFilter is sent together with the All info level.
                var requestParameters = new RequestReportParameters
                {
                    Filter = new ReportFilter(), 
                    InfoLevel = ReportInfoLevel.All
                };
                

                reportStreamResponseBase = ServiceProviderHelper<IInputReportStreamingService>.Instance
                    .LoadReports(requestParameters);
                // The result is checked before the stream is read; on failure the current entities
                // are left as they were.
                CheckBusinessResult(reportStreamResponseBase.Br);
                if (reportStreamResponseBase.Br.IsSuccess)
                {
                    reports = ReportSerializer.Deserialize(reportStreamResponseBase.Stream);
                    CurrentEntities.LoadFrom(reports);
                    CurrentItems.MoveCurrentToFirst();
                }
            }
            finally
            {
                // Disposes the response even when deserializing or loading throws; it stays null
                // if LoadReports itself throws.
                reportStreamResponseBase?.Dispose();
            }
        }

        public ViewCommand FileDialogReportCommand
        {
            get { return GetValue(FileDialogReportCommandProperty); }
        }

        private static void FileDialogReportCommandProperty_Execute(object sender,
            ViewCommandExecutedEventArgs<InputReportModule> e)
        {
            // The filter limits the dialog to .ifm files.
            OpenFileDialog fileDialog = OpenDialogHelper.GetOpenFileDialog(false, @" IFM |*.ifm", string.Empty);
            fileDialog.RestoreDirectory = true;
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Puts the current item into editing before its file name and binary content
                // change.
                e.EntityView.CurrentItems.CurrentItem.BeginEdit();
                // FileName is first set to an empty string and then to the chosen name, so it is
                // assigned twice even when the name is unchanged.
                e.EntityView.CurrentItems.CurrentItem.FileName = "";
                e.EntityView.CurrentItems.CurrentItem.FileName = fileDialog.SafeFileName;
                // The whole file is read into memory from the full path, while FileName keeps only
                // the short name.
                byte[] buffer = File.ReadAllBytes(fileDialog.FileName);
                e.EntityView.CurrentItems.CurrentItem.Entity.IfmBinary = new MemoryStream(buffer);
            }
        }
    }
}
