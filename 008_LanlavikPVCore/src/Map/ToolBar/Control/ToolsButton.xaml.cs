/*
 * Builds the drop-down of map tool buttons from the set of tool kinds exposed by the data
 * context's MapToolsBarCollection. The constructor binds that set to a private dependency
 * property. Each time its value changes, the uniform grid is cleared and refilled with one button
 * per supported tool in a fixed order, and then given a column count derived from how many buttons
 * were added. Clicking the extended button asks the map module to refresh its commands and opens
 * the popup, which closes again when the grid's height drops to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using Lanlavik.Windows;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Islet.ALRARIX;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Common.Localization;
using Lanlavik.PV.Core.Map.Labels;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Resources;
using Colors = System.Windows.Media.Colors;
using Path = System.IO.Path;
using static Lanlavik.PV.Common.Constants;

namespace Lanlavik.PV.Core.Map.ToolBar.Control
{
    public partial class ToolsButton : UIControl
    {
        public ToolsButton()
        {
            InitializeComponent();
            InitializeDropDownButton();
            this.xUniformGrid.SizeChanged += XUniformGrid_SizeChanged;
            // This binding comes after InitializeComponent because the change callback uses
            // xUniformGrid at once if a value is already present. Source is the control itself, so
            // the path runs through its own DataContext. The callback fires only when the
            // effective value changes, so adding to or removing from the same HashSet instance
            // does not rebuild the buttons.
            BindingOperations.SetBinding(this, ToolsProperty, new Binding("DataContext.MapToolsBarCollection") { Source = this, Mode = BindingMode.OneWay });
        }

        private void XUniformGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The exact comparison with zero closes the popup only when the grid has fully
            // collapsed, not when it merely shrinks.
            if (xUniformGrid.ActualHeight == 0)
                xPopupToolsButton.IsOpen = false;
        }

        private HashSet<MapToolKind> Tools
        {
            get { return (HashSet<MapToolKind>)GetValue(ToolsProperty); }
            set { SetValue(ToolsProperty, value); }
        }

        private static readonly DependencyProperty ToolsProperty =
                           DependencyProperty.Register("Tools"
                           , typeof(HashSet<MapToolKind>)
                           , typeof(ToolsButton)
                           , new UIPropertyMetadata(null, (o, e) =>
                           {
                               (o as ToolsButton).ToolsPropertyChanged();
                           }));

        /// <summary>
        /// Update must run first, because GridColumnCount counts the children it has just added.
        /// </summary>
        private void ToolsPropertyChanged()
        {
            Update();
            this.xUniformGrid.Columns = GridColumnCount();
        }

        private void Update()
        {
            // Clearing first keeps old buttons from piling up across rebuilds, and a null set
            // leaves the grid empty.
            this.xUniformGrid.Children.Clear();
            if (Tools == null)
                return;
            if (Tools.Contains(MapToolKind.CutGeometry))
            {
                var cutButton = new CutButton();
                // The cut button reads its sheet business kind from the active sheet through this
                // control's DataContext, so that value follows the binding rather than being fixed
                // when the button is created.
                BindingOperations.SetBinding(cutButton, CutButton.SheetBusinessKindKindProperty, new Binding("DataContext.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind") { Source = this, Mode = BindingMode.OneWay});                
                this.xUniformGrid.Children.Add(cutButton);
            }

            if (Tools.Contains(MapToolKind.UnionGeometry))
                this.xUniformGrid.Children.Add(new UnionButton());

            if (Tools.Contains(MapToolKind.ModifyGeometry))
                this.xUniformGrid.Children.Add(new ModifyButton());

            if (Tools.Contains(MapToolKind.MeasureDistance))
                this.xUniformGrid.Children.Add(new DistanceMeasureButton());

            if (Tools.Contains(MapToolKind.CreateHole))
                this.xUniformGrid.Children.Add(new HoleButton() { HorizontalAlignment = HorizontalAlignment.Center });

            if (Tools.Contains(MapToolKind.ManageTrace))
                this.xUniformGrid.Children.Add(new ManageTraceButton());

            if (Tools.Contains(MapToolKind.CopyShapeAndStyle))
                this.xUniformGrid.Children.Add(new CopyButton());

            if (Tools.Contains(MapToolKind.Localization))
                this.xUniformGrid.Children.Add(new LocalizeButton());

            UpdateMoveButtons();

            if (Tools.Contains(MapToolKind.UpdateIslet))
                this.xUniformGrid.Children.Add(new UpdateIsletGeometryButton());

            if (Tools.Contains(MapToolKind.CalculateSurfaceSeedable))
                this.xUniformGrid.Children.Add(new ComputeSpeButton());

            if (Tools.Contains(MapToolKind.ComputeZnt))
                this.xUniformGrid.Children.Add(new Znt.ComputeZntButton());

            if (Tools.Contains(MapToolKind.PlotCorrections))
                this.xUniformGrid.Children.Add(new PlotCorrectionsButton());

            // Overlap correction and ALRARIX reference copying share one button, added at this
            // position.
            UpdateCorrectButtons();

            if (Tools.Contains(MapToolKind.ComputeSpreadingPlan))
                this.xUniformGrid.Children.Add(new ComputeSpreadingPlanButton());

            if (Tools.Contains(MapToolKind.UpdatePlotSpe))
                this.xUniformGrid.Children.Add(new UpdatePlotSpeButton());

            if (Tools.Contains(MapToolKind.CauseCopyTool))
                this.xUniformGrid.Children.Add(new CauseCopyToolButton());

            if (Tools.Contains(MapToolKind.ViewCoordinate))
                this.xUniformGrid.Children.Add(new ViewCoordinateButton());
        }

        private void UpdateMoveButtons()
        {
            // When both move kinds are present they share one MoveButton. Otherwise each present
            // kind gets its own button, so a set with only MoveLabel yields just a
            // MoveLabelsButton.
            if (Tools.Contains(MapToolKind.MoveGeometry) && Tools.Contains(MapToolKind.MoveLabel))
                this.xUniformGrid.Children.Add(new MoveButton());
            else
            {
                if (Tools.Contains(MapToolKind.MoveGeometry))
                    this.xUniformGrid.Children.Add(new MoveGeometriesButton());
                if (Tools.Contains(MapToolKind.MoveLabel))
                    this.xUniformGrid.Children.Add(new MoveLabelsButton());
            }
        }

        private void UpdateCorrectButtons()
        {
            if (Tools.Contains(MapToolKind.CorrectOverlap) || Tools.Contains(MapToolKind.CopyIsletALRARIXRefNumbers))
            {
                var correctButton = new CorrectIsletButton();
                // Each part of the shared button is shown only for a kind in the set. For example,
                // a set holding CorrectOverlap alone shows overlap correction and hides the
                // ALRARIX copy.
                correctButton.OverlapCorrectionVisible = Tools.Contains(MapToolKind.CorrectOverlap);
                correctButton.CopyAlrarixPacRefNumberVisible = Tools.Contains(MapToolKind.CopyIsletALRARIXRefNumbers);
                this.xUniformGrid.Children.Add(correctButton);
            }
        }

        /// <summary>
        /// Up to two buttons get one column each, three or four use two columns, and five or more
        /// use three. For example, 4 buttons give a 2-by-2 grid and 7 buttons give three columns
        /// over three rows. A null set returns 1, while an empty non-null set returns 0.
        /// </summary>
        private int GridColumnCount()
        {
            if (Tools == null)
                return 1;
            if (xUniformGrid.Children.Count < 3)
                return xUniformGrid.Children.Count;
            if (xUniformGrid.Children.Count < 5)
                return 2;
            return 3;
        }

        private void InitializeDropDownButton()
        {
            this.xToolsExtendedButton.Click += XToolsExtendedButton_click;
        }

        private void XToolsExtendedButton_click(object sender, RoutedEventArgs e)
        {
            (DataContext as IMapModule).RefreshCommand();
            xPopupToolsButton.IsOpen = true;
        }
    }
}
