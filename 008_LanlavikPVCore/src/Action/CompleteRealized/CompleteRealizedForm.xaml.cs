/*
 * Dialog form that hosts a CompleteRealizedModule. The constructor adds Next and Cancel buttons,
 * obtains the module from the parent InputActionModule, initializes it, and subscribes the Loaded
 * and Closed handlers. Callers then pass realized actions to LoadData, which delegates to the
 * module and, on success, sets the surface column headers using the plot unit symbol. Next is
 * enabled only while the module's CanAssociate returns true; clicking it runs Complete and cancels
 * the dialog once no realized actions remain. On close, the open and close times and the module's
 * completion counters are sent together as one trace event.
 */
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace Lanlavik.PV.Core.Action.CompleteRealized
{
    /// <summary>
    /// Interaction logic for CompleteRealizedForm.xaml
    /// </summary>
    public partial class CompleteRealizedForm : UIForm
    {
        /// <summary>
        /// Typed view over InternalModule; the cast depends on the CompleteRealizedModule assigned
        /// in the constructor.
        /// </summary>
        public CompleteRealizedModule Module
        {
            get { return (CompleteRealizedModule)InternalModule; }
            private set { InternalModule = value; }
        }

        /// <summary>
        /// Registered with a default of Visibility.Visible, so the realized list shows unless
        /// something sets this property.
        /// </summary>
        public static readonly DependencyProperty RealizedActionsVisibilityProperty =
            DependencyProperty.Register("RealizedActionsVisibility", typeof(Visibility), typeof(CompleteRealizedForm), new PropertyMetadata(Visibility.Visible));

        public Visibility RealizedActionsVisibility
        {
            get { return (Visibility)GetValue(RealizedActionsVisibilityProperty); }
            set { SetValue(RealizedActionsVisibilityProperty, value); }
        }

        /// <summary>
        /// Changes the first specific button, which is the Next button because the constructor adds
        /// it first. Both arguments are resource keys: one is resolved as a string, the other as an
        /// image resource.
        /// </summary>
        public void SetNextButton(string contentResx, string iconResx)
        {
            this.SpecificButtonDescriptions[0].Content = ApplicationResources.Instance.GetString(contentResx);
            this.SpecificButtonDescriptions[0].Icon = (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource(iconResx);
        }

        public CompleteRealizedForm(InputActionModule actionModule)
        {
            InitializeComponent();
            // Users with rights on all actions get Read on the xShowAllAdvised control; all other
            // users get EntityRead.
            FunctionManager.SetOverrideRightType(this.xShowAllAdvised,
                                                InputActionModule.GetHasRightOnAllActions() ? Rights.RightType.Read : Rights.RightType.EntityRead);

            this.DefaultDialogHostButton = DialogHostButton.Ok;
            // Add order matters: Next must be at index 0, because SetNextButton edits
            // SpecificButtonDescriptions[0].
            this.SpecificButtonDescriptions.Add(new DialogButtonDescription
            {
                Button = DialogHostFlags.Next,
                Content = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.CompleteRealizedNext"),
                Icon = (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeFlecheDroite"),
            });
            this.SpecificButtonDescriptions.Add(new DialogButtonDescription
            {
                Button = DialogHostFlags.Cancel,
                Content = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.CompleteRealizedClose"),
                Icon = (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeAnnuler")
            });

            this.DialogButtonClick += CompleteRealizedForm_DialogButtonClick;

            // The module comes from the parent module's InstanceFor, and ParentModule is set
            // before OnInitialized so that initialization can already reach the parent.
            Module = actionModule.InstanceFor(CompleteRealizedModule.Description);
            Module.ParentModule = actionModule;
            Module.OnInitialized();

            // Loaded records the start time and Closed sends the trace event, so the event always
            // reports both timestamps.
            this.Loaded += CompleteRealizedForm_Loaded;
            this.Closed += CompleteRealizedForm_Closed;
        }

        private DateTime _openTimestamp;


        private void CompleteRealizedForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Taken in UTC so that it can be compared directly with the UTC close time in the
            // trace.
            this._openTimestamp = DateTime.UtcNow;
        }
        private void CompleteRealizedForm_Closed(object sender, EventArgs e)
        {
            // The "O" round-trip format used below keeps both timestamps in a fixed,
            // culture-independent ISO form.
            var closeTimestamp = DateTime.UtcNow;
            var eventType = "Lanlavik.PV.Core.Action.Split.CompleteRealizedForm.CompleteRealizedForm_Closed";
            var parameters = new TraceEventParameters();
            parameters.SetProperty("OpenTimestamp", this._openTimestamp.ToString("O"));
            parameters.SetProperty("CloseTimestamp", closeTimestamp.ToString("O"));
            // Counters are formatted with the invariant culture so the trace values do not depend
            // on the user's locale.
            parameters.SetProperty("CompletionCount", Module.CompletionCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
            parameters.SetProperty("MainCompletedCount", Module.MainCompletedCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
            parameters.SetProperty("MotivationCompletedCount", Module.MotivationCompletedCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
            parameters.SetProperty("WeatherCompletedCount", Module.WeatherCompletedCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
            parameters.SetProperty("DocumentsCompletedCount", Module.DocumentsCompletedCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
            parameters.SetProperty("EquipmentsCompletedCount", Module.EquipmentsCompletedCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
            parameters.SetProperty("ThirdsCompletedCount", Module.ThirdsCompletedCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
            parameters.SetProperty("SuppliesCompletedCount", Module.SuppliesCompletedCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
            parameters.SetProperty("HarvestsCompletedCount", Module.HarvestsCompletedCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Trace.TrackEvent(eventType, parameters);
        }

        public Lanlavik.Data.BusinessResult LoadData(IReadOnlyList<Common.Action.Action> realizeds)
        {
            // If the module fails to load, its result is returned unchanged and the column headers
            // are not touched.
            var bussRes = Module.LoadData(realizeds);
            if (!bussRes.IsSuccess)
            {
                return bussRes;
            }
            // The resource text is formatted with the plot unit symbol, and the same header is
            // applied to both the realized and planned grids.
            var headerSurface = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.SurfaceWithUnit", Module.PlotUnit.Symbol);
            xRealizedActions.xSurfaceColumn.Header = headerSurface;
            xPlannedActions.xSurfaceColumn.Header = headerSurface;

            return bussRes;
        }

        protected override bool OnCustomButtonCanExecuteOverride(DialogHostFlags button)
        {
            switch (button)
            {
                case DialogHostFlags.Next:
                    // Next stays disabled until the module reports that it can associate actions.
                    return Module.CanAssociate();

                case DialogHostFlags.Cancel:
                   // Cancel is always enabled.
                   return true;

                default:
                    return base.OnCustomButtonCanExecuteOverride(button);
            }
        }

        private void CompleteRealizedForm_DialogButtonClick(object sender, DialogHostButtonClickEventArgs e)
        {
            switch (e.Action)
            {
                case DialogHostFlags.Next:
                    Module.Complete();
                    // Once Complete leaves no realized actions, the dialog closes as Cancel.
                    // Otherwise the DialogResult is left as the host set it.
                    if (Module.CurrentItem.RealizedActions.Count == 0)
                    {
                        e.DialogResult = Windows.DialogResult.Cancel;
                    }
                    break;
                case DialogHostFlags.Cancel:
                    // Closing the dialog also ends with a Cancel result.
                    e.DialogResult = Windows.DialogResult.Cancel;
                    break;
            }
        }
    }
}
