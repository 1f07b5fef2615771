/*
 * Wires two routed commands of the main window to organism-mobility actions: one opens the
 * mobility wizard, the other runs a mobility synchronisation. RegisterCommands must run once the
 * main window exists, and each handler first checks that synchronisation is available. The wizard
 * handler asks to close all open forms; if they close, it saves pending third events and runs the
 * mobility manager locally. If they stay open and the current mode is Manager, the application
 * exits unless today's sync settings allow cancelling. On either branch it then rebuilds the main
 * window title from the information service.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Sync;
using Lanlavik.PV.Core.Third;
using Lanlavik.Progiciel.Windows;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Rights;
using Lanlavik.ServiceModel.Configuration;
using System.Linq;
using Application = Lanlavik.Progiciel.Windows.Application;
using Lanlavik.PV.UIContracts.Menus;

namespace Lanlavik.PV.Core.Mobility
{
    public class MobilityCommand
    {
        /// <summary>
        /// Private constructor: the class is used only through its static members.
        /// </summary>
        MobilityCommand() { }

        static void OrganismMobilityWizardCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            BusinessResult businessResult = new BusinessResult();

            if (!SyncAvailabilityManager.CheckSynchroAvailability(TaskPVKind.Sync, true))
                return;

            // Both branches continue to the title refresh at the end; only the failed availability
            // check returns early.
            if (ToolBarAction.TryCloseAllForms("Message.CloseOrganismMobilityModeForms"))
            {
                ThirdEventManager.SaveThirdEvents();

                var manager = new OrganismMobilityManager(true);

                // The wizard is built on the manager's own visual communication object; the form
                // stays hidden until its module raises NeedWizardStart.
                var wizard = new WizardOrganismMobilityForm(manager.OrganismMobilityVisualCommunication);
                // Runs after the wizard window has closed, and warns if the user's selection
                // included merged farm groups.
                wizard.FinishAction = () =>
                {
                    if (manager.HasSelectedMergedFarmGroups)
                        DialogBox.DialogBoxService.Warning("Core.Mobility.WizardOrganismMobilityForm.MergeFarmGroupsWarning");
                };

                // Only violations recorded so far count here; the information result is merged
                // into businessResult later in the method.
                if (!businessResult.HasViolations())
                    manager.Execute(null, new TaskPVParameters { TaskPVExecutionMode = TaskPVExecutionMode.Local }, businessResult);
            }
            else
            {
                if (OrganismMobilityModeManager.CurrentMode == OrganismMobilityMode.Manager)
                {
                    var settings = SyncAvailabilityManager.LoadSyncSettings(PVContextLevel.Third, PVContextManager.GetCurrentThirdUserId());

                    // Checked against today's date; if cancelling is not allowed, the user is told
                    // and the process ends with exit code 0.
                    if (!SyncAvailabilityManager.CanSynchroCancel(settings, DateTime.Now.Date))
                    {
                        DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Sync.Message.CloseGeofoliaMessage"), MessageBoxButton.OK);
                        System.Environment.Exit(0);
                    }
                }
            }

            if (PVContextManager.DefaultFilterSettings != null)
            {
                Guid? farmId = null;

                // A farm is passed only when the default filter holds exactly one farm; with zero
                // or several farms the title is requested with farmId null.
                if (PVContextManager.DefaultFilterSettings.FarmIds.Count == 1)
                    farmId = PVContextManager.DefaultFilterSettings.FarmIds.FirstOrDefault();

                var JobTitleResult = ServiceProviderHelper<IInformationService>.Instance.GetInformation(PVContextManager.DefaultFilterSettings.HarvestYearId, farmId);

                businessResult.Merge(JobTitleResult);

                // IsSuccess covers everything merged into businessResult so far, including any
                // violations from the manager run.
                if (businessResult.IsSuccess && JobTitleResult.Value != null)
                {
                    JobTitleResult.Value.CustomerKind = FunctionManagerClientHelper.GetSolutionCustomerKind();
                    JobTitleResult.Value.UserKind = FunctionManagerClientHelper.GetUserKind(FunctionManager.Instance);
                    JobTitleResult.Value.OrganismMobilityMode = OrganismMobilityModeManager.CurrentMode;
                    JobTitleResult.Value.PVContextLevel = PVContextManager.CurrentSettingMode;
                    // Picks the first installed "PV" client configuration whose type and name
                    // match the current service provider and whose default machine address is
                    // neither null nor empty; if none matches, ServiceUri becomes null.
                    JobTitleResult.Value.ServiceUri = ConfigurationDeployment.GetInstalledClientConfigurations("PV")
                    .Where(c => c.ConfigurationType.Equals(ServiceProvider.Instance.CurrentConfigurationType) && c.ConfigurationName.Equals(ServiceProvider.Instance.CurrentClientConfiguration) && c.DefaultMachineAddress != null && !c.DefaultMachineAddress.Equals(""))
                    .FirstOrDefault()?.DefaultMachineAddress;

                    Application.Current.MainWindowTitle = InformationHelper.GetTitle(JobTitleResult.Value, Application.Current.ApplicationVersion, InternalLicenceProvider.IsEmployeeMachine(true).Value);
                }
            }


        }

        static void OrganismMobilitySynchroCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!SyncAvailabilityManager.CheckSynchroAvailability(TaskPVKind.Sync, true))
                return;

            var parameters = new TaskPVParameters { TaskPVExecutionMode = TaskPVExecutionMode.Local };

            BusinessResult businessResult = new BusinessResult();
            
            // Runs the synchronisation locally; a failed availability check stops it before this
            // step.
            new OrganismeMobilityVisualManager().Execute(null, parameters, businessResult);
        }

        /// <summary>
        /// Binds each command on the main window, so the handlers receive these commands when they
        /// are routed through it; the main window must already exist.
        /// </summary>
        public static void RegisterCommands()
        {
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ToolBarAction.OrganismMobilityWizardCommand, OrganismMobilityWizardCommandExecuted));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ToolBarAction.OrganismMobilitySynchroCommand, OrganismMobilitySynchroCommandExecuted));
        }
    }
}
