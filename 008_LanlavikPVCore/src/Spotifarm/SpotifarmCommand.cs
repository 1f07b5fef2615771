/*
 * Wires two main-window toolbar commands to Spotifarm: one connects and opens the browser, the
 * other removes the stored account configuration. Both go through one lazily created
 * SpotifarmManager held in a static field, and LogOff discards it so the next access builds a
 * fresh one. Register must run once the main window exists, since the bindings are added to it.
 * NotifyFromGenerateParcels and DisablePlotFormSender reach the open plot input form, if there is
 * one, to push plots to its SpotifarmSender or to detach that sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Spotifarm.Detail;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.ServiceModel;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.PV.UIContracts.Menus;
using PlotChange = Lanlavik.PV.Core.Spotifarm.Detail.PlotChange;

namespace Lanlavik.PV.Core.Spotifarm
{
    public static class SpotifarmCommand
    {
        /// <summary>
        /// Shared by every command handler; created on first Manager access and cleared by LogOff.
        /// </summary>
        private static SpotifarmManager _manager;

        #region Registration

        public static void Register()
        {
            var parent = ((System.Windows.Application)Lanlavik.Progiciel.Windows.Application.Current).MainWindow;

            parent.CommandBindings.Add(new CommandBinding(ToolBarAction.SpotifarmCommand, MainCommandExecuted, MainCommandCanExecute));
            parent.CommandBindings.Add(new CommandBinding(ToolBarAction.RemoveSpotifarmCommand, RemoveExecuted, RemoveCanExecute));
        }

        #endregion Registration

        #region Tracing

        private static void SendDiagnostic(Guid? farmGroupId)
        {
            var evtParams = new TraceEventParameters();
            evtParams.SetProperty("UserId", $"{ClientContextHelper.ClientContext.AuthenticatedUser.Id}");
            evtParams.SetProperty("ThirdUserKind", $"{PVContextManager.GetThirdUserKind()}");
            evtParams.SetProperty("FarmGroupId", $"{farmGroupId}");
            Trace.TrackEvent("SpotiFarmCommand", evtParams);
        }

        #endregion

        #region Manager

        public static SpotifarmManager Manager
        {
            get
            {
                // Building a SpotifarmManager loads the stored account through the service, so
                // this cost is paid on first access and again after each LogOff.
                if (_manager == null)
                {
                    _manager = new SpotifarmManager();
                }

                return _manager;
            }
        }
        #endregion Manager

        #region Main Command

        private static void MainCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ToolBarRightsManager.Instance.SpotifarmRightType != RightType.None;
        }

        private static void MainCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var manager = Manager;

            // Connect may show the login dialog; on false the command stops before tracing or
            // opening the browser.
            if (!manager.Connect()) return;

            SendDiagnostic(manager.FarmGroupId);

            manager.Client.OpenBrowser();
        }

        #endregion Main Command

        #region Removing

        /// <summary>
        /// Reading this creates the manager when the right is not None, because the &amp;&amp;
        /// short-circuits only when the right is None.
        /// </summary>
        public static bool IsConfigured => ToolBarRightsManager.Instance.SpotifarmRightType != RightType.None && Manager.IsConfigured;

        public static void NotifyFromGenerateParcels(DefaultFilterSettings defaultFilterSettings, LookupHarvestYearDataProvider hyProvider, LookupFarmDataProvider farmProvider)
        {
            // Does nothing unless a plot input form is open and its module still holds a sender.
            if (!InputPlotFormProxy.Instance.HasInstance()) return;

            var form = (InputPlotForm)InputPlotFormProxy.Instance.GetInstance();
            if (form?.Module?.SpotifarmSender == null) return;

            CompleteWithGenerateParcels(form.Module.SpotifarmSender, defaultFilterSettings, hyProvider, farmProvider);
        }

        private static void CompleteWithGenerateParcels(SpotifarmSender sender, DefaultFilterSettings defaultFilterSettings, LookupHarvestYearDataProvider hyProvider, LookupFarmDataProvider farmProvider)
        {
            // Loads only main plots that have a geometry, with the threshold ignored, so all of
            // the generated parcels are considered.
            var filter = new PlotFilter()
            {
                LoadingLevel = LoadingLevel.Extended,
                RespectThreshold = false,
                OnlyWithGeometry = true,
                PlotFilterSettings = new PlotFilterSettings()
                {
                    IsMainPlotVisible = 1,
                    IsSecondaryPlotVisible = 0,
                    IsTraceVisible = 0,
                    IsUndersownPlotVisible = 0
                },
                UnitConversionMode = UnitConversionMode.LoadActiveUnits,
                DefaultFilterSettings = defaultFilterSettings
            };
            var plots = ServiceProviderHelper<IInputPlotService>.Instance.LoadPlots(filter, PlotInfoLevels.Geometry, out _);
            // Plots with an empty MapObjectId are skipped; each remaining plot goes to Modify as
            // its own one-item list, paired with its sendable flag.
            foreach (var plot in plots.Value.Where(item => !item.MapObjectId.IsNullOrEmpty()))
            {
                var changes = SpotifarmSender.ComputePlot(plot, hyProvider.GetEntity(plot.PlotDescription.HarvestYearId).YearId, farmProvider.GetEntity(plot.PlotDescription.FarmId));
                sender.Modify(new List<(PlotChange, bool)> { (changes, SpotifarmSender.IsSendable(plot)) });
            }
        }

        private static void RemoveCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsConfigured;
        }

        private static void RemoveExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The account is removed first and the form's sender is nulled after, so an open plot
            // form stops pushing changes.
            Manager.RemoveConfiguration();
            DisablePlotFormSender();
        }

        /// <summary>
        /// The next Manager access builds a new manager, which reloads the account for the new
        /// session.
        /// </summary>
        public static void LogOff() => _manager = null;

        private static void DisablePlotFormSender()
        {
            if (!InputPlotFormProxy.Instance.HasInstance()) return;

            var form = (InputPlotForm)InputPlotFormProxy.Instance.GetInstance();
            form.Module.SpotifarmSender = null;
        }
        #endregion Removing
    }
}
