/*
 * Turns the input action form into a tracker view, with text-only display, no row adding and an
 * info control after the navigator. After each successful load it first applies pending tracker
 * notifications for the current user and harvest year, then launches diagnostics. Both are queued
 * on the current dispatcher at Loaded priority, so they run after pending layout and render work.
 */
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Core.Action.CompleteRealized;
using Lanlavik.PV.Core.Settings.InputDefaultFilterSettings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Tracker;
using Lanlavik.PV.Core.Action.CropCycleEnd;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Progiciel.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Lanlavik.Windows.Input;
using Lanlavik.Progiciel.Windows.Input;

namespace Lanlavik.PV.Core.Action.Tracker
{
    public class InputActionTrackerForm : InputActionForm
    {
        #region P.O.C.O.
        public InputActionTrackerForm()
        {
            Module.InitTrackerView();

            Name = "xInputActionTrackerForm";
            this.SetValue(UIFormatStateManager.IdProperty, Name);
            Title = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.TrackerFormTitle");

            OpenMode = UIEntityForm.OpenModeState.None;

            AllowedDisplayDataModes.Clear();
            // Clearing and then adding leaves Text as the only display mode the user can choose.
            AllowedDisplayDataModes.Add(DisplayDataModesAvailables.Text);

            // Replace balance infos at navigator position
            ElementsAfterNavigator.Add(new ActionTrackerInfoControl());
            // The exclusive-or flips the Add flag on the navigator buttons, which removes it when
            // it is set.
            Navigator.Buttons ^= NavigatorButtons.Add;

            Master.CanUserAddRows = false;
        }
        #endregion

        #region Load
        protected override bool LoadData()
        {
            if (!base.LoadData())
            {
                return false;
            }

            // AfterLoadData is started without waiting on it, so LoadData returns true while
            // notification handling and diagnostics are still queued.
            AfterLoadData();
            return true;
        }

        private async Task AfterLoadData()
        {
            await HandleNotifiedActions();
            await DispatchDiagnostics();
        }

        private Task HandleNotifiedActions()
        {
            Guid userId = ClientContext.Current.AuthenticatedUser.Id;
            Guid hyId = Module.DefaultFilterModule.CurrentEntity.HarvestYearId;
            // The single harvest year id goes through Yield and ToList to form the list argument
            // the service takes.
            var notifications = ServiceProviderHelper<ITrackerService>.Instance.Load(userId, hyId.Yield().ToList());

            Module.CheckBusinessResult(notifications);

            // With no notifications nothing is queued and a completed task is returned, so
            // diagnostics follow at once.
            if (notifications.Value.Count == 0)
            {
                return Task.CompletedTask;
            }

            return Dispatcher.CurrentDispatcher.BeginInvoke((System.Action)(() =>
            {
                // Only actions without pending edits (EditState.Nothing) are passed on. Both
                // follow-up steps take the oldest action date from the first notification.
                List<Lanlavik.PV.Common.Action.Action> actions = Module.CurrentItems .Where(item => item.EditState == Data.EditState.Nothing) .Select(item => item.Entity) .ToList();

                CompleteRealizedManager.Execute(Module, actions, notifications.Value[0].OldestActionDateUtc, false, false);
                CropCycleEndForm.Run(Module, actions, notifications.Value[0].OldestActionDateUtc);

                // The notifications for this user and harvest year are cleared only after both
                // steps have run.
                BusinessResult result = ServiceProviderHelper<ITrackerService>.Instance.Clear(userId, hyId);
                Module.CheckBusinessResult(result);

            }), DispatcherPriority.Loaded).Task;
        }
        #endregion

        #region Diagnostic events

        private Task DispatchDiagnostics()
        {
            return Dispatcher.CurrentDispatcher.BeginInvoke((System.Action)(() =>
            {
                Module.LaunchDiagnostics(CurrentDisplayDataMode);
            }), DispatcherPriority.Loaded).Task;
        }
        #endregion
    }
}
