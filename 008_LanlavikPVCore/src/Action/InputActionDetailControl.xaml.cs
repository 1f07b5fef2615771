/*
 * Code-behind for the detail view of an input action: it connects the view's data grids, tabs and
 * keyboard to an InputActionModule, and it opens the fertilizer coefficient dialog when the module
 * raises ShowFertilizerCoeffModale. The module is taken from the parent ContentPresenter when the
 * control first loads and is stored in Module, which the later handlers read. Unloaded detaches
 * the module's tab and cost-refresh handlers and Reloaded attaches them again, while the dialog
 * subscription follows DataContext changes instead. Tab switches are validated through the module,
 * and a previous-row copy into key columns of four grids is marked handled here.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Core.Economic.Action;
using Lanlavik.PV.Core.Video;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

using Microsoft.Windows.Controls;
using System.Windows.Input;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.Action.InputAction;
using Host = Lanlavik.Windows.Host;

namespace Lanlavik.PV.Core.Action
{
    public partial class InputActionDetailControl : UIControl
    {
        /// <summary>
        /// Set in the Loaded handler from the parent ContentPresenter's DataContext, not from this
        /// control's own DataContext; it stays null when that parent or context does not match, and
        /// the key, tab and unload handlers then do nothing.
        /// </summary>
        public InputActionModule Module { get; set; }

        #region Constructors
        public InputActionDetailControl()
            : base()
        {
            // InitializeComponent must run first so the x-named grid fields exist before their
            // events are hooked.
            InitializeComponent();
            // Each grid gets its own copy handler because each checks a different key column and
            // casts the row to a different view type.
            this.xActionPlotExtendedDataGrid.PreviousDataValueCopying += XActionPlotExtendedDataGrid_PreviousDataValueCopying;
            this.xSupplyDataGrid.PreviousDataValueCopying += XSupplyDataGrid_PreviousDataValueCopying;
            this.xThirdDataGrid.PreviousDataValueCopying += XThirdDataGrid_PreviousDataValueCopying;
            this.xEquipmentDataGrid.PreviousDataValueCopying += XEquipmentDataGrid_PreviousDataValueCopying; 
            // Loaded detaches itself after its first run; later loads go through
            // InputActionDetailControl_Reloaded, which Unloaded attaches.
            this.Loaded += InputActionDetailControl_Loaded;
            this.Unloaded += InputActionDetailControl_Unloaded;
            this.KeyDown += InputActionDetailControl_KeyDown;
            this.DataContextChanged += InputActionDetailControl_DataContextChanged;
        }
        #endregion

        /// <summary>
        /// Moves the fertilizer dialog subscription from the old context's module to the new one,
        /// so only the current module raises dialogs into this control. A context that is not an
        /// InputActionModule is cast as a ListView of ActionView and its Module is used, so any
        /// other context type fails the cast.
        /// </summary>
        private void InputActionDetailControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
            {
                if (e.OldValue is InputActionModule)
                {
                    ((InputActionModule)e.OldValue).ShowFertilizerCoeffModale -= InputActionDetailControl_ShowFertilizerCoeffModale;
                }
                else
                {
                    ((InputActionModule)((Lanlavik.Windows.Data.ListView<Action.InputAction.ActionView>)e.OldValue).Module).ShowFertilizerCoeffModale -= InputActionDetailControl_ShowFertilizerCoeffModale;
                }
            }

            if (e.NewValue != null)
            {
                if (e.NewValue is InputActionModule)
                {
                    ((InputActionModule)e.NewValue).ShowFertilizerCoeffModale += InputActionDetailControl_ShowFertilizerCoeffModale; 
                }
                else
                {
                    ((InputActionModule)((Lanlavik.Windows.Data.ListView<Action.InputAction.ActionView>)e.NewValue).Module).ShowFertilizerCoeffModale += InputActionDetailControl_ShowFertilizerCoeffModale; 
                }
            }
        }

        /// <summary>
        /// Opens the fertilizer coefficient dialog modally for e.Action. Access is Validation
        /// unless the supply grid is read-only, where it becomes AccessAllowed. The state passed is
        /// OpenFromFertiPlot if active, else OpenFromPlotState if active, else null, so
        /// OpenFromFertiPlot wins when both are active.
        /// </summary>
        private void InputActionDetailControl_ShowFertilizerCoeffModale(object sender, FertilizerCoeffEventArgs e)
        {
            State fertilizerCoeffForm = null; 
            RightType accessRight = RightType.Validation;

            if (this.xSupplyDataGrid.IsReadOnly)
            {
                accessRight = RightType.AccessAllowed; 
            }

            if (this.Module.States.IsActive(CommonStates.OpenFromFertiPlot))
            {
                fertilizerCoeffForm = CommonStates.OpenFromFertiPlot;
            }
            else if (this.Module.States.IsActive(CommonStates.OpenFromPlotState))
            {
                fertilizerCoeffForm = CommonStates.OpenFromPlotState;
            }

            var form = new FertilizerCoeffForm(e.Action, accessRight, fertilizerCoeffForm);
            form.DefaultDialogHostButton = Lanlavik.Windows.Host.DialogHostButton.OK; 
            form.SpecificButtonDescriptions.Add(new Host.DialogButtonDescription() { Button = Host.DialogHostFlags.OK });
            form.SpecificButtonDescriptions.Add(new Host.DialogButtonDescription() { Button = Host.DialogHostFlags.Cancel });
            // The third button comes from CreateVideoButton and is null unless the supply is
            // organic and function "241" grants Validation.
            form.SpecificButtonDescriptions.Add(CreateVideoButton(form.Module.IsOrganicSupply));

            var result = form.ShowDialog(false);

            // OK tells the raiser through ValidatedProcess that the coefficients were accepted,
            // while Cancel leaves it unchanged. Custom is the video button, so the video is
            // launched only after the dialog has closed.
            if (result == DialogResult.OK)
            {
                e.ValidatedProcess = true;
            }
            else if (result == DialogResult.Custom)
            {
                VideoUIHelper.LaunchVideo(Lanlavik.PV.Common.Settings.VideoCode.SuppliesFertilizerCoeff);
            }
        }

        /// <summary>
        /// Builds a Custom button whose WindowDialogResult closes the dialog, letting the caller
        /// tell it apart from OK and Cancel. Returns null when the supply is not organic or the
        /// right on function "241" is anything other than Validation.
        /// </summary>
        private static Host.DialogButtonDescription CreateVideoButton(bool isOrganicSupply)
        {
            Host.DialogButtonDescription videoButton = null;
            if (isOrganicSupply == true && FunctionManager.Instance.GetFunction("241").RightType == RightType.Validation)
            {
                videoButton = new Host.DialogButtonDescription()
                {
                    Button = Host.DialogHostFlags.Custom,
                    Content = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.VideoLabel"),
                    IsCancel = false,
                    IsDefault = false,
                    WindowDialogResult = true,
                    Icon = (ImageSource)Application.Current.FindResource("Icone-4F11196")
                };
            }

            return videoButton;
        }

        /// <summary>
        /// When a previous-row copy reaches the plot column, the event is marked handled so the
        /// grid does not go on with it, the copy error message is raised against PlotId, and the
        /// row is put back into edit mode.
        /// </summary>
        void XActionPlotExtendedDataGrid_PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
        {
            if (e.LostFocusColumn == this.xColumnPlot)
            {
                ActionPlotView currentPlotView = (ActionPlotView)e.CurrentItem;
                e.Handled = true;
                currentPlotView.CheckBusinessWarning(() => currentPlotView.PlotId, 0, "Message.CopyErrorMessage");
                currentPlotView.BeginEdit();
            }
        }

        /// <summary>
        /// Same pattern as the plot grid, keyed on ProdFactId of the ActionThirdView row.
        /// </summary>
        void XThirdDataGrid_PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
        {
            if (e.LostFocusColumn == this.xActionThirdName)
            {
                ActionThirdView currentThirdView = (ActionThirdView)e.CurrentItem;
                e.Handled = true;
                currentThirdView.CheckBusinessWarning(() => currentThirdView.ProdFactId, 0, "Message.CopyErrorMessage");
                currentThirdView.BeginEdit();
            }
        }


        /// <summary>
        /// The supply column follows the plot grid pattern; the batch-number column is also marked
        /// handled, but with no warning and no BeginEdit.
        /// </summary>
        void XSupplyDataGrid_PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
        {
            if (e.LostFocusColumn == this.xColumnSupply)
            {
                ActionSupplyView currentSupplyView = (ActionSupplyView)e.CurrentItem;
                e.Handled = true;
                currentSupplyView.CheckBusinessWarning(() => currentSupplyView.ProdFactId, 0, "Message.CopyErrorMessage");
                currentSupplyView.BeginEdit();
            }
            else if (e.LostFocusColumn == this.xSupplyBatchNumberColumn)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same pattern for the equipment column, keyed on ProdFactId of the ActionEquipmentView
        /// row.
        /// </summary>
        void XEquipmentDataGrid_PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
        {
            if (e.LostFocusColumn == this.xActionEquipmentName)
            {
                ActionEquipmentView currentEquipmentView = (ActionEquipmentView)e.CurrentItem;
                e.Handled = true;
                currentEquipmentView.CheckBusinessWarning(() => currentEquipmentView.ProdFactId, 0, "Message.CopyErrorMessage");
                currentEquipmentView.BeginEdit();
            }
        }

        /// <summary>
        /// Runs once: resolves Module, hooks module events, and in modal-form state sizes the
        /// control and prepares the first rows.
        /// </summary>
        void InputActionDetailControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Module = (this.VisualParent as ContentPresenter)?.DataContext as InputActionModule;
            if (this.Module != null)
            {
                this.Module.ParcelTabItemEvent += new EventHandler(Module_ParcelTabItemEvent);
                if (this.Module.States != null && this.Module.States.IsActive(CommonStates.UIModaleFormState))
                {
                    // Fixed height used only when the control is shown inside the modal form.
                    this.Height = 345;

                    // With an empty first operation key, the operation lookup opens at once.
                    // Example: SelectedKeys holding only Guid.Empty opens it, while an empty list
                    // or a set key does not.
                    if (this.xLookupOperation != null &&
                        this.xLookupOperation.SelectedKeys != null &&
                        this.xLookupOperation.SelectedKeys.Count > 0 &&
                        ((Guid)this.xLookupOperation.SelectedKeys[0]).IsNullOrEmpty())
                    {
                        Lanlavik.Windows.Controls.Lookup.ShowLookupCommand.Execute(this.xLookupOperation);
                    }

                    if (IsOpenFromPlotOrFertiPlot())
                    {
                        // The property pattern is false when CurrentItems or CurrentItem is null,
                        // so only a SimulateMultiPlot action reaches this block.
                        if (this.Module.CurrentItems?.CurrentItem is { ActionMode: ActionModes.SimulateMultiPlot })
                        {
                            // Puts the last action and its first plot into edit mode.
                            // SimulateEditing is inverted rather than set to true.
                            var view = this.Module.CurrentItems.LastOrDefault();
                            view?.BeginEdit();
                            var plotView = view?.ActionPlots.FirstOrDefault();
                            if (plotView != null)
                            {
                                plotView.BeginEdit();
                                plotView.SimulateEditing = !plotView.SimulateEditing;
                            }
                        }
                    }
                }

                this.xActionPlotExtendedDataGrid.CanUserAddRows = true;
                // Cost graph refreshes are subscribed only when a module exists; Unloaded removes
                // this subscription.
                this.Module.NeedActionCostsRefreshed += new EventHandler<EventArgs>(Module_NeedActionCostsRefreshed);
            }
            // Deferred at Loaded priority so the decimal text boxes are configured after the
            // dispatcher finishes the current load work.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
            {
                UpdateDecimalExtendedTextBox();
            }),
            System.Windows.Threading.DispatcherPriority.Loaded);
            // Removing itself keeps the modal setup from repeating on later loads, which only
            // restore subscriptions through Reloaded.
            this.Loaded -= InputActionDetailControl_Loaded;
        }
        /// <summary>
        /// Assumes Module and its States are set; Loaded calls it only after checking both for
        /// null.
        /// </summary>
        private bool IsOpenFromPlotOrFertiPlot()
        {
            return Module.States.IsActive(CommonStates.OpenFromPlotState) || Module.States.IsActive(CommonStates.OpenFromFertiPlot);
        }

        private void UpdateDecimalExtendedTextBox()
        {
            xTemperatureTextBox.FixedDecimal = true;
            xTemperatureTextBox.FixedInteger = true;
            xHygrometryTextBox.FixedDecimal = true;
            xHygrometryTextBox.FixedInteger = true;
            xThreeDaysPrecipitationTextBox.FixedDecimal = true;
            xThreeDaysPrecipitationTextBox.FixedInteger = true;
            xWindSpeedTextBox.FixedDecimal = true;
            xWindSpeedTextBox.FixedInteger = true;
        }

        /// <summary>
        /// Refreshes only a visible cost graph; a hidden graph is left as it is.
        /// </summary>
        void Module_NeedActionCostsRefreshed(object sender, EventArgs e)
        {
            if (this.xActionCostGraphUserControl.IsVisible)
            {
                this.xActionCostGraphUserControl.RefreshData();
            }
        }

        /// <summary>
        /// Detaching the module handlers keeps an unloaded control from reacting to module events.
        /// Reloaded is removed before being added, so repeated unloads leave a single subscription.
        /// </summary>
        void InputActionDetailControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.Module != null)
            {
                this.Module.ParcelTabItemEvent -= new EventHandler(Module_ParcelTabItemEvent);
                this.Module.NeedActionCostsRefreshed -= new EventHandler<EventArgs>(Module_NeedActionCostsRefreshed);
            }
            this.Loaded -= InputActionDetailControl_Reloaded;
            this.Loaded += InputActionDetailControl_Reloaded;
        }

        /// <summary>
        /// When the control is shown again, the module handlers that Unloaded removed are added back.
        /// </summary>
        void InputActionDetailControl_Reloaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= InputActionDetailControl_Reloaded;
            if (this.Module != null)
            {
                this.Module.ParcelTabItemEvent += new EventHandler(Module_ParcelTabItemEvent);
                this.Module.NeedActionCostsRefreshed += new EventHandler<EventArgs>(Module_NeedActionCostsRefreshed);
            }
        }

        /// <summary>
        /// Only in modal-form state, a forward Tab out of the action status lookup sends focus into
        /// the content of the selected support tab.
        /// </summary>
        private void InputActionDetailControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.Module == null || this.Module.States.IsActive(CommonStates.UIModaleFormState) == false) return;

            // Modifiers must not be exactly Shift, so Shift+Tab keeps its default backward
            // navigation.
            if (e.Key == Key.Tab && Keyboard.Modifiers != ModifierKeys.Shift)
            {
                // Senders other than this control are ignored.
                if (!(sender is InputActionDetailControl)) return;

                FrameworkElement currentLookup = e.OriginalSource as FrameworkElement;
                if (currentLookup == null) return;

                // Walks up the visual tree from the original source to the nearest Lookup; leaving
                // the tree without finding one ends the handler.
                while (!(currentLookup is Lanlavik.Windows.Controls.Lookup))
                {
                    currentLookup = VisualTreeHelper.GetParent((DependencyObject)currentLookup) as FrameworkElement;
                    if (currentLookup == null) return;
                };

                if (currentLookup.Name.Equals("xLookupActionStatus"))
                {
                    // Indexes map to focus targets: 0 plots, 1 supplies, 2 third, 3 equipment, 4
                    // harvest grid, 5 motivation lookup. Any other index moves no focus, but the
                    // key is still consumed.
                    switch (this.xSupportExtendedTabControl.SelectedIndex)
                    {
                        case 0:
                            this.xActionPlotExtendedDataGrid.Focus();
                            break;
                        case 1:
                            this.xSupplyDataGrid.Focus();
                            break;
                        case 2:
                            this.xThirdDataGrid.Focus();
                            break;
                        case 3:
                            this.xEquipmentDataGrid.Focus();
                            break;
                        case 4:
                            this.xActionHarvestDataGrid.Focus();
                            break;
                        case 5:
                            this.xLookupMotivation.Focus();
                            break;
                    }
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Returns to the plot tab when the harvest tab is showing or the module holds no action.
        /// </summary>
        private void Module_ParcelTabItemEvent(object sender, EventArgs e)
        {
            if (this.xHarvestExtendedTabItem.IsSelected || this.Module.CurrentItems.Count == 0)
            {
                this.xPlotSupportExtendedTabItem.IsSelected = true;
            }
        }

        /// <summary>
        /// With no module or no actions the tab change is cancelled. Otherwise e.CurrentTabItem
        /// picks an info level, and a tab outside these five stays ActionOnly and skips validation.
        /// </summary>
        private void SupportExtendedTabControl_SelectionChanging(object sender, SelectionChangingEventArgs e)
        {
            if (this.Module != null && this.Module.CurrentItems.Count > 0)
            {
                ActionInfoLevels infoLevel = ActionInfoLevels.ActionOnly;
                if (e.CurrentTabItem == this.xPlotSupportExtendedTabItem)
                    infoLevel = ActionInfoLevels.Plots;
                if (e.CurrentTabItem == this.xHarvestExtendedTabItem)
                    infoLevel = ActionInfoLevels.Harvests;
                if (e.CurrentTabItem == this.xEquipmentExtendedTabItem)
                    infoLevel = ActionInfoLevels.Equipment;
                if (e.CurrentTabItem == this.xThirdExtendedTabItem)
                    infoLevel = ActionInfoLevels.Third;
                if (e.CurrentTabItem == this.xSupplyExtendedTabItem)
                    infoLevel = ActionInfoLevels.Supply;

                if (infoLevel != ActionInfoLevels.ActionOnly)
                {
                    // A false result from ActionTabsValidation for that level cancels the switch.
                    if (this.Module.ActionTabsValidation(infoLevel) == false)
                    {
                        e.Cancel = true;
                    }
                }

                // mettre a jour les calculs pour épandage effluent fertimigration
                if (this.Module.CurrentItems != null && this.Module.CurrentItems.CurrentItem != null)
                {
                    // Runs whether or not the switch was cancelled.
                    this.Module.CurrentItems.CurrentItem.UpdateFertiCompute();
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Opens the lookup that is the first child of the button's parent grid, but only when the
        /// current supply row has a non-null, non-empty ProdFactId. Example: ProdFactId equal to
        /// Guid.Empty leaves the click without effect.
        /// </summary>
        private void ExtendedButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Module?.CurrentItems?.CurrentItem?.ActionSupplies?.CurrentItem?.ProdFactId != null &&
                this.Module.CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ProdFactId != Guid.Empty)
            {
                var grid = ((e.Source as ExtendedButton).Parent as Grid);
                Lanlavik.Windows.Controls.Lookup.ShowLookupCommand.Execute(grid.Children[0] as Lanlavik.Windows.Controls.Lookup);
            }
        }
    }
}
