/*
 * Drives a dialog that splits an action across its plots. The constructor adds two custom buttons
 * and builds a SplitActionModule from the passed state, and LoadData fills the module and labels
 * the surface column. Each "next" click asks the module to split off the selected plots. The
 * dialog closes on the close button, or once a successful split leaves a single plot. Loaded and
 * Closed bracket the dialog's lifetime, so closing sends one trace event with its origin, open and
 * close times, and the number of new actions.
 */
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action.SelectedPlot;
using Lanlavik.PV.Core.Settings.InputDefaultFilterSettings;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Input;
using Lanlavik.Progiciel.Windows;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Action.Split
{
    /// <summary>
    /// Logique d'interaction pour le split des actions
    /// </summary>
    public partial class SplitActionForm : Progiciel.Windows.UIForm
    {
        /// <summary>
        /// Hides the base Module with a typed view of InternalModule. The getter casts, so it only
        /// works while InternalModule holds a SplitActionModule, which the constructor sets.
        /// </summary>
        public new SplitActionModule Module
        {
            get => (SplitActionModule)InternalModule; 
            private set => InternalModule = value;
        }

        public SplitActionForm(Lanlavik.State actionModuleState = null)
        {
            InitializeComponent();

            DefaultDialogHostButton = DialogHostButton.CloseButton;
            SpecificButtonDescriptions.Add(
                new DialogButtonDescription
                {
                    Button = DialogHostFlags.CustomButton1,
                    Content = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.SplitNext"),
                    Icon = (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeFlecheDroite")
                });
            SpecificButtonDescriptions.Add(
                new DialogButtonDescription
                {
                    Button = DialogHostFlags.CustomButton2,
                    Content = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.SplitClose"),
                    Icon = (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeAnnuler")
                });
            DialogButtonClick += SplitActionForm_DialogButtonClick;

            // The module is created and initialized here, before LoadData or any button handler
            // can reach Module, since all of them read it.
            Module = new SplitActionModule(actionModuleState);
            Module.OnInitialized();

            xSelectedPlots.AllDecimalsSurfaceFormat = ActionSelectedPlotsHelper.AllDecimalsSurfaceFormat;

            Loaded += SplitActionForm_Loaded;
            Closed += SplitActionForm_Closed;
        }

        /// <summary>
        /// Set when the form loads. If Loaded never fires, the trace reports the default DateTime
        /// value.
        /// </summary>
        DateTime _openTimestamp;
        private void SplitActionForm_Loaded(object sender, RoutedEventArgs e)
        {
            _openTimestamp = DateTime.UtcNow;
        }

        private void SplitActionForm_Closed(object sender, EventArgs e)
        {
            var closeTimestamp = DateTime.UtcNow;

            TraceEventParameters parameters = new TraceEventParameters();
            string origin;
            // Origin takes the first active state in this order, so a module with both states
            // active is reported as InputPlotModule. With neither state active, it falls back to
            // InputActionForm.
            if (Module.States.IsActive(CommonStates.OpenFromPlotState))
            {
                origin = "InputPlotModule";
            }
            else if (Module.States.IsActive(CommonStates.OpenFromFertiPlot))
            {
                origin = "InputFertiModule";
            }
            else
            {
                origin = "InputActionForm";
            }
            parameters.SetProperty("Origin", origin);
            // The "O" round-trip format keeps the full date, time and kind. Invariant formatting
            // keeps the count independent of the current culture.
            parameters.SetProperty("OpenTimestamp", _openTimestamp.ToString("O"));
            parameters.SetProperty("CloseTimestamp", closeTimestamp.ToString("O"));
            parameters.SetProperty("NewActionsCount", FormattableString.Invariant($"{Module.NewActions.Count}"));

            Trace.TrackEvent(GetType().FullName + "." + nameof(SplitActionForm_Closed), parameters);
        }

        public BusinessResult LoadData(Guid actionId, DefaultFilterSettings defaultFilter)
        {
            // On failure the module result is returned before the header is touched, because the
            // header reads CurrentItem's surface unit.
            BusinessResult result = Module.LoadData(actionId, defaultFilter);
            if (!result.IsSuccess)
            {
                return result;
            }

            xSelectedPlots.xColumnWorkedSurface.Header = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.WorkedSurfaceWithUnit", Module.CurrentItem.SurfaceUnit.Symbol);

            return result;
        }

        protected override bool OnCustomButtonCanExecuteOverride(DialogHostFlags button)
        {
            switch (button)
            {
                case DialogHostFlags.CustomButton1:
                    // The split button is enabled only for a partial selection. With 3 plots,
                    // selecting 0 or all 3 disables it, while selecting 1 or 2 enables it.
                    return (Module.CurrentItem.Plots.SelectedItems.Count != 0) && (Module.CurrentItem.Plots.SelectedItems.Count != Module.CurrentItem.Plots.Count);
                case DialogHostFlags.CustomButton2:
                    return true;
                default:
                    return base.OnCustomButtonCanExecuteOverride(button);
            }
        }

        private void SplitActionForm_DialogButtonClick(object sender, DialogHostButtonClickEventArgs e)
        {
            switch (e.Action)
            {
                case DialogHostFlags.CustomButton1:
                    // The dialog stays open after a split so that further splits can follow. It
                    // closes only when Split reports success and exactly one plot remains on the
                    // current item.
                    if (Module.Split() && Module.CurrentItem.Plots.Count == 1)
                    {
                        e.DialogResult = DialogResult.Close;
                    }
                    break;
                case DialogHostFlags.CustomButton2:
                    e.DialogResult = DialogResult.Close;
                    break;
            }
        }
    }
}
