/*
 * A WPF control that shows a source islet or trace next to the pieces it is cut into, as a grid of
 * cuts beside a map of those cuts. The constructor chooses which code field and which code column
 * appear, based on the access right of function "239". On Loaded, the control takes an
 * InputIsletModule from its DataContext, sets the labels, points the map at the cut views' map
 * objects, and keeps the map selection on the grid's current row. Unloaded undoes the subscription
 * and the navigation flag, so it depends on Loaded having set _module first.
 */
using Lanlavik.IC.Core.Tools;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.Islet.InputIslet;
using Lanlavik.Windows.Lookups;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lanlavik.PV.Core.Parcels.Islet
{
    public partial class CutIsletControl
    {
        /// <summary>
        /// Set on each Loaded from the DataContext and read again on Unloaded, so it holds the
        /// module the control was last loaded with.
        /// </summary>
        private InputIsletModule _module;

        #region Public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="CutIsletControl"/> class.
        /// </summary>
        public CutIsletControl()
        {
            this.InitializeComponent();

            // Derive la largeur de CUT_CODE_COLUMN si PC_CUTICLE_BRK = '0' en mettant l’autre colonne en visible = false
            if (Windows.Rights.FunctionManager.Instance.GetFunction("239").RightType == Rights.RightType.ReadWrite)
            {
                // With a ReadWrite right, the source code text is bound to CuttingView.Code and
                // only the cut-code column shows. Any other right type binds CuttingView.ANCode
                // and shows the other column, so exactly one code column is visible.
                xSrcCode.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("CuttingView.Code"));
                this.xCutCodeCol.Visibility = Visibility.Visible;
                this.xCutANCodeCol.Visibility = Visibility.Collapsed;
            }
            else
            {
                xSrcCode.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("CuttingView.ANCode"));
                this.xCutCodeCol.Visibility = Visibility.Collapsed;
                this.xCutANCodeCol.Visibility = Visibility.Visible;
            }

            this.Loaded += this.CutIsletControl_Loaded;
            this.Unloaded += this.CutIsletControl_Unloaded;

            this.xCutMapControl.Dpi = UIMapHelper.GetScreenDpi();
            // The map is scaled by the inverse of the total scale factor. With a factor of 1.25
            // the map is drawn at 0.8, which offsets that scaling for this map.
            this.xCutMapControl.LayoutTransform = new ScaleTransform(Windows.Scaling.ScalingHelper.InverseTotalScaleFactor, Windows.Scaling.ScalingHelper.InverseTotalScaleFactor);
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Handles the Loaded event of the CutIsletControl control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CutIsletControl_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext must be an InputIsletModule by the time the control loads, because the
            // lines below use _module without a null check.
            _module = this.DataContext as InputIsletModule;

            // A Trace kind picks the trace resources, and every other kind picks the islet ones.
            // The chosen name label also becomes the header of the grid's name column.
            bool IsTrace = _module.CuttingView.PVIsletKind == Common.Parcels.Islet.PVIsletKinds.Trace;
            string tempString = Lanlavik.ApplicationResources.Instance.GetString(IsTrace ? "Core.Map.UIMapForm.UIMapForm.TraceNameLabel" : "Core.Parcels.Islet.InputIsletForm.IsletNameLabel");
            this.xSrcNameLbl.Text = tempString;
            this.xCutNameCol.Header = tempString;
            this.xMainGroupBox.Header = Lanlavik.ApplicationResources.Instance.GetString(IsTrace ? "Core.Map.UIMapForm.UIMapForm.OriginalTrace" : "Core.Parcels.Islet.InputIsletForm.OriginalIslet");
            // The cut map shows the module's map content, limited to the map object ids of the cut
            // views.
            UIMapHelper.SetupCutMapControl(this.xCutMapControl, this._module.MapEngine.Content, this._module.CutViews.Select(item => item.MapObjectId));

            // The surface column header is a resource formatted with the symbol of the module's
            // islet unit.
            this.xCutPlanSurfaceCol.Header = Lanlavik.ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.PlanSurfaceWithUnit", this._module.IsletUnit.Symbol);

            // Paired with the removal in Unloaded. The grid's current-row changes drive the map
            // selection.
            this.xCutsGrid.Items.CurrentChanged += this.Items_CurrentChanged;

            // Stays true only while the control is loaded. Unloaded sets it back to false.
            _module.CurrentItems.CanNavigateOnError = true;

            // First sync, so the map already matches the grid's current row before any change
            // event fires.
            UpdateMapSelection();
        }

        /// <summary>
        /// Handles the Unloaded event of the CutIsletControl control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CutIsletControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.xCutsGrid.Items.CurrentChanged -= this.Items_CurrentChanged;

            _module.CurrentItems.CanNavigateOnError = false;
        }

        private void Items_CurrentChanged(object sender, EventArgs e)
        {
            UpdateMapSelection();
        }

        private void UpdateMapSelection()
        {
            ToolSelect select = xCutMapControl.ToolManager.Select;
            // Clears the selection first, so at most the current row's object stays selected.
            select.UnselectAll();

            var currentItem = this.xCutsGrid.Items.CurrentItem as IMapObjectView;
            // With no current row, or a row that is not an IMapObjectView, the map is left with
            // nothing selected.
            if (currentItem == null)
            {
                return;
            }

            select.Select(currentItem.MapObjectId);
        }

        #endregion Private methods
    }
}
