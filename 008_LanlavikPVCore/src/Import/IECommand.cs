/*
 * Binds three routed commands to the main window and handles them: an import wizard, an export
 * wizard, and a report on the most recent import-history task. The two wizard handlers act only
 * when the command comes from a UIEntityForm that saves successfully. They then take a concept and
 * a task id from the command parameter, build form parameters from the form's filter, and run an
 * ImportManager or ExportManager on a TaskPVInstance that carries the id. The static
 * _importFilePath links ChoiceConcept to the import handler: the handler clears it, the ELMID
 * branch fills it, and its value then picks the launcher path or the wizard form. RegisterCommands
 * must run once the application's MainWindow exists, because it adds the bindings to that window.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.Export;
using Lanlavik.PV.Core.eLMID;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.Import;
using static Lanlavik.PV.Core.Parcels.Plot.InputPlotForm;
using Lanlavik.PV.Engine.Printing;
using System.Windows;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows;
using Lanlavik.Windows.Host;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Rights;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Engine.Entities;
using Lanlavik.Progiciel;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.UIContracts.Menus;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Holds only static members, so the command objects, their handlers and _importFilePath are
    /// shared by every window and every call for the life of the process.
    /// </summary>
    public static class IECommand
    {
        /// <summary>
        /// Bound to Ctrl+M with MainAction as owner type; its handler opens the layout-designer
        /// report for the last ImportHistory task.
        /// </summary>
        public static readonly RoutedCommand ShowReportCommand = new RoutedCommand("ShowReportCommand", typeof(MainAction), new InputGestureCollection() { new KeyGesture(Key.M, ModifierKeys.Control) });

        /// <summary>
        /// Empty means no ELMID file was picked in the current import run; any other value sends
        /// the import handler down the launcher path instead of building a WizardImportForm.
        /// </summary>
        static string _importFilePath = "";

        /// <summary>
        /// Adds the bindings to MainWindow.CommandBindings, so these commands reach the handlers
        /// when raised from any element inside that window.
        /// </summary>
        public static void RegisterCommands()
        {
            System.Windows.Application application = Progiciel.Windows.Application.Current;
            application.MainWindow.CommandBindings.Add(new CommandBinding(ImportWizardCommand, ImportWizardCommandExecuted));
            application.MainWindow.CommandBindings.Add(new CommandBinding(ExportWizardCommand, ExportWizardCommandExecuted));
            application.MainWindow.CommandBindings.Add(new CommandBinding(ShowReportCommand, ShowReportCommand_Execute));
        }

        /// <summary>
        /// Builds document parameters that select one TaskPvInstance (the last import-history task)
        /// and launches that document as a real print through TaskPVLauncherManager.
        /// </summary>
        private static void ShowReportCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Asks the task manager service for the id of the last executed task of kind
            // ImportHistory; both the value and its violations are used below.
            BusinessResult<Guid> getGuid = ServiceProviderHelper<ITaskPVManagerService>.Instance.GetLastExecuteTaskId(PV.Common.TaskPVKind.ImportHistory);
           
            Guid lastTaskId = getGuid.Value;
            // With an empty id there is no task to report on, so the command ends without any
            // message.
            if (lastTaskId.IsNullOrEmpty())
            {
                return;
            }

            // The document code comes from the enum value's string form and is resolved to a
            // document key through the lookup provider; that key is used as the document id and as
            // the task id further down.
            var DocCode = (DocumentCodes.ConsulterHistoriqueImports).StringValueOf();
            var lookupDoc = new LookupHelper().InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription);
            var docId = lookupDoc.CodeToKey(DocCode,out BusinessResult viollookup);

            DocumentParametersBase docparams = new DocumentParametersBase();

            // Restricts the report to exactly one concept instance, the last import task; no
            // column sorting is requested.
            SelectedConceptParameters selectedConceptParameters = new SelectedConceptParameters
            {
                ReportConceptKind = ReportConceptKinds.TaskPvInstance,
                SelectedIds = new List<Guid>() { lastTaskId },
                SortedColumns = null
            };
            // The dictionary is keyed by concept kind and gets a single entry, so the report sees
            // only the TaskPvInstance selection.
            docparams.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
            docparams.SelectedConceptDictionary.Add(ReportConceptKinds.TaskPvInstance, selectedConceptParameters);
            // No data context is passed; the report finds its data through the selected ids alone.
            docparams.DataContext = null;           

            UniqueFieldsParameters uniqueFieldsParams = new UniqueFieldsParameters();
            // The report opens on its first page.
            uniqueFieldsParams.PageNumberDisplayed = 1;


            // Scans the process command line for the exact, case-sensitive switch
            // /R:SetSystemDateTime; any occurrence sets the flag to 1, and repeats give the same
            // result.
            var arguments = Environment.GetCommandLineArgs();
            if (arguments != null)
            {
                foreach (var argument in arguments)
                {
                    if (argument == "/R:SetSystemDateTime")
                    {
                        uniqueFieldsParams.SetSystemDateTime = 1;
                    }
                }
            }
            docparams.UniqueFieldsParameters = uniqueFieldsParams;                  

            PrintingTaskPVParameters parameters = new PrintingTaskPVParameters();
           
            // The report is launched only when the service call that returned the task id reported
            // no violations; otherwise the prepared parameters are dropped and nothing is shown.
            if (!getGuid.HasViolations())
            {              
               
                // The document name shown for the print job is read from the lookup entity behind
                // docId.
                var DocName = lookupDoc.GetEntity(docId).Name;
                docparams.DocumentIds = new List<Guid>() { docId };
                parameters.DocumentParameters = docparams;
                // The document key serves as TaskPVId here and is also passed as the first
                // argument of ExecuteTaskPV.
                parameters.TaskPVId = docId;
                parameters.DocumentName = DocName;
                // A real print run of a LayoutDesigner document, as opposed to other PrintingKinds
                // and DocumentKinds values.
                parameters.PrintingKind = PV.Engine.Printing.PrintingKinds.Real;
                parameters.DocumentKind = PV.Common.Printing.DocumentKinds.LayoutDesigner;
              var erggg = TaskPVLauncherManager.ExecuteTaskPV(parameters.TaskPVId, parameters);
           
                         
            }

        }

        /// <summary>
        /// The command parameter is expected to be either a Concept, used as is, or an ImportKind,
        /// which ChoiceConcept translates into a concept and a task id.
        /// </summary>
        public static readonly RoutedCommand ImportWizardCommand = new RoutedCommand();

        /// <summary>
        /// Saves the form, runs the pre-checks, picks the concept and task, opens either the
        /// launcher form or the wizard, executes the ImportManager, then applies post-import
        /// messages and refreshes.
        /// </summary>
        private static void ImportWizardCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Cleared first so that a file path from an earlier ELMID run cannot switch this run
            // onto the launcher path.
            _importFilePath = "";
            // Defaults for the Concept-parameter route: no task id, so the TaskPVInstance gets no
            // TaskPV, and no SPE_ZNT message afterwards.
            Guid elementTaskId = Guid.Empty;
            Concept conceptId = Concept.None;
            bool needDisplayingMessageForSPE_ZNT = false;

            // Commands from any other source are ignored.
            if (e.OriginalSource is UIEntityForm.UIEntityForm)
            {
                UIEntityForm.UIEntityForm entityForm = (UIEntityForm.UIEntityForm)e.OriginalSource;
                // If Save returns false the import is not started, and this handler shows no
                // message of its own.
                if (entityForm.Save())
                {
                    bool userCancel = false;
                    // Gives the user a chance to cancel an ActionPlot import when map objects are
                    // already present; true means stop.
                    userCancel = TreatmentBeforeImport(e, entityForm, userCancel);

                    if (userCancel)
                    {
                        return;
                    }

                    // This filter drives every later check, the import service queries in
                    // ChoiceConcept and the ImportManager itself.
                    DefaultFilterSettings filter = entityForm.GetCurrentFilter();


                    if (e.Parameter is Concept)
                    {
                        // A true result means a rights or farm-group rule stopped the import; the
                        // warning has already been shown.
                        userCancel = GetChoiceUserForContinue((Concept)e.Parameter, ImportKind.None, filter);
                        if (userCancel) { return; }

                        conceptId = (Concept)e.Parameter;
                    }
                    else if (e.Parameter is ImportKind)
                    {
                        // ChoiceConcept fills the concept, the task id and the SPE_ZNT flag by
                        // ref; a false result means the user left the ELMID dialog or the
                        // farm-group check failed.
                        if (!ChoiceConcept(e, ref elementTaskId, ref conceptId, ref needDisplayingMessageForSPE_ZNT, filter))
                        {
                            return;
                        }

                        // Runs after ChoiceConcept so that the checks see the concept mapped from
                        // the ImportKind, together with the kind itself.
                        userCancel = GetChoiceUserForContinue(conceptId, (ImportKind)e.Parameter, filter);
                        if (userCancel) { return; }
                    }

                    // The same manager instance supplies ImportVisualCommunication to the form,
                    // runs the import, and afterwards reports through NeedRefreshData whether the
                    // form must be refreshed.
                    ImportManager manager = new ImportManager(true, filter);

                    // Only the ELMID branch of ChoiceConcept sets the path, so this branch is
                    // taken only after the ELMID dialog was confirmed.
                    if (!StringHelper.IsNullOrEmpty(_importFilePath))
                    {
                        SelectionParameter selectionParameter = new SelectionParameter();
                        selectionParameter.Filter = new FilterBase();
                        selectionParameter.Filter.DefaultFilterSettings = filter;

                        IEFormParameters importForm = new IEFormParameters();
                        importForm.FilePath = IECommand._importFilePath;
                        importForm.Selection = selectionParameter;
                        importForm.LaunchMode = LaunchMode.Launcher;
                        importForm.Concept = Concept.Elmid;

                        // This fixed task id replaces the Guid.Empty that ChoiceConcept set for
                        // ELMID, so the TaskPVInstance below does get a TaskPV.
                        elementTaskId = new Guid("6C2B7662-CEDE-4A4B-8D13-4C94F98340AD");

                        // The launcher form gets the manager's visual communication and the active
                        // sheet lookup, and receives its settings through SetParam on the proxy
                        // instance.
                        importForm.VisualCommunication = manager.ImportVisualCommunication;
                        importForm.LookupActiveSheet = entityForm.InternalPVModule.LookupActiveSheet;
                        ((UIFormBase)(UIFormProxy<WizardImportFormProxy>.Instance).GetInstance()).SetParam(importForm);
                    }
                    else
                    {
                        // The wizard is constructed with the manager's visual communication, the
                        // chosen concept, the filter and the active sheet lookup.
                        WizardImportForm wizardImportForm = new WizardImportForm(manager.ImportVisualCommunication, conceptId, filter, entityForm.InternalPVModule.LookupActiveSheet);
                    }

                    TaskPVInstance taskPVInstance = new TaskPVInstance();
                    // For a Concept parameter the id stays empty and the instance carries no
                    // TaskPV; for an ImportKind it carries the mapped task id.
                    if (!elementTaskId.IsNullOrEmpty())
                    {
                        taskPVInstance.TaskPV = new TaskPV() { Id = elementTaskId };
                    }

                    // Runs the import with a null argument and a fresh BusinessResult; that result
                    // is not read here.
                    manager.Execute(taskPVInstance, (object)null, new BusinessResult());

                    // Uses the concept, the SPE_ZNT flag and the manager's NeedRefreshData to
                    // decide what to show and refresh.
                    TreatmentAfterImport(conceptId, needDisplayingMessageForSPE_ZNT, entityForm, manager);
                }
            }
        }

        /// <summary>
        /// Returns true to cancel only when the concept is ActionPlot, the form is a cadastral
        /// plot, plot or islet input form, the current module already has map object views, and the
        /// user answers Cancel to the confirmation; in every other case the incoming userCancel is
        /// returned unchanged. For example, an InputPlotForm with no map views returns the input
        /// without asking.
        /// </summary>
        private static bool TreatmentBeforeImport(ExecutedRoutedEventArgs e, UIEntityForm.UIEntityForm entityForm, bool userCancel)
        {
            // Unboxes the command parameter as a Concept; the caller runs this before it looks at
            // the parameter's type.
            if ((Concept)e.Parameter == Concept.ActionPlot)
            {
                if (entityForm is InputCadastralPlotForm || entityForm is InputPlotForm || entityForm is InputIsletForm)
                {
                    // The confirmation is shown only when the views collection is not null or
                    // empty, thanks to short-circuit evaluation; with no views the user is not
                    // asked.
                    if (!entityForm.InternalPVModule.CurrentModule.CurrentIMapObjectViews.IsNullOrEmpty()
                        && DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ConfirmImportCadastralPlot")) == MessageBoxResult.Cancel)
                    {
                        userCancel = true;
                    }
                }
            }
            return userCancel;
        }

        /// <summary>
        /// The information message depends only on pacMessSPE and is shown even when no refresh is
        /// needed; the refreshes run only when the manager set NeedRefreshData.
        /// </summary>
        private static void TreatmentAfterImport(Concept conceptId, bool pacMessSPE, UIEntityForm.UIEntityForm entityForm, ImportManager manager)
        {
            if (pacMessSPE)
                DialogBox.ShowInformation(ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ImportMessSPE_ZNTRecalc"));

            if (manager.NeedRefreshData)
            {
                // This branch relies on the form being an InputPlotForm, since the as-cast yields
                // null for any other form type and RefreshIntra would then be called on null.
                if (conceptId == Concept.PlotInputTillage)
                {
                    (entityForm as Lanlavik.PV.Core.Parcels.Plot.InputPlotForm).RefreshIntra();
                }
                else
                {
                    // For a Map import the data is refreshed first and then the map, in that
                    // order.
                    entityForm.RefreshData();

                    if (conceptId == Concept.Map)
                        entityForm.RefreshMapAfterImport();
                }

            }
        }

        /// <summary>
        /// Translates an ImportKind into a concept and a task id through the ref arguments. Some
        /// kinds also query the import service to decide whether the SPE_ZNT recalculation message
        /// is shown after import. It returns true for every kind except ELMID, whose result follows
        /// the farm-group check and the dialog. An unmatched kind leaves all ref arguments
        /// unchanged and still returns true.
        /// </summary>
        private static bool ChoiceConcept(ExecutedRoutedEventArgs e, ref Guid importId, ref Concept conceptId, ref bool needDisplayingMessageForSPE_ZNT, DefaultFilterSettings filter)
        {
            switch ((ImportKind)e.Parameter)
            {
                case ImportKind.ActionPac:
                    conceptId = Concept.Action;
                    importId = new Guid("CCA3DA3E-3765-4AE7-8988-9A358D977C50");
                    // These kinds use a boolean existence query: if the service reports true for
                    // the filter, the message is flagged.
                    if (ServiceProviderHelper<IImportService>.Instance.GetFarmWithCalculatedSPEZNTExistance(filter).Value) needDisplayingMessageForSPE_ZNT = true;
                    break;
                case ImportKind.IntraPlotPac:
                    conceptId = Concept.Parcel;
                    importId = new Guid("623776D8-3E87-41D2-9EF9-E6DDC8046667");
                    // These kinds use a list query instead, and the message is flagged when the
                    // returned list has at least one entry; an empty list leaves the flag false.
                    if (ServiceProviderHelper<IImportService>.Instance.GetFarmWithPacageWithSPECacl(filter).Value.Count > 0) needDisplayingMessageForSPE_ZNT = true;
                    break;
                case ImportKind.FarmPac:
                    conceptId = Concept.Action;
                    importId = new Guid("F530004F-304D-4226-89EA-38F54E7BDC07");
                    // Kinds without a service query never set the flag, so it keeps the caller's
                    // value, which starts as false.
                    break;
                case ImportKind.IntraPAC_IntraSecteurPAC:
                    conceptId = Concept.Parcel_With_Packages;
                    importId = new Guid("A173DF53-06FF-49B2-9D0E-5D9EE05CCBF0");
                    break;
                case ImportKind.ActionASC:
                    conceptId = Concept.Action;
                    importId = new Guid("A86022CF-7393-4928-8869-4CBFE1370353");
                    break;
                case ImportKind.ActionPacWithPacKp:
                    conceptId = Concept.Action;
                    importId = new Guid("F11BB8C7-9029-4364-85FD-2CC10C8E1C04");
                    if (ServiceProviderHelper<IImportService>.Instance.GetFarmWithCalculatedSPEZNTExistance(filter).Value) needDisplayingMessageForSPE_ZNT = true;
                    break;
                case ImportKind.FarmAsc:
                    conceptId = Concept.Parcel_With_Packages;
                    importId = new Guid("71F518A4-9423-4C8F-AD24-2C62DAF1BE7E");
                    break;
                case ImportKind.FarmInfo:
                    conceptId = Concept.Action;
                    importId = new Guid("A3AD4B4B-0761-4C70-BDF8-3E0432F72912");
                    break;
                case ImportKind.IntraPAC_IntraSecteurPAC_ASC:
                    conceptId = Concept.Parcel_With_Packages;
                    importId = new Guid("36AD072F-4723-4531-A998-D15C9BE805D1");
                    break;
                case ImportKind.Owner:
                    conceptId = Concept.ActionPlot;
                    importId = new Guid("71601777-367B-4509-8E73-3FE48FAA2C0E");
                    break;
                case ImportKind.ReferenceData:
                    conceptId = Concept.Map;
                    importId = new Guid("D94D7EAF-3C4B-4408-8320-5CB736541EC5");
                    break;
                case ImportKind.Meteorological:
                    conceptId = Concept.Map;
                    importId = new Guid("807454C1-A43E-4F9B-993F-05077335B5DF");
                    break;
                case ImportKind.FarmInformationPlots_OADFertilizingIssue:
                    conceptId = Concept.ActionPlot;
                    importId = new Guid("3FF7C2FD-D9BD-4AF1-A6F9-01706D1DB347");
                    break;
                case ImportKind.XmlPAC_Generic:
                    conceptId = Concept.ActionPlot;
                    importId = new Guid("4A113CAF-BD36-435F-BEF2-147C6DB3F94F");
                    break;
                case ImportKind.XmlPAC_Generic_Kupuna:
                    conceptId = Concept.ActionPlot;
                    importId = new Guid("FA980935-3CE9-40E3-9FFF-0287388BCACB");
                    break;
                case ImportKind.XmlBIO:
                    conceptId = Concept.Action;
                    importId = new Guid("660AECB1-C79A-4503-8C84-8D96856393AD");
                    if (ServiceProviderHelper<IImportService>.Instance.GetFarmWithPacageWithSPECacl(filter).Value.Count > 0) needDisplayingMessageForSPE_ZNT = true;
                    break;
                case ImportKind.ALRARIXFarm:
                    conceptId = Concept.Third;
                    importId = new Guid("8B6A40B9-1CDB-4EC7-91BE-9680E1C60B91");
                    break;
                case ImportKind.ALRARIXPlot:
                    conceptId = Concept.Third;
                    importId = new Guid("A1B9C3F0-436B-42B9-8F17-43C077419BB3");
                    break;
                case ImportKind.ActionWithIntraPlot:
                    conceptId = Concept.Parcel;
                    importId = new Guid("41dcc24e-06ff-4d0a-a680-282f3f0e8b9b");
                    if (ServiceProviderHelper<IImportService>.Instance.GetFarmWithPacageWithSPECacl(filter).Value.Count > 0) needDisplayingMessageForSPE_ZNT = true;
                    break;
                case ImportKind.IntraPlotData:
                    conceptId = Concept.PlotInputTillage;
                    importId = new Guid("00EC4A69-DD2D-4593-81C2-019781D2CCB8");
                    break;
                case ImportKind.InvoiceInformation:
                    conceptId = Concept.Invoice;
                    importId = new Guid("101DACBD-4DD5-48D6-8ACE-D08D85A0A08B");
                    break;
                case ImportKind.IntraPlotValorizations:
                    conceptId = Concept.Invoice;
                    importId = new Guid("C236D80C-E85B-49E6-8364-A5691938F094");
                    break;
                case ImportKind.BillComputerGenerated:
                    conceptId = Concept.Action;
                    importId = new Guid("0738CCC9-CC7A-446D-AF1D-B1F5D6A0250E");
                    if (ServiceProviderHelper<IImportService>.Instance.GetFarmWithCalculatedSPEZNTExistance(filter).Value) needDisplayingMessageForSPE_ZNT = true;
                    break;
                case ImportKind.SYCLAProductCatalog:
                    conceptId = Concept.ActionInput;
                    importId = new Guid("38b254d0-78ee-491c-b46c-f6153c842c87");
                    break;
                case ImportKind.SYCLAdataTranslation:
                    conceptId = Concept.ActionInput;
                    importId = new Guid("B3BB6515-4CF3-4D76-A52C-2FD37D669314");
                    if (ServiceProviderHelper<IImportService>.Instance.GetFarmWithCalculatedSPEZNTExistance(filter).Value) needDisplayingMessageForSPE_ZNT = true;
                    break;
                case ImportKind.BillComputerGeneratedFull:
                    conceptId = Concept.ActionInput;
                    importId = new Guid("311D72E8-1523-42F2-9DF2-588D98F687C2");
                    break;
                // ELMID has no task id here; the caller sets one after it sees the file path
                // stored by this branch.
                case ImportKind.ELMID:
                    conceptId = Concept.Map;
                    importId = Guid.Empty;

                    // When the filter covers more than one farm group, an information message is
                    // shown and the import stops with false.
                    if (IECommand.CheckFarmGroupsOnImport(filter))
                    {
                        UIForm elmidFormUI = (UIForm)UIFormProxy<ElmidFormProxy>.Instance.GetInstance();

                        // Only an OK result stores the selected path and returns true; any other
                        // dialog result returns false, and the caller then ends the import.
                        if (elmidFormUI.ShowDialog(false, DialogHostButton.None) == Lanlavik.Windows.DialogResult.OK)
                        {
                            // Storing the path here is what switches the caller onto the launcher
                            // path.
                            _importFilePath = ElmidForm.GetImportFilePath();
                            elmidFormUI.Dispose();
                            return true;
                        }
                        else
                            return false;
                    }
                    else return false;

                case ImportKind.ActionXmlPac:
                    conceptId = Concept.Action;
                    importId = new Guid("13473EC7-DC53-48D7-86F8-475A70E2636E");
                    break;
                case ImportKind.FarmXmlPac:
                    conceptId = Concept.Action;
                    importId = new Guid("2F7A8B50-BA1B-4237-A1D6-D7EDA7584E78");
                    break;
                // Leaves the concept as Concept.None and the id as Guid.Empty when the caller
                // passed those defaults.
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Returns false, after showing a message, only when FarmGroupIds is non-null and has two
        /// or more entries; a null list or one with zero or one entry passes.
        /// </summary>
        internal static bool CheckFarmGroupsOnImport(DefaultFilterSettings filter)
        {
            if ( filter.FarmGroupIds != null &&  filter.FarmGroupIds.Count > 1)
            {
                DialogBox.ShowInformation(ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ImportMessELMIDFarmGroup"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true to stop the import after showing a warning. The farm-group rule applies
        /// first: for invoice or valorization kinds with function "127", for ActionInput with "239"
        /// or "183" plus "127", and for PlotInputTillage with "127", more than one farm group stops
        /// the import. Next come the empty-farm rules for PlotInputTillage with "19" and for
        /// ActionInput with "183". For example, InvoiceInformation with right "127" and two farm
        /// groups shows the invoice warning.
        /// </summary>
        private static bool GetChoiceUserForContinue(Concept paramConcept, ImportKind importKind, DefaultFilterSettings filter)
        {
            // A right counts as granted when its RightType is anything other than None. On the
            // Concept-parameter path importKind is None, so only the concept clauses can match
            // there.
            if (((importKind == ImportKind.InvoiceInformation || importKind == ImportKind.IntraPlotValorizations) && FunctionManager.Instance.GetFunction("127").RightType != Rights.RightType.None)
                || (paramConcept == Concept.ActionInput && (FunctionManager.Instance.GetFunction("239").RightType != Rights.RightType.None || FunctionManager.Instance.GetFunction("183").RightType != Rights.RightType.None) && FunctionManager.Instance.GetFunction("127").RightType != Rights.RightType.None)
                || (paramConcept == Concept.PlotInputTillage && FunctionManager.Instance.GetFunction("127").RightType != Rights.RightType.None))
            {
                // Unlike CheckFarmGroupsOnImport, this reads FarmGroupIds.Count directly.
                if (filter.FarmGroupIds.Count > 1)
                {
                    string message;
                    // The message is chosen in this order: invoice by concept or kind, then plot
                    // input tillage, then action for all other cases.
                    if (paramConcept == Concept.Invoice || importKind == ImportKind.InvoiceInformation)
                    {
                        message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ImportInvoiceFarmGroup");
                    }
                    else if (paramConcept == Concept.PlotInputTillage)
                    {
                        message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ImportIntraPlotDataSourceFarmGroup");
                    }
                    else
                    {
                        message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ImportActionFarmGroup");
                    }
                    DialogBox.Warning(message);
                    return true;
                }
            }
            // Checked only after the farm-group rule, so a filter with several farm groups gets
            // the farm-group warning instead of this one.
            if (paramConcept == Concept.PlotInputTillage && FunctionManager.Instance.GetFunction("19").RightType != Rights.RightType.None && filter.FarmIds.IsNullOrEmpty())
            {
                DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ImportIntraPlotDataSourceNoFarmInFilter"));
                return true;
            }
            // The ActionInput empty-farm check depends on right "183" alone, unlike the farm-group
            // clause, which also needs "127".
            if (paramConcept == Concept.ActionInput && FunctionManager.Instance.GetFunction("183").RightType != Rights.RightType.None && filter.FarmIds.IsNullOrEmpty())
            {
                DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ImportActionNoFarmInFilter"));
                return true;
            }
            return false;
        }

        /// <summary>
        /// The command parameter is expected to be either a Concept or an ExportKind, which picks a
        /// concept, an export id and in some cases a farm list.
        /// </summary>
        public static readonly RoutedCommand ExportWizardCommand = new RoutedCommand();

        /// <summary>
        /// Saves the form's format state and the form, builds a SelectionParameter from the
        /// module's filter, selection and active sheet, hands the parameters to WizardExportForm,
        /// and runs ExportManager on a TaskPV whose id is ExportId. GenericXMLPAC exports are also
        /// tracked through a user info report and a telemetry event.
        /// </summary>
        private static void ExportWizardCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource is UIEntityForm.UIEntityForm)
            {
                UIEntityForm.UIEntityForm entityForm = (UIEntityForm.UIEntityForm)e.OriginalSource;
                // The format state is saved before Save is tried, so it is kept even when the save
                // fails and the export does not start.
                entityForm.FormatStateManager.SaveFormatState();
                if (entityForm.Save())
                {
                    SelectionParameter selectionParameter = new SelectionParameter();
                    IEFormParameters exportFormParameters = new IEFormParameters();

                    exportFormParameters.LaunchMode = LaunchMode.Launcher;

                    // The module's business filter is preferred; if it is null, the module's
                    // DefaultFilter is wrapped in a new FilterBase.
                    FilterBase currentFilter = entityForm.InternalPVModule.GetBusinessFilter();
                    if (currentFilter != null)
                    {
                        selectionParameter.Filter = currentFilter;
                    }
                    else
                    {
                        FilterBase filterBase = new FilterBase();
                        filterBase.DefaultFilterSettings = entityForm.InternalPVModule.DefaultFilter;
                        selectionParameter.Filter = filterBase;
                    }

                    if (e.Parameter is Concept)
                    {
                        // For a Concept parameter only the concept is set; ExportId is assigned
                        // only in the ExportKind branch.
                        exportFormParameters.Concept = (Concept)e.Parameter;
                    }
                    else if (e.Parameter is ExportKind)
                    {
                        // Must run after Filter is assigned above, because some export kinds write
                        // into selectionParameter.Filter.DefaultFilterSettings.
                        IntializedParameterExportSpecific(e, selectionParameter, exportFormParameters);
                    }
                    // The current module is expected to implement IPVModule; the as-cast would
                    // otherwise give null here.
                    selectionParameter.SelectedIds = (entityForm.CurrentModule as IPVModule).GetSelectedIds();
                    selectionParameter.SelectedConcept = (entityForm.CurrentModule as IPVModule).GetSelectedConcept();

                    SetSelectionParametersFromSheet(selectionParameter, entityForm);

                    exportFormParameters.Selection = selectionParameter;

                    ExportManager exportManager = new ExportManager(true);
                    exportFormParameters.VisualCommunication = exportManager.ExportVisualCommunication;
                    // The wizard receives the complete parameters, including the manager's visual
                    // communication, before Execute is called.
                    new WizardExportForm().SetParam(exportFormParameters);

                    // A fresh id ties the user info report started before the export to the
                    // history loaded after it.
                    Guid consoleId = Guid.NewGuid();
                    bool isGenericXmlPac = e.Parameter is ExportKind && (ExportKind)e.Parameter == ExportKind.GenericXMLPAC;
                    if (isGenericXmlPac)
                    {
                        exportManager.StartUserInfoReport((ExportKind)e.Parameter, consoleId);
                    }

                    // The TaskPV id is whatever ExportId holds after the branches above.
                    exportManager.Execute(new TaskPVInstance() { TaskPV = new TaskPV { Id = exportFormParameters.ExportId } }, null, new BusinessResult());

                    if (isGenericXmlPac)
                    {
                        // Success is reported when the history holds at least one farm id, Failed
                        // otherwise; for three exported farms the event carries "Success" and "3",
                        // formatted in the current culture.
                        ExportHistory history = ExportManager.LoadExportHistory(consoleId);
                        TraceEventParameters tep = new TraceEventParameters();
                        tep.SetProperty("ExportState", history.FarmIds.Count > 0 ? "Success" : "Failed");
                        tep.SetProperty("ExportedFarmNumber", history.FarmIds.Count.ToString(CultureInfo.CurrentCulture));
                        tep.SetProperty("ExportedFarmIds", history.FarmIds);
                        Diagnostics.Trace.TrackEvent("Export.XmlPAC", tep);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the active sheet's id and name when the module has one; otherwise SheetId and
        /// SheetName are left as they were.
        /// </summary>
        static void SetSelectionParametersFromSheet(SelectionParameter selectionParameter, UIEntityForm.UIEntityForm entityForm)
        {
            if ((entityForm.CurrentModule as IPVModule).LookupActiveSheet is not null)
            {
                selectionParameter.SheetId = (entityForm.CurrentModule as IPVModule).LookupActiveSheet.Id;
                selectionParameter.SheetName = (entityForm.CurrentModule as IPVModule).LookupActiveSheet.Name;
            }
        }

        /// <summary>
        /// Sets the concept and export id for each known ExportKind. Three kinds also replace the
        /// filter's farm ids with the current user's farms loaded through ILoadThirdService. An
        /// unknown kind leaves Concept and ExportId untouched.
        /// </summary>
        private static void IntializedParameterExportSpecific(ExecutedRoutedEventArgs e, SelectionParameter selectionParameter, IEFormParameters exportFormParameters)
        {
            switch ((ExportKind)e.Parameter)
            {
                case ExportKind.PARC_ASC_InputActions:
                    exportFormParameters.Concept = Concept.Action;
                    exportFormParameters.ExportId = new Guid("F439E077-528C-44F8-A4D4-3DCCD380DC70");
                    break;
                case ExportKind.GenericXMLPAC:
                    exportFormParameters.Concept = Concept.Parcel;
                    exportFormParameters.ExportId = new Guid("49A9AB75-C5C9-4BF3-810A-31B10A0BC5EA");
                    break;
                case ExportKind.PARC_SC3_PRO:
                    exportFormParameters.Concept = Concept.Action;
                    exportFormParameters.ExportId = new Guid("0D1F27D8-67EA-49E4-B489-CF5F42D13CDD");
                    //Only export TOP_FERTI_ORGANIQUE.OADFertilizingId = 'BF115F03-6814-4416-BCF4-8E567DB66820' in FILIERE_DECLA table.
                    selectionParameter.OADFertilizingId = new Guid("BF115F03-6814-4416-BCF4-8E567DB66820");
                    BusinessResult Resdfg;
                    // Overwrites any farm selection the filter already had with the current user's
                    // farm ids.
                    selectionParameter.Filter.DefaultFilterSettings.FarmIds = ServiceProviderHelper<ILoadThirdService>.Instance.LoadCurrentUserFarmIds(out Resdfg);
                    break;
                case ExportKind.PARC_ASC_InputWorkPlan:
                    exportFormParameters.Concept = Concept.Parcel;
                    exportFormParameters.ExportId = new Guid("420FFB33-9ABA-4419-B0CD-0AC77039FF96");
                    break;
                case ExportKind.PARC_ASC_OutputFarmExploitation:
                    exportFormParameters.Concept = Concept.Action;
                    exportFormParameters.ExportId = new Guid("6437E8DE-4E16-488C-AD85-4D13C64413BB");
                    break;
                case ExportKind.PAC_Resultats_Parcelles:
                    exportFormParameters.Concept = Concept.Action;
                    exportFormParameters.ExportId = new Guid("FDE2AA5B-9E11-4714-8553-93EFD14496A6");
                    BusinessResult Resdfg2;
                    // Same farm-id replacement as for PARC_SC3_PRO.
                    selectionParameter.Filter.DefaultFilterSettings.FarmIds = ServiceProviderHelper<ILoadThirdService>.Instance.LoadCurrentUserFarmIds(out Resdfg2);
                    break;
                case ExportKind.PAC_Resultats_Parcelles_Cultures:
                    exportFormParameters.Concept = Concept.Parcel;
                    exportFormParameters.ExportId = new Guid("DE5A548F-E3A3-41DD-A15C-45F5FE7A774D");
                    BusinessResult Resdfg3;
                    // Same farm-id replacement, here for the per-culture results export.
                    selectionParameter.Filter.DefaultFilterSettings.FarmIds = ServiceProviderHelper<ILoadThirdService>.Instance.LoadCurrentUserFarmIds(out Resdfg3);
                    break;
                case ExportKind.PAC_Concordance_Cultures:
                    exportFormParameters.Concept = Concept.Action;
                    exportFormParameters.ExportId = new Guid("4DC046F9-84F4-43E9-94B1-0CA4D2AB254B");
                    break;
                case ExportKind.PAC_Resultats_ozzl:
                    exportFormParameters.Concept = Concept.Action;
                    exportFormParameters.ExportId = new Guid("04869c04-b38a-4fe0-9c63-e932512c2b01");
                    break;
                case ExportKind.PAC_BIO:
                    exportFormParameters.Concept = Concept.Action;
                    exportFormParameters.ExportId = new Guid("53E6C0DB-A34E-4159-B0D8-FDD751550B8D");
                    break;
                case ExportKind.PAC_Intra_Parcelles:
                    exportFormParameters.Concept = Concept.Action;
                    exportFormParameters.ExportId = new Guid("7A22CC13-B2E7-464F-97D9-D9309B2D9E66");
                    break;
                case ExportKind.ExportPlotElmid:
                    // The only export kinds mapped to the Map and Weather concepts.
                    exportFormParameters.Concept = Concept.Map;
                    exportFormParameters.ExportId = new Guid("56A68E83-977D-4472-B767-E4F161688512");
                    break;
                case ExportKind.ExportMeteo:
                    exportFormParameters.Concept = Concept.Weather;
                    exportFormParameters.ExportId = new Guid("BFBDDB64-2DAB-4039-A9A4-F3D5769C37FE");
                    break;
                default:
                    break;
            }
        }
    }
}
